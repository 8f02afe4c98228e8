/*
 * Stores a speed multiplier whose setter also sets Active, so Active stays true exactly while the
 * speed is not one.
 */
using System;

namespace ObriVia.Common.Utilities
{
    public class SpeedControlSettings : MarshalByRefObject
    {
        private decimal _speed;

        public SpeedControlSettings()
        {
            Console.WriteLine("Creating SpeedControlSettings.");
            // Goes through the setter, so Active also starts false.
            Speed = Decimal.One;
        }

        public bool Active { get; set; }

        public decimal Speed
        {
            get { return _speed; }
            set
            {
                // Decimal equality ignores scale, so 1m and 1.00m both clear Active, while 0.5m
                // sets it.
                if (value == Decimal.One)
                {
                    Active = false;
                }
                else
                {
                    Active = true;
                }

                _speed = value;
            }
        }
    }
}
