/*
 * Stand-in for the fighting game the tool is injected into; the game itself can't be had here.
 * Like EasyHook it loads ObriVia.Injected.SFV.dll, builds its entry point (Main) with the host's
 * channel name and runs Run on a thread of its own. The game keeps its state in unmanaged memory,
 * at the offsets the hooks read, and every frame calls its functions: through the installed hook
 * where EasyHook's LocalHook holds one, as the patched jump would, else directly. It holds none of
 * the game's machine code, so the injected scan finds nothing; once a hook is in place, the game
 * puts the address of its own function (made with the hook's delegate type) into the
 * BytesAndAddresses field where the scan would have put it, so the hook calls the game's function.
 * Each frame prints what the game saw: the speed value its speed function received and its camera;
 * the swap chain's Present then prints what the overlay drew.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using EasyHook;
using SlimDX;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using SlimDX.Windows;
using Device = SlimDX.Direct3D11.Device;

namespace GameStandIn
{
    public class Game
    {
        private class Context : RemoteHooking.IContext
        {
            public int HostPID { get; set; }
        }

        private delegate int PresentFunction(IntPtr swapChain, int syncInterval, PresentFlags flags);

        /// <summary>
        /// The hooks' delegate types, each with the BytesAndAddresses field of its function.
        /// Present has none: its address comes from the swap chain's function table.
        /// </summary>
        private static readonly Dictionary<string, string> AddressFields = new Dictionary<string, string>
        {
            ["DFrameCounter"] = "FrameCounterAddress",
            ["DSpeedControl"] = "SpeedControlAddress",
            ["DPlayerPosition"] = "PlayerPositionAddress",
            ["DCalculateHitbox"] = "CalculateHitboxAddress",
            ["DCalculateHurtbox"] = "CalculateHurtboxAddress",
            ["DFrameAdvantage"] = "FrameAdvantageAddress",
            ["DPlayerStatus"] = "PlayerStatusAddress",
            ["DCameraControl"] = "CameraControlAddress",
            ["DSwapChainPresent"] = null
        };

        // Game state: frame counter, the speed value received, the frame-advantage timers.
        public const int FrameCounterOffset = 0x00, SpeedOffset = 0x08, P1TimerOffset = 0xF4, P2TimerOffset = 0x12C;
        // A player: number (0 or 1), position and side.
        public const int PlayerNumberOffset = 0x250, PositionXOffset = 0x6F0, PositionYOffset = 0x6F4, SideOffset = 0x7F4;
        // The camera, raw values a hundred times the game's units; Z is stored before Y.
        public const int TargetXOffset = 0x170, TargetZOffset = 0x174, TargetYOffset = 0x178;
        public const int PositionXCameraOffset = 0x17C, PositionZCameraOffset = 0x180, PositionYCameraOffset = 0x184;
        public const int PitchOffset = 0x188, YawOffset = 0x18C, RollOffset = 0x190, ZoomOffset = 0x194;
        // A box list: a count, then 20-byte entries of X, Y, width, height (floats) and kind (int).
        public const int MaxBoxes = 64, BoxEntrySize = 20;

        public readonly long State = Allocate(0x200);
        public readonly long[] Players = { Allocate(0x800), Allocate(0x800) };
        public readonly long[] HitboxLists = { Allocate(4 + MaxBoxes * BoxEntrySize), Allocate(4 + MaxBoxes * BoxEntrySize) };
        public readonly long[] HurtboxLists = { Allocate(4 + MaxBoxes * BoxEntrySize), Allocate(4 + MaxBoxes * BoxEntrySize) };
        public readonly long Camera = Allocate(0x200);

        private readonly Frames _frames;
        private readonly SwapChain _swapChain;
        private readonly List<Delegate> _ownFunctions = new List<Delegate>();
        private readonly HashSet<string> _wired = new HashSet<string>();
        private Assembly _injected;
        private Thread _run;
        private int _played;
        private Frame _frame;

        public Game(Frames frames)
        {
            _frames = frames;
            Marshal.WriteInt32(new IntPtr(Players[1] + PlayerNumberOffset), 1);
            Device.CreateWithSwapChain(DriverType.Hardware, DeviceCreationFlags.None, new SwapChainDescription
            {
                BufferCount = 1,
                IsWindowed = true,
                ModeDescription = new ModeDescription(1280, 720, new Rational(60, 1), Format.R8G8B8A8_UNorm),
                OutputHandle = new RenderForm().Handle,
                SampleDescription = new SampleDescription(1, 0),
                SwapEffect = SwapEffect.Discard,
                Usage = Usage.RenderTargetOutput
            }, out _, out _swapChain);
        }

        private static long Allocate(int size)
        {
            var memory = Marshal.AllocHGlobal(size);
            for (var i = 0; i < size; i++)
                Marshal.WriteByte(memory, i, 0);
            return memory.ToInt64();
        }

        /// <summary>
        /// As EasyHook does inside the target: loads the library, builds its entry point and runs
        /// it on a background thread.
        /// </summary>
        public void Inject(string libraryPath, string channelName, int hostPid)
        {
            _injected = Assembly.LoadFrom(libraryPath);
            var entryPointType = _injected.GetExportedTypes().First(type => typeof(IEntryPoint).IsAssignableFrom(type));
            var context = new Context { HostPID = hostPid };
            var entryPoint = Activator.CreateInstance(entryPointType, context, channelName);
            _run = new Thread(() =>
            {
                try
                {
                    entryPointType.GetMethod("Run").Invoke(entryPoint, new object[] { context, channelName });
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("game: the injected Run ended: " + e.InnerException?.Message);
                }
            }) { IsBackground = true };
            _run.Start();
        }

        /// <summary>
        /// Plays the next frame of the input, starting over after the last, and presents it.
        /// </summary>
        public void PlayFrame()
        {
            _frame = _frames.List[_played % _frames.List.Count];
            _played++;

            Call("DFrameCounter", new Action<long>(FrameCounter), State);
            Call("DSpeedControl", new Action<long, int, int>(SpeedControl), State, _frame.Speed, 0);
            for (var p = 0; p < 2; p++)
            {
                Call("DPlayerPosition", new Action<long>(PlayerPosition), Players[p]);
                Call("DCalculateHitbox", new Action<long, long, long, int>(CalculateHitbox), HitboxLists[p], Players[p], 0L, 0);
                Call("DCalculateHurtbox", new Action<long, long, long, int>(CalculateHurtbox), HurtboxLists[p], Players[p], 0L, 0);
                Call("DPlayerStatus", new Func<long, int>(PlayerStatus), Players[p]);
            }
            Call("DFrameAdvantage", new Func<long, int>(FrameAdvantage), State);
            Call("DCameraControl", new Func<long, int>(CameraControl), Camera);

            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "frame {0}: speed {1} | camera target ({2:0.00}, {3:0.00}, {4:0.00}) position ({5:0.00}, {6:0.00}, {7:0.00}) zoom {8:0.00} pitch {9:0.00} yaw {10:0.00} roll {11:0.00}",
                _played, ReadInt(State + SpeedOffset),
                ReadFloat(Camera + TargetXOffset) / 100, ReadFloat(Camera + TargetYOffset) / 100, ReadFloat(Camera + TargetZOffset) / 100,
                ReadFloat(Camera + PositionXCameraOffset) / 100, ReadFloat(Camera + PositionYCameraOffset) / 100, ReadFloat(Camera + PositionZCameraOffset) / 100,
                ReadFloat(Camera + ZoomOffset), ReadFloat(Camera + PitchOffset), ReadFloat(Camera + YawOffset), ReadFloat(Camera + RollOffset)));

            Call("DSwapChainPresent", new PresentFunction((swapChain, syncInterval, flags) => SwapChain.FromPointer(swapChain).Present(syncInterval, flags).Code),
                _swapChain.ComPointer, 0, PresentFlags.None);
        }

        /// <summary>
        /// Calls the game's function through the hook that intercepts it on this thread, if any.
        /// The first time, the game's own function is handed to the hook as its original.
        /// </summary>
        private object Call(string function, Delegate own, params object[] arguments)
        {
            var hook = LocalHook.Installed.LastOrDefault(h => h.Callback.GetType().Name == function && h.IsThreadIntercepted(Thread.CurrentThread.ManagedThreadId));
            if (hook == null)
                return own.DynamicInvoke(arguments);

            if (AddressFields[function] != null && _wired.Add(function))
            {
                var original = Delegate.CreateDelegate(hook.Callback.GetType(), own.Target, own.Method);
                _ownFunctions.Add(original);
                _injected.GetType("ObriVia.Injected.SFV.Shared.BytesAndAddresses").GetField(AddressFields[function])
                    .SetValue(null, Marshal.GetFunctionPointerForDelegate(original).ToInt64());
            }
            try
            {
                return hook.Callback.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private void FrameCounter(long state)
        {
            WriteInt(state + FrameCounterOffset, ReadInt(state + FrameCounterOffset) + 1);
        }

        private void SpeedControl(long state, int speed, int val3)
        {
            WriteInt(state + SpeedOffset, speed);
        }

        private void PlayerPosition(long player)
        {
            var p = ReadInt(player + PlayerNumberOffset);
            WriteFloat(player + PositionXOffset, _frame.X[p]);
            WriteFloat(player + PositionYOffset, _frame.Y[p]);
            WriteInt(player + SideOffset, _frame.Side[p]);
        }

        private void CalculateHitbox(long list, long player, long val3, int val4)
        {
            WriteBoxes(list, player, true);
        }

        private void CalculateHurtbox(long list, long player, long val3, int val4)
        {
            WriteBoxes(list, player, false);
        }

        private void WriteBoxes(long list, long player, bool hitboxes)
        {
            var number = ReadInt(player + PlayerNumberOffset) + 1;
            var boxes = _frame.Boxes.Where(box => box.Player == number && box.IsHitbox == hitboxes).Take(MaxBoxes).ToList();
            WriteInt(list, boxes.Count);
            for (var i = 0; i < boxes.Count; i++)
            {
                var entry = list + 4 + i * BoxEntrySize;
                WriteFloat(entry, boxes[i].X);
                WriteFloat(entry + 4, boxes[i].Y);
                WriteFloat(entry + 8, boxes[i].Width);
                WriteFloat(entry + 12, boxes[i].Height);
                WriteInt(entry + 16, boxes[i].Kind);
            }
        }

        private int PlayerStatus(long player)
        {
            return 0;
        }

        private int FrameAdvantage(long state)
        {
            WriteInt(state + P1TimerOffset, _frame.Timer[0]);
            WriteInt(state + P2TimerOffset, _frame.Timer[1]);
            return 0;
        }

        /// <summary>
        /// The game's own camera: 4 units in front of the stage, level with the players' midpoint
        /// and looking at it, 60 degrees wide.
        /// </summary>
        private int CameraControl(long camera)
        {
            var middle = (_frame.X[0] + _frame.X[1]) / 2 * 100;
            WriteFloat(camera + TargetXOffset, middle);
            WriteFloat(camera + TargetYOffset, 100);
            WriteFloat(camera + TargetZOffset, 0);
            WriteFloat(camera + PositionXCameraOffset, middle);
            WriteFloat(camera + PositionYCameraOffset, 100);
            WriteFloat(camera + PositionZCameraOffset, 400);
            WriteFloat(camera + PitchOffset, 0);
            WriteFloat(camera + YawOffset, -90);
            WriteFloat(camera + RollOffset, 0);
            WriteFloat(camera + ZoomOffset, 60);
            return 0;
        }

        private static int ReadInt(long address) => Marshal.ReadInt32(new IntPtr(address));

        private static void WriteInt(long address, int value) => Marshal.WriteInt32(new IntPtr(address), value);

        private static float ReadFloat(long address) => BitConverter.ToSingle(BitConverter.GetBytes(ReadInt(address)), 0);

        private static void WriteFloat(long address, float value) => WriteInt(address, BitConverter.ToInt32(BitConverter.GetBytes(value), 0));

        /// <summary>
        /// GameStandIn CHANNEL LIBRARY FRAMES HOSTPID: plays the frames until its standard input
        /// closes, as it does when the host ends, and then gives the injected Run a few seconds to
        /// notice that the host is gone and end.
        /// </summary>
        public static void Main(string[] args)
        {
            var game = new Game(Frames.Load(args[2]));
            new Thread(() =>
            {
                Console.In.ReadToEnd();
                game._run?.Join(5000);
                Environment.Exit(0);
            }) { IsBackground = true }.Start();

            game.Inject(args[1], args[0], int.Parse(args[3]));
            var timer = Stopwatch.StartNew();
            for (var frame = 1; ; frame++)
            {
                game.PlayFrame();
                var wait = frame * 1000L / game._frames.Fps - timer.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
        }
    }
}
