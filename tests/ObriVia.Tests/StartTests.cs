using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ObriVia.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The start as a user runs it: the example host starts the game stand-in, which injects
        /// the library; the host's console shows the injected side's log, a speed factor typed at
        /// the host scales the speed value the game receives, and a test message is spoken.
        /// </summary>
        [Fact]
        public void Start_InjectsScalesTheSpeedAndTakesTheHostsTest()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var output = new StringBuilder();
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(directory, "Example.exe")}\" \"{Path.Combine(directory, "test.frames")}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var host = Process.Start(start))
            {
                host.OutputDataReceived += (sender, e) =>
                {
                    lock (output)
                        output.AppendLine(e.Data);
                };
                host.BeginOutputReadLine();

                bool Seen(string text)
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

                try
                {
                    Assert.True(Seen("Finished InitialiseHandlers"), output.ToString());
                    host.StandardInput.WriteLine("speed 0.5");
                    Assert.True(Seen("speed 30 |"), output.ToString());
                    Assert.Matches(@"\[\d+\] INF Manager\.cs_\.ctor\(\d+\): Dll successfully injected with host " + host.Id + "!", output.ToString());
                    // The host's Test crosses to the injected process by reference.
                    host.StandardInput.WriteLine("cam 0 1 0 0 1 4 60 2\ncam 1 1 0 1 1 3 60 2\ncam 2 1 0 2 1 2 60 2\ntest Go");
                    Assert.True(Seen("spoken \"Go\""), output.ToString());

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
    }
}
