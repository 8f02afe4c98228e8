/*
 * Carries one speed call between SpeedControl.SpeedControlHook and its handlers. Only SpeedValue
 * and OverrideSpeed are settable, and the hook reads SpeedValue back only when OverrideSpeed is
 * true.
 */
using System;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// Event arguments for SpeedControl
    /// </summary>
    public class SpeedControlEventArgs : EventArgs
    {
        /// <summary>
        /// Whether or not to override the speed.
        /// </summary>
        public Boolean OverrideSpeed { get; set; }

        /// <summary>
        /// The address of the animation structure
        /// </summary>
        public Int64 Address { get; private set; }
        /// <summary>
        /// The player one Animation speed value (before hooking continues)
        /// </summary>
        public Int32 SpeedValue { get; set; }
        /// <summary>
        /// A value I don't know
        /// </summary>
        public Int32 Val3 { get; private set; }

        /// <summary>
        /// Creates a new SpeedControlEventArgs
        /// </summary>
        /// <param name="address">The address of the speed control address</param>
        /// <param name="speedValue">The Speed Control value from the game</param>
        /// <param name="val3">A value I don't know</param>
        public SpeedControlEventArgs(Int64 address, Int32 speedValue, Int32 val3)
        {
            // Starts false so handlers that only observe leave the game's speed value unchanged.
            OverrideSpeed = false;
            Address = address;
            SpeedValue = speedValue;
            Val3 = val3;
        }

    }
}
