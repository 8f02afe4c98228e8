/*
 * Event arguments for charge calls, holding a player structure address and the two players' X
 * positions as values fixed at construction.
 */
using System;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// Event arguments for charge calls
    /// </summary>
    public class ChargeEventArgs : EventArgs
    {
        /// <summary>
        /// The player structure address the charge call was made for, set once in the constructor.
        /// </summary>
        public long Address { get; private set; }
        /// <summary>
        /// The player one X position
        /// </summary>
        public float P1PosX { get; private set; }
        /// <summary>
        /// The player two X position
        /// </summary>
        public float P2PosX { get; private set; }

        /// <summary>
        /// Creates a new ChargeEventArgs
        /// </summary>
        /// <param name="address">The player's structure address</param>
        /// <param name="p1PosX">The Player 1 Xpositon</param>
        /// <param name="p2PosX">The Player 2 Xpositon</param>
        /// <param name="p1PosY">The Player 1 Yposition</param>
        /// <param name="p2PosY">The Player 2 Yposition</param>
        /// <param name="p1Side">The Player 1 side value</param>
        /// <param name="p2Side">The Player 2 side value</param>
        public ChargeEventArgs(Int64 address, float p1PosX, float p2PosX, float p1PosY, float p2PosY, Int32 p1Side, Int32 p2Side)
        {
            // Setters are private, so these assignments are the only place the values are ever
            // set.
            Address = address;
            P1PosX = p1PosX;
            P2PosX = p2PosX;
        }
    }
}
