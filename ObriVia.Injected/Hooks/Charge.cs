/*
 * Reads charge values after the game's charge routine runs for one player. The hook calls the
 * routine, then uses a field in the player structure to decide which player the call was for. It
 * rebuilds that player's list of five values from fixed offsets, scaling each down and storing
 * non-positive ones as zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using static ObriVia.Injected.Shared.Communication;
using ObriVia.Injected.Utilities;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the player charge values.
    /// </summary>
    public static class Charge
    {
        /// <summary>
        /// Handler for the <see cref="ChargeCalled"/> event.
        /// </summary>
        /// <param name="e">The charge event arguments.</param>
        public delegate void ChargeCalledEventHandler(ChargeEventArgs e);

        /// <summary>
        /// Event for when the Charge function is called.
        /// </summary>
        public static event ChargeCalledEventHandler ChargeCalled;

        #region Private Fields

        /// <summary>
        /// Per-player results, null until the hook has run for that player; each call assigns a
        /// fresh list instead of clearing the old one, so a previously handed-out list is not
        /// modified.
        /// </summary>
        private static List<int> _p1Charges;
        private static List<int> _p2Charges;

        #endregion
        /// <summary>
        /// The Charge function hook.
        /// </summary>
        /// <param name="address">The player data structure address.</param>
        public static void ChargeHook(Int64 address)
        {
            // The delegate is created and logged only on the first call.
            if (Delegates.Charge == null)
            {
                Interface.WriteConsole("Creating Charge function.");
                Delegates.Charge =
                    Marshal.GetDelegateForFunctionPointer(
                        new IntPtr(BytesAndAddresses.ChargeAddress), typeof(Delegates.DCharge)) as Delegates.DCharge;
            }
            // The routine runs before the reads, so the values are the ones it has just updated.
            Delegates.Charge(address);

            // Only a zero at +0x28C means player one; any other value counts as player two, and
            // only that player's list changes on this call.
            var playerId = (Memory.ReadIntFromMemory(address + 0x28C) == 0) ? PlayerEnum.Player1 : PlayerEnum.Player2;

            if (playerId == PlayerEnum.Player1)
            {
                _p1Charges = new List<int>();
                // Reads offsets 0x3A8, 0x3B8, 0x3C8, 0x3D8 and 0x3E8: five slots 16 bytes apart,
                // stopping before 0x3F8.
                for (int i = 0x3A8; i < 0x3F8; i += 16)
                {
                    int value = Memory.ReadIntFromMemory(address + i);
                    // Integer division by 0xFFFF (65535) truncates: a raw 196605 becomes 3, and
                    // anything from 1 to 65534 becomes 0.
                    if(value > 0)
                        _p1Charges.Add(value/0xffff);
                    else
                        _p1Charges.Add(0);
                }
            }
            else
            {
                // Same read as for player one, so both lists hold five entries in the same slot
                // order.
                _p2Charges = new List<int>();
                for (int i = 0x3A8; i < 0x3F8; i += 16)
                {
                    int value = Memory.ReadIntFromMemory(address + i);
                    if (value > 0)
                        _p2Charges.Add(value / 0xffff);
                    else
                        _p2Charges.Add(0);
                }
            }
            
            
            
            
        }

        /// <summary>
        /// Determines if this hook has any <see cref="ChargeCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return ChargeCalled != null;
        }
    }
}
