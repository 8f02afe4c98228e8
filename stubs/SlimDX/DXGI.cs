/*
 * Stand-in for SlimDX.DXGI. A swap chain's ComPointer leads to IDXGISwapChain's table of 18
 * function addresses; its Present slot (8) is a real function that presents that swap chain, and
 * Present prints the lines the frame drew.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SlimDX.DXGI
{
    public enum Format
    {
        Unknown = 0,
        R32G32B32A32_Float = 2,
        R8G8B8A8_UNorm = 28
    }

    [Flags]
    public enum SwapChainFlags
    {
        None = 0
    }

    public enum SwapEffect
    {
        Discard = 0,
        Sequential = 1
    }

    [Flags]
    public enum Usage
    {
        RenderTargetOutput = 0x20
    }

    [Flags]
    public enum PresentFlags
    {
        None = 0
    }

    public struct ModeDescription
    {
        public int Width { get; }
        public int Height { get; }
        public Rational RefreshRate { get; }
        public Format Format { get; }

        public ModeDescription(int width, int height, Rational refreshRate, Format format)
        {
            Width = width;
            Height = height;
            RefreshRate = refreshRate;
            Format = format;
        }
    }

    public struct SampleDescription
    {
        public int Count { get; }
        public int Quality { get; }

        public SampleDescription(int count, int quality)
        {
            Count = count;
            Quality = quality;
        }
    }

    public struct SwapChainDescription
    {
        public int BufferCount { get; set; }
        public SwapChainFlags Flags { get; set; }
        public bool IsWindowed { get; set; }
        public ModeDescription ModeDescription { get; set; }
        public IntPtr OutputHandle { get; set; }
        public SampleDescription SampleDescription { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public Usage Usage { get; set; }
    }

    public class Device : ComObject
    {
    }

    public class SwapChain : ComObject
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int PresentMethod(IntPtr swapChain, int syncInterval, PresentFlags flags);

        private static readonly Dictionary<IntPtr, SwapChain> SwapChains = new Dictionary<IntPtr, SwapChain>();

        /// <summary>
        /// Present is method 8: IUnknown's 3, IDXGIObject's 4 and IDXGIDeviceSubObject's 1 come first.
        /// </summary>
        private static readonly IntPtr VTable = CreateVTable(18, 8, new PresentMethod((swapChain, syncInterval, flags) => FromPointer(swapChain).Present(syncInterval, flags).Code));

        public Device Device { get; } = new Device();

        internal Direct3D11.Device Direct3DDevice { get; }

        internal SwapChain(Direct3D11.Device device, SwapChainDescription description)
        {
            Direct3DDevice = device;
            ComPointer = CreateComPointer(VTable);
            lock (SwapChains)
            {
                SwapChains.Add(ComPointer, this);
            }
        }

        public static SwapChain FromPointer(IntPtr pointer)
        {
            lock (SwapChains)
            {
                // Only swap chains made by this stub are found, and any other pointer throws
                // KeyNotFoundException, whereas SlimDX wraps whatever interface the pointer leads
                // to.
                return SwapChains[pointer];
            }
        }

        /// <summary>
        /// Shows the frame: prints each line drawn since the last Present.
        /// </summary>
        public Result Present(int syncInterval, PresentFlags flags)
        {
            // syncInterval and flags are ignored and nothing reaches a screen, whereas SlimDX's
            // Present hands the back buffer to DXGI for display.
            foreach (var line in Direct3DDevice.ImmediateContext.TakeFrame())
            {
                Console.WriteLine("  overlay " + line);
            }
            return new Result(0);
        }
    }
}
