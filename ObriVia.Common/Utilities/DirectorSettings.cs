/*
 * Holds one on/off flag; remoting callers get a proxy to this instance, not a copy.
 */
using System;

namespace ObriVia.Common.Utilities
{
    public class DirectorSettings : MarshalByRefObject
    {
        public DirectorSettings()
        {
            // Prints once per construction, so each new instance shows in the console.
            Console.WriteLine("Creating DirectorSettings.");
        }

        public bool Active { get; set; }
    }
}
