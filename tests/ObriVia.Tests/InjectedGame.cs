using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GameStandIn;
using ObriVia.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObriVia.Tests
{
    /// <summary>
    /// The program as a user runs it, in this process: the example's host serves SF5Interface, and
    /// the game stand-in loads ObriVia.Injected.SFV.dll, runs its Main and plays test.frames.
    /// Everything printed (host console and game) is kept for the tests to read.
    /// </summary>
    public sealed class InjectedGame
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _writer;

        public SF5Interface Host { get; }

        public Game Game { get; }

        public string StartOutput { get; }

        public InjectedGame()
        {
            _writer = TextWriter.Synchronized(_output);
            Console.SetOut(_writer);
            var channelName = "ObriViaTests" + Guid.NewGuid().ToString("N");
            Host = Example.Program.Serve(channelName);
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            // A program's base directory ends in a separator, as PresentHandler expects when it
            // appends shader.fx; the base directory of xunit's application domain does not.
            typeof(SF5Interface).GetField(nameof(SF5Interface.PathToInjector)).SetValue(Host, directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            Game = new Game(Frames.Load(Path.Combine(directory, "test.frames")));
            Game.Inject(Path.Combine(directory, "ObriVia.Injected.SFV.dll"), channelName, Process.GetCurrentProcess().Id);
            StartOutput = PlayUntil("Device is ready to draw!", 30);
        }

        /// <summary>
        /// Plays frames until the output holds the text or the time is up; returns the output.
        /// </summary>
        public string PlayUntil(string text, double seconds = 15)
        {
            return Play(seconds, text);
        }

        /// <summary>
        /// Plays frames for longer than Manager's two-second Step, so that settings changed before
        /// are in force; returns the output.
        /// </summary>
        public string PlayPastStep()
        {
            return Play(3, null);
        }

        /// <summary>
        /// Returns what was printed since the last call ended, the frames played included.
        /// </summary>
        private string Play(double seconds, string text)
        {
            var timer = Stopwatch.StartNew();
            while (timer.Elapsed.TotalSeconds < seconds && (text == null || !Output().Contains(text)))
            {
                Game.PlayFrame();
                Thread.Sleep(20);
            }
            return Output(true);
        }

        private string Output(bool clear = false)
        {
            lock (_writer)
            {
                var output = _output.ToString();
                if (clear)
                    _output.GetStringBuilder().Clear();
                return output;
            }
        }
    }

    [CollectionDefinition("Injected")]
    public class InjectedCollection : ICollectionFixture<InjectedGame>
    {
    }
}
