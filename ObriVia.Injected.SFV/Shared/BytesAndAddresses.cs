/*
 * Finds the game functions the hooks need and stores their addresses in public static fields. Init
 * first reads the Direct3D 11 Present address from a throwaway device and swap chain. It then
 * scans the main module between Start and End for each byte pattern through Memory.ScanForBytes,
 * shifts some results by a fixed offset, and logs them. Init must run before any field is read,
 * and the fields hold zero until then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Enums;
using SlimDX;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using SlimDX.Windows;
using static ObriVia.Common.Utilities.Memory;
using Device = SlimDX.Direct3D11.Device;
using SwapChain = SlimDX.DXGI.SwapChain;

namespace ObriVia.Injected.SFV.Shared
{
    public static class BytesAndAddresses
    {
        #region Byte Arrays

        /// <summary>
        /// Pattern for the hit-box function. The indices in HitBoxSkipBytes, 14 to 17, are exactly
        /// its four 0x00 bytes.
        /// </summary>
        private static readonly byte[] HitBoxSearchBytes = {
            0x48, 0x89, 0x5C, 0x24, 0x10, 0x57, 0x48,
            0x83, 0xEC, 0x10, 0xF3, 0x0F, 0x10, 0x1D,
            0x00, 0x00, 0x00, 0x00, 0x49, 0x8B, 0xD8,
            0x48, 0x8B, 0xFA, 0x4C, 0x8D, 0x91, 0xA0,
            0x0F, 0x00, 0x00, 0x4C
        };

        /// <summary>
        /// Zero-based indices into HitBoxSearchBytes, handed to ScanForBytes along with it.
        /// </summary>
        private static readonly int[] HitBoxSkipBytes =   { 14, 15, 16, 17 };

        /// <summary>
        /// Pattern for the hurt-box function. Its four 0x00 bytes at indices 19 to 22 match
        /// HurtBoxSkipBytes.
        /// </summary>
        private static readonly byte[] HurtBoxSearchBytes = {
            0x48, 0x89, 0x5C, 0x24, 0x10, 0x48, 0x89,
            0x74, 0x24, 0x18, 0x57, 0x48, 0x83, 0xEC,
            0x10, 0xF3, 0x0F, 0x10, 0x1D, 0x00, 0x00,
            0x00, 0x00, 0x41, 0x8B, 0xF1, 0x49, 0x8B,
            0xD8, 0x48, 0x8B, 0xFA
        };

        private static readonly int[] HurtBoxSkipBytes = { 19, 20, 21, 22 };


        /// <summary>
        /// Indices 6 to 10 of this pattern are the five 0x00 bytes that InputFunctionSkipBytes
        /// lists.
        /// </summary>
        private static readonly byte[] InputFunctionSearchBytes = {
            0x48, 0x83, 0xEC, 0x28, 0x48, 0x8B, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x48, 0x33, 0xC4,
            0x48, 0x89, 0x44, 0x24, 0x10, 0x8B, 0x81,
            0xF8, 0x00, 0x00, 0x00, 0x33, 0xD2, 0x4C,
            0x8B, 0xD9, 0x48, 0x89
        };

        private static readonly int[] InputFunctionSkipBytes = { 6, 7, 8, 9, 10 };

        // ReSharper disable once InconsistentNaming
        private static readonly byte[] CameraSearchBytes = {
            0x48, 0x8B, 0xC4, 0x48, 0x89, 0x48, 0x08,
            0x55, 0x53, 0x57, 0x41, 0x56, 0x48, 0x8D,
            0xA8, 0x48, 0xFE, 0xFF, 0xFF, 0x48, 0x81,
            0xEC, 0x98, 0x02, 0x00, 0x00, 0x48, 0x89,
            0x70, 0xD8, 0x48, 0x8D, 0xB1, 0xE8, 0x00, 0x00, 0x00
        };

        private static readonly int[] CameraSkipBytes = { };

        /// <summary>
        /// Matched with no index list, and its match start is stored with no offset.
        /// </summary>
        private static readonly byte[] FrameAdvantageSearchBytes = {
            0x48,
            0x8B,
            0xC4,
            0x48,
            0x89, 0x70, 0x10, 0x48, 0x89, 0x78,
            0x18, 0x55, 0x41, 0x54, 0x41, 0x55,
            0x41, 0x56, 0x41, 0x57, 0x48, 0x8B,
            0xEC
        };
        
        /// <summary>
        /// Begins with three 0xCC bytes, the value PlayerPositionSearchBytes labels Interrupt. Init
        /// adds 3 to the match, so SpeedControlAddress points at the byte after them.
        /// </summary>
        private static readonly byte[] SpeedControlSearchBytes = {
            0xCC, 0xCC, 0xCC, 0x4C, 0x63, 0xCA, 0x4C,
            0x8B, 0xD1, 0x45, 0x85, 0xC0, 0x0F, 0x84,
            0x9C, 0x00, 0x00, 0x00, 0x48, 0x63, 0x49,
            0x08, 0xF3, 0x41, 0x0F, 0x10, 0x12, 0xF3,
            0x0F, 0x10, 0x1D, 0x90, 0x64, 0x33, 0x02,
            0x49, 0x63, 0x52, 0x04, 0x0F, 0xB7, 0xC1,
            0x66, 0x0F, 0x6E, 0xC8, 0x8B, 0xC1, 0xC1,
            0xF8, 0x10, 0x66, 0x0F, 0x6E, 0xC0, 0x0F,
            0x5B, 0xC9, 0xF3, 0x0F, 0x59, 0xCB, 0x0F,
            0x5B, 0xC0
        };

        /// <summary>
        /// Unlike the hit-box list, these indices also point at non-zero bytes, such as index 21
        /// (0x08) and index 38 (0x04).
        /// </summary>
        private static readonly int[] SpeedControlSkipBytes =
        {
            12, 13, 14, 15, 16, 17,
            21, 27, 28, 29, 30, 31,
            32, 33, 34, 38, 50
        };

        /// <summary>
        /// Begins with two 204 bytes. Init adds 2, so PlayerPositionAddress lands on index 2, the
        /// byte 64.
        /// </summary>
        private static readonly byte[] PlayerPositionSearchBytes =
        {
            204,  // Interrupt
            204,  // Interrupt
            64,
            87,
            72,   // REX.W
            131,  // Add/substract amount
            236,  // SP
            80,   // Local variable is 80 bytes long
            131,
            185,
            172,
            6,
            0,
            0,
            0,
            72,   // REX.W
            139,  // Mov rm to r, x86 Assembly
            249,
            15,   // Long jump
            132,
            158,
            1,
            0,
            0,
            72,   // REX.W
            137,  // Mov r to r/m, x86 Assembly
            92,
            36,
            96,
            72,
            137,
            116,
            36,
            104,
            72,
            141,
            53,
            225,
            195,
            249,
            2,
            15,
            41,
            116,
            36,
            64,
            72,
            141,
            84,
            36,
            48,
            69,
            51,
            201,
            76,
            139,
            198
        };

        /// <summary>
        /// Every index is below 57, the length of PlayerPositionSearchBytes, so each one points
        /// inside the pattern.
        /// </summary>
        private static readonly int[] PlayerPositionSkipBytes = {
            7, 10, 11, 12, 13,
            18, 19, 20, 21, 22,
            23, 28, 33, 34, 35,
            36, 37, 38, 39, 40,
            45, 50
        };

        /// <summary>
        /// Begins with nine 204 bytes. Init adds 9, so FrameCounterAddress lands on index 9, the
        /// byte 64, just past them.
        /// </summary>
        private static readonly byte[] FrameCounterSearchBytes =
        {
            204,  // Interrupt
            204,  // Interrupt
            204, 
            204, 
            204, 
            204, 
            204, 
            204, 
            204, 
            64,
            83,   // push rbx
            72,   // REX.W
            131,  // Add/substract amount
            236,  // SP
            32,   // 32 
            72,   // REX.W
            139,  // Mov rm to r, x86 Assembly
            217,
            232,  // Branch/call function
            130,
            247,
            255,
            255,
            72,   // REX.W
            139,  // Mov rm to r, x86 Assembly
            75,
            40,
            72,   // REX.W
            133,  // Bitwise comparison
            201,
            116,  // Short jump
            10
        };

        /// <summary>
        /// Indices 19 to 22 are the four bytes right after the byte commented "Branch/call
        /// function" at index 18.
        /// </summary>
        private static readonly int[] FrameCounterSkipBytes = {
            19, 20, 21, 22,
        };
        
        /// <summary>
        /// A 32-byte pattern matched with no index list and no offset.
        /// </summary>
        private static readonly byte[] PlayerStatusSearchBytes =
        {
            72,     // REX.W
            137,    // Mov r to r/m
            92,
            36,
            8,
            72,     // REX.W
            137,    // Mov r to r/m
            108,
            36,
            16,
            72,     // REX.W
            137,    // Mov r to r/m
            116,
            36,
            24,
            72,     // REX.W
            137,    // Mov r to r/m
            124,
            36,
            32,
            65,
            84,     // push r12
            65,
            86,     // push r14
            65,
            87,     // push r15
            72,     // REX.W
            131,    // Add/substract amount
            236,    // SP
            80,     // 80
            243,
            15
        };
        #endregion
        
        /// <summary>
        /// Static readonly fields are set once when the class is first used, so Start and End
        /// describe the main module at that moment, with End being Start plus the module size.
        /// </summary>
        private static readonly long Start = Process.GetCurrentProcess().MainModule.BaseAddress.ToInt64();
        private static readonly long End = Process.GetCurrentProcess().MainModule.ModuleMemorySize + Start;
        
        #region Address variables
        /// <summary>
        /// PresentAddress comes from a Direct3D function table, while the other addresses come from
        /// pattern scans. All stay 0 until Init runs.
        /// </summary>
        public static long PresentAddress;

        public static long InputFunctionAddress;

        public static long CameraControlAddress;

        public static long CalculateHitboxAddress;

        public static long CalculateHurtboxAddress;

        public static long FrameAdvantageAddress;

        public static long SpeedControlAddress;

        public static long PlayerPositionAddress;

        public static long FrameCounterAddress;
        
        public static long PlayerStatusAddress;

        public static long ChargeAddress;
        #endregion

        /// <summary>
        /// PresentAddress is not in this list; it shows up in the table log written by
        /// FetchPresentHookAddress.
        /// </summary>
        private static void LogAddresses()
        {
            Communication.WriteLine(
                "\n Delegate Addresses\n"
                + string.Join("\n",
                new List<string>
                {
                    LogAddress("Camera control", CameraControlAddress),
                    LogAddress("Calculate hitbox", CalculateHitboxAddress),
                    LogAddress("Calculate hurtbox", CalculateHurtboxAddress),
                    LogAddress("Player Position", PlayerPositionAddress),
                    LogAddress("Speed Control", SpeedControlAddress),
                    LogAddress("Frame Advantage", FrameAdvantageAddress),
                    LogAddress("Input function", InputFunctionAddress),
                    LogAddress("Frame Counter function", FrameCounterAddress),
                    LogAddress("Player Status function", PlayerStatusAddress),
                }
                )
            );
        }

        private static string LogAddress(string addressName, long address)
        {
            // PadRight(27) lines up the colons, since every name is shorter than 27 characters.
            // The X format prints upper-case hex without a prefix, so 255 prints as FF.
            return $"\t{addressName.PadRight(27)} : {address:X}";
        }

        /// <summary>
        /// Returns a SwapChainDescription a window 100x100
        /// </summary>
        /// <param name="windowHandle">the windows handle</param>
        /// <returns>The created description</returns>
        private static SwapChainDescription CreateSwapChainDescription(IntPtr windowHandle)
        {
            // The swap chain is created only so that FetchPresentHookAddress can read its function
            // table, and this one window-sized buffer serves that purpose.
            return new SwapChainDescription
            {
                BufferCount = 1,
                Flags = SwapChainFlags.None,
                IsWindowed = true,
                ModeDescription = new ModeDescription(100, 100, new Rational(60, 1), Format.R8G8B8A8_UNorm),
                OutputHandle = windowHandle,
                SampleDescription = new SampleDescription(1, 0),
                SwapEffect = SwapEffect.Discard,
                Usage = Usage.RenderTargetOutput
            };
        }

        /// <summary>
        /// Finds and returns from a pointer the array of function adress starting from startIndex
        /// and ending at numOfMethods + startIndex
        /// </summary>
        /// <param name="pointer">The pointer at the beginning of VTBL</param>
        /// <returns>The array of addresses</returns>
        private static IntPtr[] GetVTblAddresses(IntPtr pointer, int startIndex, int numberOfMethods)
        {
            var vTblAddresses = new List<IntPtr>();
            // A COM pointer's first pointer-sized value is the address of its function table.
            // Entry i lies i * IntPtr.Size bytes further on, so entry 8 is at offset 64 in a
            // 64-bit process.
            IntPtr vTable = Marshal.ReadIntPtr(pointer);
            for (var i = startIndex; i < startIndex + numberOfMethods; i++)
            {
                vTblAddresses.Add(Marshal.ReadIntPtr(vTable, i * IntPtr.Size));
            }
            return vTblAddresses.ToArray();
        }

        /// <summary>
        /// Finds and returns from a pointer the array of function adress starting from 0
        /// and ending at numOfMethods
        /// </summary>
        /// <param name="pointer">The pointer at the beginning of VTBL</param>
        /// <returns>The array of addresses</returns>
        private static IntPtr[] GetVTblAddresses(IntPtr pointer, int numberOfMethods)
        {
            // Reads the first numberOfMethods entries, starting at slot 0.
            return GetVTblAddresses(pointer, 0, numberOfMethods);
        }

        /// <summary>
        /// Gets the address pointer of the dx11 present function
        /// </summary>
        /// <returns>The function Pointer</returns>
        private static long FetchPresentHookAddress()
        {
            // The RenderForm only supplies a window handle and is never shown here.
            var renderForm = new RenderForm();
            Device device;
            SwapChain swapChain;
            Device.CreateWithSwapChain(DriverType.Hardware, DeviceCreationFlags.None, CreateSwapChainDescription(renderForm.Handle), out device, out swapChain);
            var d3D11VTblAddresses = new List<IntPtr>();
            var dxgiSwapChainVTblAddresses = new List<IntPtr>();

            Communication.WriteLine("Gathering addresses from device...");
            // The FunctionCount member of each enum sets how many entries are read from each
            // table.
            d3D11VTblAddresses.AddRange(GetVTblAddresses(device.ComPointer, (int)D3D11DeviceVTbl.FunctionCount));
            dxgiSwapChainVTblAddresses.AddRange(GetVTblAddresses(swapChain.ComPointer, (int)DXGISwapChainVTbl.FunctionCount));

            // IndexOf returns the first match, so two entries with the same address are both
            // labelled with the earlier slot's name.
            var d3D11VTblLog = string.Join("\n\t", d3D11VTblAddresses.Select(address => address.ToString("X") + " - " + (D3D11DeviceVTbl) d3D11VTblAddresses.IndexOf(address)));
            var dxgiSwapChainVTblLog = string.Join("\n\t", dxgiSwapChainVTblAddresses.Select(address => address.ToString("X") + " - " + (DXGISwapChainVTbl) dxgiSwapChainVTblAddresses.IndexOf(address)));
            Communication.WriteLine("\nd3d11VTblAddresses: " +
                                    "\n" + d3D11VTblLog + "\n\ndxgiSwapChainVTblAddresses: " +
                                    "\n" + dxgiSwapChainVTblLog);

            // Only the addresses are needed, so the throwaway chain, device and window are released.
            swapChain.Dispose();
            device.Dispose();
            renderForm.Dispose();

            // Present's slot in DXGISwapChainVTbl selects its entry from the throwaway chain's
            // table, and that entry is returned as a 64-bit number.
            return dxgiSwapChainVTblAddresses[(int)DXGISwapChainVTbl.Present].ToInt64();
        }

        public static void Init()
        {
            Communication.WriteLine(Start);
            Communication.WriteLine(End);
            
            // The Present address is read before the pattern scans, and none of them use it.
            PresentAddress = FetchPresentHookAddress();

            // The camera, hit-box and hurt-box scans store the match start unchanged.
            CameraControlAddress = ScanForBytes(CameraSearchBytes, Start, End);

            CalculateHitboxAddress = ScanForBytes(HitBoxSearchBytes, Start, End, HitBoxSkipBytes);
            
            CalculateHurtboxAddress = ScanForBytes(HurtBoxSearchBytes, Start, End, HurtBoxSkipBytes);

            PlayerPositionAddress = ScanForBytes(PlayerPositionSearchBytes, Start, End, PlayerPositionSkipBytes) + 2;

            SpeedControlAddress = ScanForBytes(SpeedControlSearchBytes, Start, End, SpeedControlSkipBytes) + 3;

            FrameAdvantageAddress = ScanForBytes(FrameAdvantageSearchBytes, Start, End);

            // Unlike SpeedControlAddress, this is not shifted: the pattern has no leading 0xCC
            // padding and starts with the function's first instruction, 0x48 0x83 0xEC 0x28.
            InputFunctionAddress = ScanForBytes(InputFunctionSearchBytes, Start, End, InputFunctionSkipBytes);

            FrameCounterAddress = ScanForBytes(FrameCounterSearchBytes, Start, End, FrameCounterSkipBytes) + 9;

            PlayerStatusAddress = ScanForBytes(PlayerStatusSearchBytes, Start, End);

            // Logs after all scans so every result can be checked together in the host output.
            LogAddresses();
        }
    }
}
