using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ObriVia.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Starts the example host from the directory, as a user does, with test.frames; what it
        /// prints is added to the output.
        /// </summary>
        private static Process StartHost(string directory, StringBuilder output)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(directory, "Example.exe")}\" \"{Path.Combine(directory, "test.frames")}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = directory
            };
            var host = Process.Start(start);
            host.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                    output.AppendLine(e.Data);
            };
            host.BeginOutputReadLine();
            return host;
        }

        private static bool Seen(StringBuilder output, string text)
        {
            var timer = Stopwatch.StartNew();
            while (timer.Elapsed.TotalSeconds < 30)
            {
                lock (output)
                {
                    if (output.ToString().Contains(text))
                        return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// The start as a user runs it: the example host starts the game stand-in, which injects
        /// the library; the host's console shows the injected side's log, a speed factor typed at
        /// the host scales the speed value the game receives, and a test message is spoken.
        /// </summary>
        [Fact]
        public void Start_InjectsScalesTheSpeedAndTakesTheHostsTest()
        {
            var output = new StringBuilder();
            using (var host = StartHost(AppDomain.CurrentDomain.BaseDirectory, output))
            {
                try
                {
                    Assert.True(Seen(output, "Finished InitialiseHandlers"), output.ToString());
                    host.StandardInput.WriteLine("speed 0.5");
                    Assert.True(Seen(output, "speed 30 |"), output.ToString());
                    Assert.Matches(@"\[\d+\] INF Manager\.cs_\.ctor\(\d+\): Dll successfully injected with host " + host.Id + "!", output.ToString());
                    // The host's Test crosses to the injected process by reference.
                    host.StandardInput.WriteLine("cam 0 1 0 0 1 4 60 2\ncam 1 1 0 1 1 3 60 2\ncam 2 1 0 2 1 2 60 2\ntest Go");
                    Assert.True(Seen(output, "spoken \"Go\""), output.ToString());

                    host.StandardInput.WriteLine("quit");
                    Assert.True(host.WaitForExit(10000));
                }
                finally
                {
                    if (!host.HasExited)
                        host.Kill();
                }
            }
        }

        /// <summary>
        /// Without shader.fx beside the host, the first Present logs the failure once and the
        /// game's later frames go on without the overlay.
        /// </summary>
        [Fact]
        public void Start_WithoutTheShader_LogsTheFailureOnceAndPlaysOn()
        {
            var directory = Path.Combine(Path.GetTempPath(), "ObriViaNoShader" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(file => Path.GetFileName(file) != "shader.fx"))
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
            var output = new StringBuilder();
            using (var host = StartHost(directory, output))
            {
                try
                {
                    Assert.True(Seen(output, "Compiling shader from"), output.ToString());
                    Assert.True(Seen(output, "\nframe 12:"), output.ToString());
                    host.StandardInput.WriteLine("quit");
                    Assert.True(host.WaitForExit(10000));

                    Assert.Single(Regex.Matches(output.ToString(), @"EXC PresentHandler\.cs").Cast<Match>());
                    Assert.Contains("FileNotFoundException", output.ToString());
                }
                finally
                {
                    if (!host.HasExited)
                        host.Kill();
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
