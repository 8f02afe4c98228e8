using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ObriVia.Common.Utilities
{
    /// <summary>
    /// Reads and writes go straight to addresses in the current process through Marshal. Each
    /// address must be valid and accessible there.
    /// </summary>
    public static class Memory
    {
        /// <summary>
        /// The original bytes of each NOPed range, keyed by start address, kept for restoring.
        /// </summary>
        private static readonly Dictionary<long, byte[]> OriginalBytes = new Dictionary<long, byte[]>();

        /// <summary>
        /// Reads a float from memory.
        /// </summary>
        /// <param name="address">Base address to read from.</param>
        /// <returns>Value read from memory.</returns>
        public static float ReadFloatFromMemory(long address)
        {
            var newAddress = new IntPtr(address);
            var data = new float[1];
            Marshal.Copy(newAddress, data, 0, 1);
            return data[0];
        }

        /// <summary>
        /// Reads an int from memory.
        /// </summary>
        /// <param name="address">Base address to read from.</param>
        /// <returns>Value read from memory.</returns>
        public static int ReadIntFromMemory(long address)
        {
            var newAddress = new IntPtr(address);
            var data = new int[1];
            Marshal.Copy(newAddress, data, 0, 1);
            return data[0];
        }

        /// <summary>
        /// Reads an long from memory.
        /// </summary>
        /// <param name="address">Base address to read from.</param>
        /// <returns>Value read from memory.</returns>
        public static long ReadLongFromMemory(long address)
        {
            var newAddress = new IntPtr(address);
            var data = new long[1];
            Marshal.Copy(newAddress, data, 0, 1);
            return data[0];
        }

        /// <summary>
        /// Reads an byte from memory.
        /// </summary>
        /// <param name="address">Base address to read from.</param>
        /// <returns>Value read from memory.</returns>
        public static byte ReadByteFromMemory(long address)
        {
            var newAddress = new IntPtr(address);
            var data = new byte[1];
            Marshal.Copy(newAddress, data, 0, 1);
            return data[0];
        }

        /// <summary>
        /// Reads an array of bytes from memory.
        /// </summary>
        /// <param name="address">Base address to read from.</param>
        /// <param name="length">Number of bytes to read.</param>
        /// <returns>Value read from memory.</returns>
        public static byte[] ReadArrayOfBytesFromMemory(long address, int length)
        {
            var newAddress = new IntPtr(address);
            var data = new byte[length];
            Marshal.Copy(newAddress, data, 0, length);
            return data;
        }

        /// <summary>
        /// Writes float to memory.
        /// </summary>
        /// <param name="address">Base address to write to.</param>
        /// <param name="value">Float to write.</param>
        public static void WriteToMemory(long address, float value)
        {
            var data = BitConverter.GetBytes(value);
            // The float's bit pattern is reinterpreted as an int, so its exact four bytes are
            // written rather than a converted integer value.
            var number = BitConverter.ToInt32(data, 0);
            Marshal.WriteInt32(new IntPtr(address), number);
        }

        /// <summary>
        /// Writes int to memory.
        /// </summary>
        /// <param name="address">Base address to write to.</param>
        /// <param name="value">Int to write.</param>
        public static void WriteToMemory(long address, int value)
        {
            Marshal.WriteInt32(new IntPtr(address), value);
        }

        /// <summary>
        /// Writes long to memory.
        /// </summary>
        /// <param name="address">Base address to write to.</param>
        /// <param name="value">Long to write.</param>
        public static void WriteToMemory(long address, long value)
        {
            Marshal.WriteInt64(new IntPtr(address), value);
        }

        /// <summary>
        /// Writes byte to memory.
        /// </summary>
        /// <param name="address">Base address to write to.</param>
        /// <param name="value">Intger to write.</param>
        public static void WriteToMemory(long address, byte value)
        {
            Marshal.WriteByte(new IntPtr(address), value);
        }

        /// <summary>
        /// Writes array of bytes to memory.
        /// </summary>
        /// <param name="address">Base address to write to.</param>
        /// <param name="value">Array of bytes to write.</param>
        public static void WriteToMemory(long address, byte[] value)
        {
            // Written one byte at a time. An empty array writes nothing.
            for (var i = 0; i < value.Length; i++)
            {
                Marshal.WriteByte(new IntPtr(address + i), value[i]);
            }
        }

        /// <summary>
        /// Writes NOP instruction X times starting at address and saves intrusings original bytes for later restoration.
        /// </summary>
        /// <param name="address">Base address to write NOP to.</param>
        /// <param name="bytesToNOP">Charecter length of to repeat NOP for.</param>
        public static void NOPBytes(long address, int bytesToNOP)
        {
            // A range already NOPed at this address is left alone, so the saved bytes are never
            // replaced by NOPs. Ranges are keyed only by start address, so a repeat call with a
            // different length is ignored.
            if (OriginalBytes.ContainsKey(address)) { return; }
            // The originals must be saved before they are overwritten.
            OriginalBytes.Add(address, ReadArrayOfBytesFromMemory(address, bytesToNOP));
            var code = new byte[bytesToNOP];
            for (var i = 0; i < bytesToNOP; i++)
            {
                // 0x90 is the single-byte x86 NOP.
                code[i] = 0x90;
            }

            WriteToMemory(address, code);
        }

        /// <summary>
        /// Restores the bytes that were NOPed starting at Address.
        /// </summary>
        /// <param name="address">Base address to restore bytes to.</param>
        public static void RestoreNOPBytes(long address)
        {
            // An address that was never NOPed, or was already restored, is ignored.
            if (!OriginalBytes.ContainsKey(address)) { return; }
            WriteToMemory(address, OriginalBytes[address]);
            OriginalBytes.Remove(address);
        }

        /// <summary>
        /// Restores all the NOP bytes.
        /// </summary>
        public static void RestoreNOPBytes()
        {
            foreach (var key in OriginalBytes.Keys)
            {
                WriteToMemory(key, OriginalBytes[key]);
            }
            // Cleared only after the loop, because removing keys while enumerating would throw.
            OriginalBytes.Clear();
        }

        /// <summary>
        /// Scans for a chain of bytes between module offsets.
        /// </summary>
        /// <param name="bytesToFind">Bytes to be searched for.</param>
        /// <param name="start">Offset to begin the search.</param>
        /// <param name="end">Offset to end the search.</param>
        /// <param name="skipBytes">Any bytes in the chain that needs to be skipped and trated as a wild card.</param>
        /// <returns>The base address of the first sequence of bytes to be foun (If not found it will return 0).</returns>
        public static long ScanForBytes(byte[] bytesToFind, long start, long end, int[] skipBytes = null)
        {
            // Don't scan for bytes into the space where it cant fit.
            end -= bytesToFind.Length;

            // Look for bytes that match the first byte in the sequence.
            for (var i = start; i <= end; i++)
            {
                // bytesToFind must not be empty. The last start tried is end minus its length: for
                // start 0x1000, end 0x1010 and four bytes, that is 0x100C.
                var byteContent = ReadByteFromMemory(i);

                // The first byte is compared before wildcards are consulted, so index 0 in
                // skipBytes has no effect.
                if (byteContent != bytesToFind[0]) { continue; }

                // Load sequence of the same length after the starting address.
                var bytesToTest = ReadArrayOfBytesFromMemory(i, bytesToFind.Length);
                // isMismatch becomes true at the first differing byte. If it stays false, every
                // non-skipped byte matched.
                var isMismatch = false;

                for (int j = 0; j < bytesToTest.Length; j++)
                {
                    if (skipBytes != null && skipBytes.Contains(j)) { continue; }
                    if (bytesToTest[j] == bytesToFind[j]) { continue; }
                    isMismatch = true;
                    break;
                }
                if (!isMismatch)
                {
                    Console.WriteLine("Scan complete, found Address: " + i.ToString("X"));
                    return i;
                }
            }
            Console.WriteLine("Scan complete, did not find complete sequence.");
            // 0 means not found, so callers must treat a zero address as a miss.
            return 0L;
        }
    }
}
