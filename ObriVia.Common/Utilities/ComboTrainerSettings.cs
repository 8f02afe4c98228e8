/*
 * Holds one on/off flag that remoting callers share by reference rather than copy.
 */
using System;

namespace ObriVia.Common.Utilities
{
    public class ComboTrainerSettings : MarshalByRefObject
    {
        public ComboTrainerSettings()
        {
            // Prints once for every instance created.
            Console.WriteLine("Creating ComboTrainerSettings.");
        }

        public bool Active { get; set; }
    }
}
