/*
 * Hooks the game's speed routine, which takes a structure address, a speed value and a third
 * value. Listeners see the arguments before the routine runs and may replace the speed value. The
 * routine is then called with the result, so an override takes effect on the same call.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using static ObriVia.Injected.Shared.Communication;
using ObriVia.Injected.Utilities;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the speed control function, which seems to update animations.
    /// </summary>
    public static class SpeedControl
    {
        /// <summary>
        /// Handler for the <see cref="SpeedControlCalled"/> event.
        /// </summary>
        /// <param name="e">The speed control event arguments.</param>
        public delegate void SpeedControlCalledEventHandler(SpeedControlEventArgs e);

        /// <summary>
        /// Event for when the SpeedControl function is called.
        /// </summary>
        public static event SpeedControlCalledEventHandler SpeedControlCalled;

        /// <summary>
        /// The Speed Control function hook.
        /// </summary>
        /// <param name="address">The player's structure address</param>
        /// <param name="speedValue">The speed value already processed</param>
        /// <param name="val3">Who knows?</param>
        public static void SpeedControlHook(Int64 address, Int32 speedValue, Int32 val3)
        {
            // The delegate is created and logged once, then reused through Delegates.
            if (Delegates.SpeedControl == null)
            {
                Interface.WriteConsole("Creating SpeedControl function.");
                Delegates.SpeedControl =
                    Marshal.GetDelegateForFunctionPointer(
                        new IntPtr(BytesAndAddresses.SpeedControlAddress), typeof(Delegates.DSpeedControl)) as Delegates.DSpeedControl;
            }
            // Unlike the other hooks, listeners run before the routine, because the value they may
            // set is one of its arguments.
            if (SpeedControlCalled != null)
            {
                SpeedControlEventArgs args = new SpeedControlEventArgs(address, speedValue, val3);
                SpeedControlCalled(args);
                if (args.OverrideSpeed)
                {
                    // Example: a handler setting SpeedValue to 0 with OverrideSpeed true makes the
                    // routine receive 0; changing SpeedValue without the flag has no effect.
                    speedValue = args.SpeedValue;
                }
            }

            // Address and val3 are always forwarded exactly as received.
            Delegates.SpeedControl(address, speedValue, val3);
        }

        /// <summary>
        /// Determines if this hook has any <see cref="SpeedControlCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return SpeedControlCalled != null;
        }
    }
}
