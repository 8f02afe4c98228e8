/*
 * Stand-in for Rollbar's item API (api/1/item/), which this machine can't reach: a small local
 * HTTP server that takes item POSTs and answers as the API would. 200 with a result for an item it
 * accepts; 400 for a body that is not JSON, 401 for an item without an access token, 422 for an
 * item without an environment or without exactly one of a message body or a trace. Point the
 * project at it with ROLLBAR_ENDPOINT=http://127.0.0.1:PORT/api/1/item/.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RollbarServer
{
    public class RollbarItemServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Listens on http://127.0.0.1:port/api/1/item/ and answers on a background thread.
        /// </summary>
        public RollbarItemServer(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/api/1/item/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var (status, answer) = Answer(body);
                Console.WriteLine($"rollbar: {status} {answer}");

                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static (int, string) Answer(string body)
        {
            JObject item;
            try
            {
                item = JObject.Parse(body);
            }
            catch (JsonReaderException)
            {
                return (400, Error("Invalid JSON"));
            }

            if (string.IsNullOrEmpty((string)item["access_token"]))
                return (401, Error("Missing access token"));

            var data = item["data"] as JObject;
            if (string.IsNullOrEmpty((string)data?["environment"]))
                return (422, Error("data.environment is required"));

            var message = data["body"]?["message"];
            var trace = data["body"]?["trace"];
            if ((message == null) == (trace == null))
                return (422, Error("data.body must hold one of message or trace"));
            if (message != null && message["body"]?.Type != JTokenType.String)
                return (422, Error("data.body.message.body must be a string"));
            if (trace != null && (string.IsNullOrEmpty((string)trace["exception"]?["class"]) || trace["frames"]?.Type != JTokenType.Array))
                return (422, Error("data.body.trace needs exception.class and frames"));

            return (200, new JObject { ["err"] = 0, ["result"] = new JObject { ["id"] = null, ["uuid"] = Guid.NewGuid().ToString("N") } }.ToString(Formatting.None));
        }

        private static string Error(string message)
        {
            return new JObject { ["err"] = 1, ["message"] = message }.ToString(Formatting.None);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// RollbarServer [PORT]: serves until its standard input ends.
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5005;
            using (new RollbarItemServer(port))
            {
                Console.WriteLine($"rollbar: listening on http://127.0.0.1:{port}/api/1/item/");
                Console.In.ReadToEnd();
            }
        }
    }
}
