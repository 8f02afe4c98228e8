/*
 * Holds one Active flag, shared across application domains by reference, and traces each
 * construction.
 */
using System;

namespace ObriVia.Common.Marshals
{
    public class OSDSettings : MarshalByRefObject
    {
        public bool Active { get; set; }

        public OSDSettings()
        {
            System.Diagnostics.Trace.TraceInformation("Creating OSDSettings.");
        }
    }
}
