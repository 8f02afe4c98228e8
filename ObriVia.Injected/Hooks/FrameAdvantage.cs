/*
 * Wraps the game's frame advantage routine. The hook binds a delegate to the routine's address,
 * calls it, then reads two frame counters from the structure passed in. It derives each side's
 * advantage from their difference, hands all of it to FrameAdvantageCalled listeners, and returns
 * the routine's own result unchanged.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using ObriVia.Injected.Utilities;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the FrameAdvantage calculation.
    /// </summary>
    public static class FrameAdvantage
    {
        /// <summary>
        /// Handler for the <see cref="FrameAdvantageCalled"/> event.
        /// </summary>
        /// <param name="val1">Attacker's entity address.</param>
        /// <param name="p1Val">P1 value.</param>
        /// <param name="p2Val">P2 value.</param>
        /// <param name="p1Advantage">P1 advantage value.</param>
        /// <param name="p2Advantage">P2 advantage value.</param>
        public delegate void FrameAdvantageCalledEventHandler(Int64 val1, Int32 p1Val, Int32 p2Val, Int32 p1Advantage, Int32 p2Advantage);

        /// <summary>
        /// Event for when the FrameAdvantage function is called.
        /// </summary>
        public static event FrameAdvantageCalledEventHandler FrameAdvantageCalled;

        /// <summary>
        /// The FrameAdvantage function hook.
        /// </summary>
        /// <param name="val1">Attacker entity address.</param>
        /// <returns>The value returned by the original function.</returns>
        public static Int32 FrameAdvantageHook(Int64 val1)
        {
            // The delegate is created only on the first call and kept in the shared Delegates
            // holder, so later calls reuse it.
            if (Delegates.FrameAdvantage == null)
            {
                Delegates.FrameAdvantage =
                    Marshal.GetDelegateForFunctionPointer(
                        new IntPtr(BytesAndAddresses.FrameAdvantageAddress), typeof (Delegates.DFrameAdvantage)) as
                    Delegates.DFrameAdvantage;
            }

            // The routine runs first, so the counters read below are the values it has just left
            // in memory.
            Int32 retVal = Delegates.FrameAdvantage(val1);

            // 0xC0 + 0x34 places the first counter at val1 + 0xF4; the second is 0x38 further on,
            // at val1 + 0x12C.
            Int64 frameValueAddress = val1 + 0xC0 + 0x34;
            Int64 opponentFrameValueAddress = frameValueAddress + 0x38;


            Int32 p1Val = Memory.ReadIntFromMemory(frameValueAddress);
            Int32 p2Val = Memory.ReadIntFromMemory(opponentFrameValueAddress);

            Int32 p1Advantage;

            // A stored -1 yields -1000 instead of a difference, which keeps it apart from any
            // ordinary advantage value.
            if (p1Val == -1)
            {
                p1Advantage = -1000;
            }
            else
            {
                // Example: p1Val 3 and p2Val 5 give P1 an advantage of 2, and the branch below
                // gives P2 -2; when neither counter is -1 the two results are negatives of each
                // other.
                p1Advantage = -p1Val + p2Val;
            }

            Int32 p2Advantage;

            if (p2Val == -1 )
            {
                p2Advantage = -1000;
            }
            else
            {
                p2Advantage = -p2Val + p1Val;
            }

            if (FrameAdvantageCalled != null)
            {
                FrameAdvantageCalled(val1, p1Val, p2Val, p1Advantage, p2Advantage);
            }

            
            
            // Listeners only observe, and the routine's result is passed through untouched.
            return retVal;
        }

        /// <summary>
        /// Determines if this hook has any <see cref="FrameAdvantageCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return FrameAdvantageCalled != null;
        }
    }
}
