/*
 * Tracks both players' positions and facing through the game's position routine, which is called
 * for one player structure at a time. After running it, the hook uses an id in the structure to
 * pick which player's X, Y and side fields to refresh. It then raises PlayerPositionCalled with
 * both players' latest values. The player not refreshed on a call is reported with values from its
 * own last call.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using static ObriVia.Injected.Shared.Communication;
using ObriVia.Injected.Utilities;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the player positon.
    /// </summary>
    public static class PlayerPosition
    {
        /// <summary>
        /// Handler for the <see cref="PlayerPositionCalled"/> event.
        /// </summary>
        /// <param name="e">The player position event arguments.</param>
        public delegate void PlayerPositionCalledEventHandler(PlayerPositionEventArgs e);

        /// <summary>
        /// Event for when the PlayerPosition function is called.
        /// </summary>
        public static event PlayerPositionCalledEventHandler PlayerPositionCalled;

        #region Private Fields

        /// <summary>
        /// Last-known values per player; all zero until the hook has seen that player.
        /// </summary>
        private static float _p1PosX = 0.0f;
        private static float _p2PosX = 0.0f;
        private static float _p1PosY = 0.0f;
        private static float _p2PosY = 0.0f;
        private static Int32 _p1Side = 0;
        private static Int32 _p2Side = 0;

        #endregion
        /// <summary>
        /// The PlayerPosition function hook.
        /// </summary>
        /// <param name="address">The player data structure address.</param>
        public static void PlayerPositionHook(Int64 address)
        {
            // Delegate creation happens on the first call only, and the console message is written
            // once.
            if (Delegates.PlayerPosition == null)
            {
                Interface.WriteConsole("Creating PlayerPosition function.");
                Delegates.PlayerPosition =
                    Marshal.GetDelegateForFunctionPointer(
                        new IntPtr(BytesAndAddresses.PlayerPositionAddress), typeof(Delegates.DPlayerPosition)) as Delegates.DPlayerPosition;
            }
            // The routine runs first, so the values read below reflect its update.
            Delegates.PlayerPosition(address);

            
            // Id 0 refreshes player one and 1 refreshes player two. Any other id refreshes
            // nothing, but listeners are still called with the cached values.
            Int32 id = Memory.ReadIntFromMemory(address + 0x250);
            if (id == 0)
            {
                
                // Both players use the same offsets: X float at 0x6E0, Y float at 0x6E4, side int
                // at 0x7E4.
                _p1PosX = Memory.ReadFloatFromMemory(address + 0x6E0);
                _p1PosY = Memory.ReadFloatFromMemory(address + 0x6E4);
                _p1Side = Memory.ReadIntFromMemory(address + 0x7E4);
            }
            else if(id == 1)
            {
                _p2PosX = Memory.ReadFloatFromMemory(address + 0x6E0);
                _p2PosY = Memory.ReadFloatFromMemory(address + 0x6E4);
                _p2Side = Memory.ReadIntFromMemory(address + 0x7E4);
            }

            if (PlayerPositionCalled != null)
            {
                // A new args object per call means a handler keeping one is unaffected by later
                // updates.
                var evtArgs = new PlayerPositionEventArgs(address, _p1PosX, _p2PosX, _p1PosY, _p2PosY, _p1Side, _p2Side);
                PlayerPositionCalled(evtArgs);
            }
        }

        /// <summary>
        /// Determines if this hook has any <see cref="PlayerPositionCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return PlayerPositionCalled != null;
        }
    }
}
