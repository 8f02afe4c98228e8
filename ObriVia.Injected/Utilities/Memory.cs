/*
 * Reads and writes raw values at absolute addresses in the current process through Marshal, and
 * finds code by scanning memory for a byte pattern. NOPBytes and RestoreNOPBytes share the
 * OriginalBytes map. A patch saves the bytes it overwrites under its address, and a restore writes
 * those bytes back and removes the entry. ScanForBytes returns the first matching address, or 0
 * when nothing matches, so callers have to treat 0 as not found.
 */
namespace ObriVia.Injected.Utilities
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text;
  using static Shared.Communication;

  static class Memory
  {
    /// <summary>
    /// Saved bytes keyed by the patch's start address, with at most one entry per address.
    /// </summary>
    static readonly Dictionary<long, byte[]> OriginalBytes = new Dictionary<long, byte[]>();

    public static float ReadFloatFromMemory(long address)
    {
      var pointedAt = new IntPtr(address);
      var result = new float[1];
      Marshal.Copy(pointedAt, result, 0, 1);
      return result[0];
    }

    public static int ReadIntFromMemory(long address)
    {
      var pointedAt = new IntPtr(address);
      var result = new int[1];
      Marshal.Copy(pointedAt, result, 0, 1);
      return result[0];
    }

    public static long ReadLongFromMemory(long address)
    {
      var pointedAt = new IntPtr(address);
      var result = new long[1];
      Marshal.Copy(pointedAt, result, 0, 1);
      return result[0];
    }

    public static byte ReadByteFromMemory(long address)
    {
      var pointedAt = new IntPtr(address);
      var result = new byte[1];
      Marshal.Copy(pointedAt, result, 0, 1);
      return result[0];
    }

    public static byte[] ReadArrayOfBytesFromMemory(long address, int length)
    {
      var pointedAt = new IntPtr(address);
      var result = new byte[length];
      Marshal.Copy(pointedAt, result, 0, length);
      return result;
    }

    public static void WriteToMemory(long address, float value)
    {
      // Keeps the float's IEEE bit pattern unchanged by writing it as a 32-bit integer, because
      // Marshal has no float writer.
      var asInt = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
      var pointedAt = new IntPtr(address);
      Marshal.WriteInt32(pointedAt, asInt);
    }

    public static void WriteToMemory(long address, int value)
    {
      var pointedAt = new IntPtr(address);
      Marshal.WriteInt32(pointedAt, value);
    }

    public static void WriteToMemory(long address, long value)
    {
      var pointedAt = new IntPtr(address);
      Marshal.WriteInt64(pointedAt, value);
    }

    public static void WriteToMemory(long address, byte value)
    {
      var pointedAt = new IntPtr(address);
      Marshal.WriteByte(pointedAt, value);
    }

    public static void WriteToMemory(long address, byte[] value)
    {
      // Writes one byte at a time; the target must already be writable, because nothing here
      // changes page protection.
      for (var i = 0; i < value.Length; i++)
      {
        var pointedAt = new IntPtr(address + i);
        Marshal.WriteByte(pointedAt, value[i]);
      }
    }

    /// <summary>
    /// Overwrites bytesToNOP bytes with 0x90 after saving the originals. A second call for the same
    /// address does nothing, so the saved bytes are never replaced with bytes that are already
    /// patched.
    /// </summary>
    public static void NOPBytes(long address, int bytesToNOP)
    {
      if (OriginalBytes.ContainsKey(address))
        return;

      OriginalBytes.Add(address, ReadArrayOfBytesFromMemory(address, bytesToNOP));
      var newBytes = new byte[bytesToNOP];
      for (var i = 0; i < bytesToNOP; i++)
        newBytes[i] = 0x90; // NOP

      WriteToMemory(address, newBytes);
    }

    public static void RestoreNOPBytes(long address)
    {
      if (!OriginalBytes.ContainsKey(address))
        return;

      // Writes back exactly the saved length, then drops the entry so the address can be patched
      // again.
      WriteToMemory(address, OriginalBytes[address]);
      OriginalBytes.Remove(address);
    }

    public static void RestoreNOPBytes()
    {
      // Restores every saved patch; the map is cleared only after the loop, because removing
      // entries while enumerating Keys would throw.
      foreach (var key in OriginalBytes.Keys)
      {
        WriteToMemory(key, OriginalBytes[key]);
      }

      OriginalBytes.Clear();
    }

    /// <summary>
    /// Scans linearly from start up to end minus the pattern length. A byte index listed in
    /// skipBytes matches any value; for the hitbox pattern that is indices 14 to 17. bytesToFind
    /// must not be empty, because its first byte is always read.
    /// </summary>
    public static long ScanForBytes(byte[] bytesToFind, int[] skipBytes, long start, long end)
    {
      // Modify the end to take into account the length of the byte array so we don't run off
      // top of our ROM.
      end -= bytesToFind.Length;

      for(var i = start; i <= end; i++)
      {
        // If our first byte matches, go ahead and pull a byte array to see if they match.
        // There can be values that will change on the fly. This is where the skipBytes array
        // comes into play.
        if (ReadByteFromMemory(i) == bytesToFind[0])
        {
          var testBytes = ReadArrayOfBytesFromMemory(i, bytesToFind.Length);
          var foundMismatch = false;
          for (var j = 0; j < testBytes.Length; j++)
          {
            if(!skipBytes.Contains(j) && (testBytes[j] != bytesToFind[j]))
            {
              foundMismatch = true;
              break;
            }
          }

          if (!foundMismatch)
          {
            Interface.WriteConsole("Scan complete, found Address: " + i.ToString("X"));
            return i;
          }
        }
      }

      Interface.WriteConsole("Scan complete, did not find complete sequence.");
      return 0;
    }
  }
}
