/*
 * Intercepts the game's speed function. On each call, subscribers to SpeedControlCalled can
 * inspect and replace the speed argument. The call is then forwarded to the function at the same
 * address with either the original or the replaced value. The forwarding delegate is created on
 * the first hooked call and reused after that.
 */
using ObriVia.Injected.SFV.Shared;
using System;
using System.Runtime.InteropServices;

namespace ObriVia.Injected.SFV.Hooks
{
    public class SpeedControlHandler : BaseHook<SpeedControlHandler>
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private delegate void DSpeedControl(long val1, int val2, int val3);

        /// <summary>
        /// Created lazily from SpeedControlAddress, the same address the hook is installed on.
        /// </summary>
        static DSpeedControl _speedControl;

        public delegate void SpeedControlCalledEventHandler(SpeedControlEventArgs e);
        public static event SpeedControlCalledEventHandler SpeedControlCalled;

        private static void SpeedControlHook(long address, int speedValue, int val3)
        {
            if (_speedControl == null)
            {
                Communication.WriteLine("Creating SpeedControl function.");
                _speedControl = Marshal.GetDelegateForFunctionPointer(
                    new IntPtr(BytesAndAddresses.SpeedControlAddress),
                    typeof(DSpeedControl)) as DSpeedControl;
            }

            if(SpeedControlCalled != null)
            {
                // All subscribers share one args object and run in turn, so a later subscriber
                // sees, and can overwrite, an earlier one's SpeedValue.
                SpeedControlEventArgs e = new SpeedControlEventArgs(address, speedValue, val3);
                SpeedControlCalled.Invoke(e);

                // If OverrideSpeed is not set, the original value is kept even when SpeedValue was
                // changed.
                if (e.OverrideSpeed)
                    speedValue = e.SpeedValue;
            }

            // The call is forwarded every time, with or without subscribers, so the game's own
            // function always runs.
            _speedControl?.Invoke(address, speedValue, val3); //Calls the original SpeedControl function
        }

        public SpeedControlHandler(object context)
            : base(context, BytesAndAddresses.SpeedControlAddress, new DSpeedControl(SpeedControlHook), "Speed Control")
        {
            
        }
    }

    /// <summary>
    /// Address and Val3 are read-only copies of the call's arguments; subscribers may set
    /// SpeedValue and OverrideSpeed.
    /// </summary>
    public class SpeedControlEventArgs : EventArgs
    {
        public bool OverrideSpeed { get; set; }
        public long Address { get; }
        public int SpeedValue { get; set; }
        public int Val3 { get; }

        public SpeedControlEventArgs(long address, int speedValue, int val3)
        {
            // Starts as false, so the speed passes through unchanged unless a subscriber sets it.
            OverrideSpeed = false;
            Address = address;
            SpeedValue = speedValue;
            Val3 = val3;
        }
    }
}
