using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using static ObriVia.Injected.Shared.Communication;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the hurtbox calculation.
    /// </summary>
    public static class Hurtboxes
    {
        /// <summary>
        /// Handler for the <see cref="CalculateHurtboxCalled"/> event.
        /// </summary>
        /// <param name="val1">Some address.</param>
        /// <param name="val2">Another address.</param>
        /// <param name="val3">A third address.</param>
        /// <param name="val4">A value we don't really know.</param>
        public delegate void CalculateHurtboxCalledEventHandler(Int64 val1, Int64 val2, Int64 val3, Int32 val4);

        /// <summary>
        /// Event for when the CalculateHurtbox function is called.
        /// </summary>
        public static event CalculateHurtboxCalledEventHandler CalculateHurtboxCalled;

        /// <summary>
        /// The CalculateHurtbox function hook.
        /// </summary>
        /// <param name="val1">The address of a list of hurtboxes.</param>
        /// <param name="val2">Another address.</param>
        /// <param name="val3">A third address.</param>
        /// <param name="val4">A fourth value.</param>
        public static void CalculateHurtboxHook(Int64 val1, Int64 val2, Int64 val3, Int32 val4)
        {
            if (Delegates.CalculateHurtbox == null)
            {
                Interface.WriteConsole("Creating CalculateHurtbox function.");
                Delegates.CalculateHurtbox =
                    Marshal.GetDelegateForFunctionPointer(
                        new IntPtr(BytesAndAddresses.CalculateHurtboxAddress), typeof(Delegates.DCalculateHurtbox)) as Delegates.DCalculateHurtbox;
            }
            Delegates.CalculateHurtbox(val1, val2, val3, val4);

            if (CalculateHurtboxCalled != null)
            {
                CalculateHurtboxCalled(val1, val2, val3, val4);
            }
        }

        /// <summary>
        /// Determines if this hook has any <see cref="CalculateHurtboxCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return CalculateHurtboxCalled != null;
        }
    }
}
