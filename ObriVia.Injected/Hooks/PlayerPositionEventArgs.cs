/*
 * Read-only snapshot of both players' positions and facing values, created by PlayerPosition on
 * each hooked call. Address is the structure that call was for. The P1 and P2 values may date from
 * different calls, since the hook refreshes only one player at a time.
 */
using System;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// Event arguments for player position calls
    /// </summary>
    public class PlayerPositionEventArgs : EventArgs
    {
        /// <summary>
        /// The player's structure address
        /// </summary>
        public Int64 Address { get; private set; }
        /// <summary>
        /// The player one X position
        /// </summary>
        public float P1PosX { get; private set; }
        /// <summary>
        /// The player two X position
        /// </summary>
        public float P2PosX { get; private set; }
        /// <summary>
        /// The player one Y position
        /// </summary>
        public float P1PosY { get; private set; }
        /// <summary>
        /// The player two Y position
        /// </summary>
        public float P2PosY { get; private set; }

        /// <summary>
        /// The Player 1 facing direction
        /// </summary>
        public Int32 P1Side { get; private set; }

        /// <summary>
        /// The Player 2 facing direction
        /// </summary>
        public Int32 P2Side { get; private set; }

        /// <summary>
        /// Creates a new PlayerPositionEventArgs
        /// </summary>
        /// <param name="address">The player's structure address</param>
        /// <param name="p1PosX">The Player 1 Xpositon</param>
        /// <param name="p2PosX">The Player 2 Xpositon</param>
        /// <param name="p1PosY">The Player 1 Yposition</param>
        /// <param name="p2PosY">The Player 2 Yposition</param>
        /// <param name="p1Side">The Player 1 facing direction</param>
        /// <param name="p2Side">The Player 2 facing direction</param>
        public PlayerPositionEventArgs(Int64 address, float p1PosX, float p2PosX, float p1PosY, float p2PosY, Int32 p1Side, Int32 p2Side)
        {
            // Every property has a private setter, so handlers receive these values as fixed and
            // cannot change what other handlers see.
            Address = address;
            P1PosX = p1PosX;
            P2PosX = p2PosX;
            P1PosY = p1PosY;
            P2PosY = p2PosY;
            P1Side = p1Side;
            P2Side = p2Side;
        }
    }
}
