/*
 * Stand-in for Valetude.Rollbar, which no package registry here serves: the payload classes the
 * project builds, and ToJson, which writes them in the shape of Rollbar's item API
 * ({"access_token", "data": {"environment", "body": {"message"|"trace"}, "level", ...}}).
 */
using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valetude.Rollbar
{
    [JsonConverter(typeof(StringEnumConverter), true)]
    public enum ErrorLevel
    {
        Critical,
        Error,
        Warning,
        Info,
        Debug
    }

    public class RollbarPayload
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; }

        [JsonProperty("data")]
        public RollbarData RollbarData { get; }

        public RollbarPayload(string accessToken, RollbarData rollbarData)
        {
            AccessToken = accessToken;
            RollbarData = rollbarData;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }

    public class RollbarData
    {
        [JsonProperty("environment")]
        public string Environment { get; }

        [JsonProperty("body")]
        public RollbarBody Body { get; }

        [JsonProperty("level")]
        public ErrorLevel Level { get; set; }

        [JsonProperty("code_version")]
        public string CodeVersion { get; set; }

        [JsonProperty("context")]
        public string Context { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("person")]
        public RollbarPerson Person { get; set; }

        public RollbarData(string environment, RollbarBody body)
        {
            Environment = environment;
            Body = body;
        }
    }

    /// <summary>
    /// Holds either a message or the trace of an exception.
    /// </summary>
    public class RollbarBody
    {
        [JsonProperty("message")]
        public RollbarMessage Message { get; }

        [JsonProperty("trace")]
        public RollbarTrace Trace { get; }

        public RollbarBody(RollbarMessage message)
        {
            Message = message;
        }

        public RollbarBody(Exception exception)
        {
            Trace = new RollbarTrace(exception);
        }
    }

    public class RollbarMessage
    {
        [JsonProperty("body")]
        public string Body { get; }

        public RollbarMessage(string body)
        {
            Body = body;
        }
    }

    public class RollbarTrace
    {
        [JsonProperty("frames")]
        public RollbarFrame[] Frames { get; }

        [JsonProperty("exception")]
        public RollbarException Exception { get; }

        public RollbarTrace(Exception exception)
        {
            Frames = (new StackTrace(exception, true).GetFrames() ?? new StackFrame[0])
                .Select(frame => new RollbarFrame(frame)).ToArray();
            Exception = new RollbarException(exception);
        }
    }

    public class RollbarFrame
    {
        [JsonProperty("filename")]
        public string FileName { get; }

        [JsonProperty("lineno")]
        public int? LineNumber { get; }

        [JsonProperty("method")]
        public string Method { get; }

        public RollbarFrame(StackFrame frame)
        {
            var method = frame.GetMethod();
            FileName = frame.GetFileName() ?? method?.DeclaringType?.Assembly.GetName().Name ?? "unknown";
            LineNumber = frame.GetFileLineNumber() == 0 ? (int?)null : frame.GetFileLineNumber();
            Method = method == null ? null : method.DeclaringType?.FullName + "." + method.Name;
        }
    }

    public class RollbarException
    {
        [JsonProperty("class")]
        public string Class { get; }

        [JsonProperty("message")]
        public string Message { get; }

        public RollbarException(Exception exception)
        {
            Class = exception.GetType().FullName;
            Message = exception.Message;
        }
    }

    public class RollbarPerson
    {
        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        public RollbarPerson(string id)
        {
            Id = id;
        }
    }
}
