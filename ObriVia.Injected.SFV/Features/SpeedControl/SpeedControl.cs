/*
 * While Active is true, scales the game's speed value by the user-set factor each time the speed
 * hook fires.
 */
using ObriVia.Injected.SFV.Hooks;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Features.SpeedControl
{
    public class SpeedControl
    {
        bool _active;
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                if (!_active && value)
                {
                    Communication.WriteLine("Activating SpeedControl");
                    SpeedControlHandler.SpeedControlCalled += SpeedControl_SpeedControlCalled;
                }

                if (_active && !value)
                {
                    Communication.WriteLine("Deactivating SpeedControl");
                    SpeedControlHandler.SpeedControlCalled -= SpeedControl_SpeedControlCalled;
                }

                _active = value;
            }
        }

        /// <summary>
        /// Marks the value as overridden so the hook forwards it. The value is scaled in decimal
        /// and then truncated toward zero: 60 at factor 0.5 gives 30, and 7 at 0.5 gives 3.
        /// </summary>
        private void SpeedControl_SpeedControlCalled(SpeedControlEventArgs e)
        {
            e.OverrideSpeed = true;
            e.SpeedValue = (int)(e.SpeedValue * Communication.Interface.SpeedControlSettings.Speed);
        }
    }
}
