/*
 * Keeps a speed value that also drives the on/off flag.
 */
using System;

namespace ObriVia.Common.Marshals
{
    public class SpeedControlSettings : MarshalByRefObject
    {
        private decimal _speed;

        public bool Active { get; set; }

        public decimal Speed
        {
            get { return _speed; }
            set
            {
                // Speed 1 clears Active and any other value sets it, e.g. 0.5 sets it true.
                Active = value != 1;
                _speed = value;
            }
        }

        public SpeedControlSettings()
        {
            Speed = 1;
        }
    }
}
