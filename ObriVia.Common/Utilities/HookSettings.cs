/*
 * Holds one on/off flag on a MarshalByRefObject, so remoting callers reach this single instance.
 */
using System;

namespace ObriVia.Common.Utilities
{
    public class HookSettings : MarshalByRefObject
    {
        public HookSettings()
        {
            Console.WriteLine("Creating HookSettings.");
        }

        public bool Active { get; set; }
    }
}
