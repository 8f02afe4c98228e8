/*
 * Carries one input call between Input.InputHook and its listeners. The structure address is
 * fixed, while both players' inputs and the override flag are settable. Input writes them back
 * only when OverrideInput ends up true.
 */
using System;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// Event arguments for input calls
    /// </summary>
    public class InputEventArgs : EventArgs
    {
        /// <summary>
        /// Whether or not to override the input.
        /// </summary>
        public Boolean OverrideInput { get; set; }

        /// <summary>
        /// The address of the input structure
        /// </summary>
        public Int64 Address { get; private set; }
        /// <summary>
        /// The player one input value (before hooking continues)
        /// </summary>
        public Input.InputEnum P1Input { get; set; }
        /// <summary>
        /// The player two input value (before hooking continues)
        /// </summary>
        public Input.InputEnum P2Input { get; set; }

        /// <summary>
        /// Creates a new InputEventArgs
        /// </summary>
        /// <param name="address">The address of the input table</param>
        /// <param name="p1Input">The Player 1 input value</param>
        /// <param name="p2Input">The Player 2 input value</param>
        public InputEventArgs(Int64 address, Input.InputEnum p1Input, Input.InputEnum p2Input)
        {
            // Overriding is opt-in, so a handler that only reads leaves the game's input memory
            // untouched.
            OverrideInput = false;
            Address = address;
            P1Input = p1Input;
            P2Input = p2Input;
        }

    }
}
