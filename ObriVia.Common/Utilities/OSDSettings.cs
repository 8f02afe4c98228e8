/*
 * Holds one on/off flag on an object shared by reference with remoting callers.
 */
using System;

namespace ObriVia.Common.Utilities
{
    public class OSDSettings : MarshalByRefObject
    {
        public OSDSettings()
        {
            Console.WriteLine("Creating OSDSettings.");
        }

        public bool Active { get; set; }
    }
}
