/*
 * Stands in for the game's hitbox routine. Each call binds a delegate to the routine's address if
 * none exists yet, then runs the routine with the same four arguments. Those arguments are then
 * forwarded unchanged to CalculateHitboxCalled listeners, so anything they read through the
 * addresses reflects the routine's finished work.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using static ObriVia.Injected.Shared.Communication;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the hitbox calculation.
    /// </summary>
    public static class Hitboxes
    {
        /// <summary>
        /// Handler for the <see cref="CalculateHitboxCalled"/> event.
        /// </summary>
        /// <param name="val1">Some address.</param>
        /// <param name="val2">Another address.</param>
        /// <param name="val3">A third address.</param>
        /// <param name="val4">A value we don't really know.</param>
        public delegate void CalculateHitboxCalledEventHandler(Int64 val1, Int64 val2, Int64 val3, Int32 val4);

        /// <summary>
        /// Event for when the CalculateHitbox function is called.
        /// </summary>
        public static event CalculateHitboxCalledEventHandler CalculateHitboxCalled;

        /// <summary>
        /// The CalculateHitbox function hook.
        /// </summary>
        /// <param name="val1">The address of a list of hitboxes.</param>
        /// <param name="val2">Another address.</param>
        /// <param name="val3">A third address.</param>
        /// <param name="val4">A fourth value.</param>
        public static void CalculateHitboxHook(Int64 val1, Int64 val2, Int64 val3, Int32 val4)
        {
            // Only the first call logs a console line and creates the delegate; it is stored in
            // the shared Delegates holder for all later calls.
            if (Delegates.CalculateHitbox == null)
            {
                Interface.WriteConsole("Creating CalculateHitbox function.");
                Delegates.CalculateHitbox =
                    Marshal.GetDelegateForFunctionPointer(
                        new IntPtr(BytesAndAddresses.CalculateHitboxAddress), typeof(Delegates.DCalculateHitbox)) as Delegates.DCalculateHitbox;
            }
            // The hook never alters the arguments; the routine gets exactly what the caller
            // passed.
            Delegates.CalculateHitbox(val1, val2, val3, val4);

            // Listeners run after the routine, not before, so the data behind val1 is already
            // recalculated when they look at it.
            if (CalculateHitboxCalled != null)
            {
                CalculateHitboxCalled(val1, val2, val3, val4);
            }
        }

        /// <summary>
        /// Determines if this hook has any <see cref="CalculateHitboxCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            // True once any handler is attached, and false again after every handler has been
            // removed.
            return CalculateHitboxCalled != null;
        }
    }
}
