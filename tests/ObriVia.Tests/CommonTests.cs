/*
 * Checks the ObriVia.Common helpers with xUnit facts: console writes tagged with the thread id,
 * hit-box colour updates, speed-control activity, byte-pattern scanning and NOP patching in
 * process memory, registry-backed settings, and Rollbar reporting. The memory facts work on blocks
 * from Marshal.AllocHGlobal, so the helpers read and write this process's own memory, and each
 * block is freed in a finally. Several facts change process-wide state (Console.Out, Drawing's
 * static colours, the ROLLBAR_ENDPOINT variable) and put the old value back in a finally, so a
 * failed assert does not leak into other tests.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using ObriVia.Common;
using ObriVia.Common.Utilities;
using RollbarServer;
using Xunit;

namespace ObriVia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void WriteConsole_PrintsEachOverloadWithTheCallingThreadsId()
        {
            var sf5Interface = new SF5Interface();
            var output = new StringWriter();
            var previous = Console.Out;
            // Output is captured in a StringWriter; it must be swapped back in the finally, or
            // later tests would keep writing into this writer.
            Console.SetOut(output);
            try
            {
                sf5Interface.WriteConsole("plain");
                sf5Interface.WriteConsole("{0} and {1}", "format", 2);
                // The German culture writes the decimal separator as a comma, so the expected
                // "1,5" shows that the provider argument is honoured rather than the current
                // culture.
                sf5Interface.WriteConsole(CultureInfo.GetCultureInfo("de-DE"), "{0}", 1.5);
                sf5Interface.WriteConsole((object)42);
            }
            finally
            {
                Console.SetOut(previous);
            }

            var id = Thread.CurrentThread.ManagedThreadId;
            // The id is read on the test thread because every WriteConsole call ran synchronously
            // here. RemoveEmptyEntries drops the empty piece after the final newline, so exactly
            // four lines are compared.
            Assert.Equal(new[] { $"[{id}] plain", $"[{id}] format and 2", $"[{id}] 1,5", $"[{id}] 42" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void UpdateColors_ReplacesOnlyTheColoursGiven()
        {
            var strike = Drawing.StrikeHitBoxColor;
            var hurt = Drawing.HurtBoxColor;
            try
            {
                Drawing.UpdateColors(strikeHitBoxColor: Color.Navy);

                Assert.Equal(Color.Navy, Drawing.StrikeHitBoxColor);
                Assert.Equal(hurt, Drawing.HurtBoxColor);
            }
            finally
            {
                // Only the strike colour is put back, because the fact itself asserts that the
                // hurt-box colour was left unchanged.
                Drawing.StrikeHitBoxColor = strike;
            }
        }

        [Fact]
        public void SpeedControlSettings_AreActiveExactlyWhileTheSpeedIsNotOne()
        {
            var settings = new ObriVia.Common.Marshals.SpeedControlSettings();
            Assert.False(settings.Active);

            settings.Speed = 0.5m;
            Assert.True(settings.Active);

            // 1.00m has a different scale from 1m but the same value, and the fact expects Active
            // to follow the value.
            settings.Speed = 1.00m;
            Assert.False(settings.Active);
        }

        [Fact]
        public void ScanForBytes_FindsThePatternWithWildcardsAndAnswersZeroForAMiss()
        {
            var block = Marshal.AllocHGlobal(64);
            try
            {
                var start = block.ToInt64();
                // AllocHGlobal memory is not initialised, so the block is zeroed first; otherwise
                // stray bytes could form a second match.
                Memory.WriteToMemory(start, new byte[64]);
                Memory.WriteToMemory(start + 20, new byte[] { 0x48, 0x8B, 0x05, 0x12, 0x34, 0xC3 });
                var pattern = new byte[] { 0x48, 0x8B, 0x05, 0x00, 0x00, 0xC3 };

                // Indexes 3 and 4 are wildcards, so the 0x12 0x34 written at start+23 and start+24
                // match the 0x00 placeholders. The answer is the absolute address start+20, not an
                // offset. Without the wildcards those two bytes differ, and the scan answers 0.
                Assert.Equal(start + 20, Memory.ScanForBytes(pattern, start, start + 64, new[] { 3, 4 }));
                Assert.Equal(0L, Memory.ScanForBytes(pattern, start, start + 64));
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        [Fact]
        public void NOPBytes_KeepsTheFirstOriginalsAndRestoreWritesThemBack()
        {
            var block = Marshal.AllocHGlobal(8);
            try
            {
                var address = block.ToInt64();
                Memory.WriteToMemory(address, new byte[] { 1, 2, 3, 4 });

                Memory.NOPBytes(address, 3);
                // The second call on the same address must not overwrite the saved originals with
                // 0x90s; otherwise the restore below would write back NOPs. Byte 4 stays because
                // the count is 3.
                Memory.NOPBytes(address, 3);
                Assert.Equal(new byte[] { 0x90, 0x90, 0x90, 4 }, Memory.ReadArrayOfBytesFromMemory(address, 4));

                Memory.RestoreNOPBytes(address);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, Memory.ReadArrayOfBytesFromMemory(address, 4));
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        [Fact]
        public void RegistryUtility_ErrorReportingDefaultsToOnAndKeepsWhatIsSet()
        {
            // The value is deleted so the next call takes the default path; the false argument
            // means a missing value throws nothing.
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Northwind Studio\Northwind Tool"))
            {
                key.DeleteValue("ErrorReportingEnabled", false);
            }

            Assert.True(RegistryUtility.GetErrorReportingEnabled());
            RegistryUtility.SetErrorReportingEnabled(false);
            Assert.False(RegistryUtility.GetErrorReportingEnabled());
            RegistryUtility.SetUser("player one");
            Assert.Equal("player one", RegistryUtility.GetUser());
        }

        [Fact]
        public void RollbarUtility_MapsTheServersAnswer()
        {
            // Binding port 0 lets the operating system pick a free port. The listener is then
            // stopped, so RollbarItemServer can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var endpoint = Environment.GetEnvironmentVariable("ROLLBAR_ENDPOINT");
            // RollbarUtility is pointed at the local server through this variable, and the earlier
            // value is put back in the finally.
            Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", $"http://127.0.0.1:{port}/api/1/item/");
            try
            {
                using (new RollbarItemServer(port))
                {
                    Assert.Equal(RollbarResponseCode.Success, RollbarUtility.SendInfo(this, "Title", "A message").StatusCode);
                    Assert.Equal(RollbarResponseCode.Success, RollbarUtility.SendError(this, new InvalidOperationException("Broken")).StatusCode);
                    // An info item without a message body is refused.
                    Assert.Equal(RollbarResponseCode.UnprocessablePayload, RollbarUtility.SendInfo(this, null).StatusCode);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", endpoint);
            }
        }
    }
}
