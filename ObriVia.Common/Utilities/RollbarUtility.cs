using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using JetBrains.Annotations;
using Valetude.Rollbar;

namespace ObriVia.Common.Utilities
{
    /// <summary>
    /// Posts info and error items to the Rollbar item endpoint with a WebClient. Each item is
    /// tagged with the machine id, the user details and the entry assembly's file version.
    /// </summary>
    public static class RollbarUtility
    {
        /// <summary>
        /// Rollbar api endpoint, unless the ROLLBAR_ENDPOINT environment variable names another.
        /// </summary>
        private const string RollbarApiEndpoint = "https://api.rollbar.com/api/1/item/";
        /// <summary>
        /// It sends json via the api
        /// </summary>
        private const string ContentType = "application/json";
        /// <summary>
        /// access token for hitbox viewer
        /// </summary>
        private const string HbvAccessToken = "HITBOXVIEWER_ROLLBAR_ACCESS_TOKEN";
        /// <summary>
        /// access token for director
        /// </summary>
        private const string DirAccessToken = "DIRECTOR_ROLLBAR_ACCESS_TOKEN";
        /// <summary>
        /// Email address of the user, reported with each item.
        /// </summary>
        private static string Email { get; set; }
        /// <summary>
        /// User name of the user, reported with each item.
        /// </summary>
        private static string Username { get; set; }
        /// <summary>
        /// Whether the user details have been set.
        /// </summary>
        private static bool IsInitialised { get; set; }

        /// <summary>
        /// Machine identifier made of the processor id and the system drive's volume serial number.
        /// </summary>
        [UsedImplicitly]
        public static string MachineId
        {
            get
            {
                // Stays empty if any WMI query fails or returns a missing property.
                var machineId = string.Empty;

                try
                {
                    var processorId = string.Empty;
                    using ManagementClass processorClass = new ManagementClass("win32_processor");
                    using ManagementObjectCollection processors = processorClass.GetInstances();

                    foreach (ManagementObject processor in processors)
                    {
                        processorId = processor.Properties["processorID"].Value.ToString();
                        // Only the first processor reported is used.
                        break;
                    }
                    // For example, a system folder under C:\ gives the root C:\, which is trimmed
                    // to C and queried as C:.
                    var drive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    using var disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive.Remove(1) + @":""");
                    disk.Get();
                    var driveSerial = disk["VolumeSerialNumber"].ToString();

                    // The two values are joined with no separator.
                    machineId = processorId + driveSerial;
                }
                catch (Exception)
                {
                    // Ignored.
                }

                return machineId;
            }
        }

        /// <summary>
        /// File version of the entry assembly.
        /// </summary>
        private static string EnvironmentVersion
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();

                if (assembly != null)
                {
                    var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                    return fileVersion.FileVersion;
                }

                return new Version(0, 0, 0, 0).ToString();
            }
        }

        /// <summary>
        /// Environment name reported to Rollbar.
        /// </summary>
        [UsedImplicitly]
        public static string EnvironmentName
        {
            get
            {
                return "production";
            }
        }

        /// <summary>
        /// Sends a payload to Rollbar.
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        private static RollbarResponse Send(RollbarPayload payload)
        {
            // Without an earlier Initialise call, this marks the details as set while email and
            // username stay null.
            if (!IsInitialised)
            {
                // Auto initialise the rollbar info.
                Initialise(Email, Username);
            }

            // Version and person are overwritten on every payload, so the WMI machine id queries
            // run again for each send.
            payload.RollbarData.CodeVersion = EnvironmentVersion;
            payload.RollbarData.Person = new RollbarPerson(MachineId)
            {
                Email = Email,
                UserName = Username
            };

            using (var webClient = new WebClient())
            {
                webClient.Headers[HttpRequestHeader.ContentType] = ContentType;
                try
                {
                    return new RollbarResponse
                    {
                        Message = webClient.UploadString(new Uri(Environment.GetEnvironmentVariable("ROLLBAR_ENDPOINT") ?? RollbarApiEndpoint), "POST", payload.ToJson()),
                        StatusCode = RollbarResponseCode.Success
                    };
                }
                catch (WebException ex)
                {
                    // With no HTTP response, such as a connection failure, the status is 0 and
                    // maps to UnhandledException. Only WebException is caught; other failures
                    // reach the caller.
                    return new RollbarResponse {Message = ex.StackTrace, StatusCode = ToRollbarStatus((ex.Response as HttpWebResponse)?.StatusCode ?? 0)};
                }
            }
        }

        /// <summary>
        /// Maps an HTTP status code to a Rollbar response code.
        /// </summary>
        /// <param name="status"></param>
        private static RollbarResponseCode ToRollbarStatus(HttpStatusCode status)
        {
            // Codes not listed here, including 0, map to UnhandledException.
            switch ((int) status)
            {
                case 200: return RollbarResponseCode.Success;
                case 400: return RollbarResponseCode.BadRequest;
                case 401: return RollbarResponseCode.Unauthorized;
                case 403: return RollbarResponseCode.AccessDenied;
                case 413: return RollbarResponseCode.RequestTooLarge;
                case 422: return RollbarResponseCode.UnprocessablePayload;
                case 429: return RollbarResponseCode.TooManyRequests;
                case 500: return RollbarResponseCode.InternalServerError;
                default: return RollbarResponseCode.UnhandledException;
            }
        }

        /// <summary>
        /// Picks the access token for the module of the sender.
        /// </summary>
        /// <param name="sender"></param>
        private static string GetAccessToken(object sender)
        {
            var accessToken = HbvAccessToken;
            // sender must not be null. A module matching neither prefix falls back to the hit box
            // viewer token.
            var moduleName = sender.GetType().Assembly.ManifestModule.Name;

            if (moduleName.StartsWith("ObriVia.HitBoxViewer"))
            {
                accessToken = HbvAccessToken;
            }
            else if (moduleName.StartsWith("ObriVia.Director"))
            {
                accessToken = DirAccessToken;
            }

            return accessToken;
        }

        /// <summary>
        /// Sends an info message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sender"></param>
        /// <param name="title"></param>
        public static RollbarResponse SendInfo(object sender, string title, string message)
        {
            var accessToken = GetAccessToken(sender);

            var payload = new RollbarPayload(accessToken, new RollbarData(EnvironmentName, new RollbarBody(new RollbarMessage(message)))
            {
                // The sender's full type name becomes the item's context.
                Context = sender.GetType().FullName,
                Title = title,
                Level = ErrorLevel.Info
            });

            return Send(payload);
        }

        /// <summary>
        /// Sends an error.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="sender"></param>
        /// <param name="title"></param>
        public static RollbarResponse SendError(object sender, string title, Exception exception)
        {
            var accessToken = GetAccessToken(sender);

            var payload = new RollbarPayload(accessToken, new RollbarData(EnvironmentName, new RollbarBody(exception))
            {
                Context = sender.GetType().FullName,
                Title = title,
                Level = ErrorLevel.Error
            });

            return Send(payload);
        }

        /// <summary>
        /// Sends an info message without a title.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sender"></param>
        public static RollbarResponse SendInfo(object sender, string message)
        {
            // The title is passed on as null.
            return SendInfo(sender, null, message);
        }

        /// <summary>
        /// Sends an error without a title.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="sender"></param>
        public static RollbarResponse SendError(object sender, Exception exception)
        {
            return SendError(sender, null, exception);
        }

        /// <summary>
        /// Sets the user details reported with each item.
        /// </summary>
        public static void Initialise(string email, string username)
        {
            // May be called again; later items use the latest values.
            Email = email;
            Username = username;

            IsInitialised = true;
        }
    }
}
