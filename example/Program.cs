/*
 * The host's part of the desktop tool, and no more. It serves one SF5Interface over an IPC server
 * channel that allows full type filtering, starts the game stand-in with the channel's name (as
 * EasyHook's injection would load the library into the game), and reads commands from standard
 * input that set what a user sets in the desktop tool. The injected side's log lines show here
 * through WriteConsole.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using ObriVia.Common;
using ObriVia.Common.Marshals;
using ObriVia.Common.Messages;
using SlimDX;

namespace ObriVia.Example
{
    public static class Program
    {
        /// <summary>
        /// Printed at start-up, for an unknown or empty command, and when a command's arguments are
        /// missing or don't parse.
        /// </summary>
        private const string Help =
            "commands: box on|off, osd on|off, speed FACTOR, tts on|off, director on|off,\n" +
            "          cam TX TY TZ PX PY PZ ZOOM FRAMES (adds a camera instruction), test MESSAGE (sends\n" +
            "          the message with the instructions added), toggle, quit";

        public static void Main(string[] args)
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var frames = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(directory, "sample.frames"));
            // A new GUID in "N" format (32 hex digits, no hyphens) makes the port name unique for
            // each run, so two hosts never register the same one.
            var channelName = "ObriVia" + Guid.NewGuid().ToString("N");

            var sf5Interface = Serve(channelName);

            var game = Process.Start(new ProcessStartInfo(Path.Combine(directory, "GameStandIn.exe"),
                $"{channelName} \"{Path.Combine(directory, "ObriVia.Injected.SFV.dll")}\" \"{frames}\" {Process.GetCurrentProcess().Id}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true
            });
            Console.WriteLine($"host: serving ipc://{channelName}/{channelName}, game stand-in started with {frames}");
            Console.WriteLine(Help);

            var cameraInstructions = new List<CameraInstruction>();
            string line;
            // The loop ends at end of input, when ReadLine returns null, or on a line that trims
            // to "quit".
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Invariant culture makes "1.5" parse the same in every locale; a missing word
                // throws IndexOutOfRangeException and bad text throws FormatException, and the
                // catch below turns both into the help text.
                float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
                try
                {
                    // An empty line becomes "", which falls to the default case.
                    switch (words.Length == 0 ? "" : words[0])
                    {
                        case "box":
                            // Any word other than "on" switches the viewer off, so "box yes" sets
                            // Active to false.
                            sf5Interface.BoxViewerSettings.Active = words[1] == "on";
                            break;
                        case "osd":
                            sf5Interface.OnScreenDisplaySettings.Active = words[1] == "on";
                            break;
                        case "speed":
                            sf5Interface.SpeedControlSettings.Speed = decimal.Parse(words[1], CultureInfo.InvariantCulture);
                            break;
                        case "tts":
                            sf5Interface.TechToSpeechSettings.Active = words[1] == "on";
                            break;
                        case "director":
                            sf5Interface.DirectorSettings.Active = words[1] == "on";
                            break;
                        case "cam":
                            // "cam" needs eight numbers after it, and FRAMES is parsed as a float
                            // and truncated, so "30.9" gives 30 frames.
                            cameraInstructions.Add(new CameraInstruction(new Vector3(Number(1), Number(2), Number(3)),
                                new Vector3(Number(4), Number(5), Number(6)), null, null, null, Number(7), (long)Number(8)));
                            break;
                        case "test":
                            // Substring(4) drops the leading "test" from the trimmed line, so
                            // "test  hello world" sends "hello world" with its inner spaces
                            // intact; the instructions added so far go with this message, and the
                            // list then starts empty again.
                            sf5Interface.Test(new TestMessage(line.Trim().Substring(4).Trim(), cameraInstructions));
                            cameraInstructions = new List<CameraInstruction>();
                            break;
                        case "toggle":
                            sf5Interface.ToggleHitboxViewer();
                            break;
                        default:
                            Console.WriteLine(Help);
                            // continue skips the echo below, so only commands that ran are echoed.
                            continue;
                    }
                    Console.WriteLine("host: " + line.Trim());
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine(Help);
                }
            }

            // Ending the host closes the game's standard input, which ends the game.
            GC.KeepAlive(game);
            Environment.Exit(0);
        }

        /// <summary>
        /// Serves one SF5Interface at ipc://channelName/channelName, with the colours the desktop
        /// tool sets for each kind of box.
        /// </summary>
        public static SF5Interface Serve(string channelName)
        {
            // The Full filter level lets incoming calls carry types that the default Low level
            // rejects, such as objects passed by reference.
            ChannelServices.RegisterChannel(new IpcChannel(new Hashtable { ["portName"] = channelName },
                new BinaryClientFormatterSinkProvider(),
                new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full }), false);
            var sf5Interface = new SF5Interface();
            RemotingServices.Marshal(sf5Interface, channelName, typeof(SF5Interface));
            SetColors(sf5Interface.BoxViewerSettings);
            return sf5Interface;
        }

        private static void SetColors(BoxViewerSettings settings)
        {
            var hit = settings.HitBoxColorSettings;
            // FromArgb(alpha, colour) keeps the named colour's RGB and replaces only its alpha, so
            // 128 gives about half opacity and 64 about a quarter.
            hit.Strike = Color.FromArgb(128, Color.Red);
            hit.Projectile = Color.FromArgb(128, Color.Orange);
            hit.Grab = Color.FromArgb(128, Color.Blue);
            hit.Unk1 = Color.FromArgb(128, Color.Cyan);
            hit.Proximity = Color.FromArgb(64, Color.Yellow);
            hit.Hazard = Color.FromArgb(96, Color.Magenta);

            var hurt = settings.HurtBoxColorSettings;
            hurt.ProjInvulnerable = Color.FromArgb(128, Color.DarkRed);
            hurt.HitInvulnerable = Color.FromArgb(128, Color.White);
            hurt.Hurt = Color.FromArgb(128, Color.Lime);
            hurt.Grab = Color.FromArgb(128, Color.RoyalBlue);
            hurt.Unk3 = Color.FromArgb(64, Color.Gold);
            hurt.Unk4 = Color.FromArgb(128, Color.Purple);
            hurt.Unk5 = Color.FromArgb(128, Color.Gray);
        }
    }
}
