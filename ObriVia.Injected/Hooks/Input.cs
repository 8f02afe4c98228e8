/*
 * Hooks the game's input routine. After the routine runs, the two players' 32-bit input words at
 * fixed offsets in the input structure are read as InputEnum flag sets and passed to InputCalled
 * listeners in an InputEventArgs. A listener that sets OverrideInput has both values written back
 * into the structure, and the hook then returns a different value than the routine did.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using static ObriVia.Injected.Shared.Communication;
using ObriVia.Injected.Utilities;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the input engine.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// An enum to hold buttons
        /// </summary>
        [Flags]
        public enum InputEnum
        {
            /// <summary>
            /// No input
            /// </summary>
            Nothing = 0x0,
            /// <summary>
            /// Up button
            /// </summary>
            Up = 0x1,
            /// <summary>
            /// Down button
            /// </summary>
            Down = 0x2,
            /// <summary>
            /// Left button
            /// </summary>
            Left = 0x4,
            /// <summary>
            /// Right button
            /// </summary>
            Right = 0x8,
            /// <summary>
            /// X button
            /// </summary>
            X = 0x10,
            /// <summary>
            /// Y button
            /// </summary>
            Y = 0x20,
            /// <summary>
            /// A button
            /// </summary>
            A = 0x40,
            /// <summary>
            /// B button
            /// </summary>
            B = 0x80,
            /// <summary>
            /// Left Bumber (LB)
            /// </summary>
            LeftBumper = 0x100,
            /// <summary>
            /// Right Bumper (RB)
            /// </summary>
            RightBumper = 0x200,
            /// <summary>
            /// Left Trigger (LT)
            /// </summary>
            LeftTrigger = 0x400,
            /// <summary>
            /// Right Trigger (RT)
            /// </summary>
            RightTrigger = 0x800,
            /// <summary>
            /// Start button
            /// </summary>
            Start = 0x4000,
            /// <summary>
            /// Back button
            /// </summary>
            Back = 0x8000
        };

        /// <summary>
        /// A method to handle calls to the InputCalled event handler.
        /// </summary>
        /// <param name="e">The InputEventArgs event of the input function.</param>
        public delegate void InputCalledEventHandler(InputEventArgs e);

        /// <summary>
        /// Event for when the input function is called.
        /// </summary>
        public static event InputCalledEventHandler InputCalled;

        /// <summary>
        /// The input function hook.
        /// </summary>
        /// <param name="address">The address of the structure to manage input</param>
        /// <returns>The value to return to the caller</returns>
        public static Int32 InputHook(Int64 address)
        {
            // Created on the first call and reused afterwards through the shared Delegates holder.
            if (Delegates.Input == null)
            {
                Delegates.Input = Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.InputFunctionAddress), typeof(Delegates.DInput)) as Delegates.DInput;
            }
            // The routine runs before anything is read, so the words below are what it has just
            // stored.
            Int32 retVal = Delegates.Input(address);

            // Player two's word sits directly after player one's, 4 bytes later.
            Int64 p1Address = (address + 0x11C);
            Int64 p2Address = (address + 0x120);

            // With no listeners nothing is read or written, and the routine's own result is
            // returned.
            if (InputCalled != null)
            {
                // Raw words are cast straight to the flags enum, so bits with no named member are
                // kept; for example, 0x42 reads as Down | A.
                InputEventArgs args = new InputEventArgs(address, (InputEnum)Memory.ReadIntFromMemory(p1Address), (InputEnum)Memory.ReadIntFromMemory(p2Address));
                InputCalled(args);
                // Both words are written whenever the flag is set. Because the args start from the
                // values just read, a player whose input a handler left alone is written back with
                // the same bits.
                if (args.OverrideInput)
                {
                    Memory.WriteToMemory(p1Address, (UInt32)args.P1Input);
                    Memory.WriteToMemory(p2Address, (UInt32)args.P2Input);
                    // On override, the P2Input value cast to Int32 replaces the routine's return
                    // value.
                    return (Int32)args.P2Input;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Determines if this hook has any <see cref="InputCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return InputCalled != null;
        }
    }
}
