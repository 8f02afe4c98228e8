/*
 * Holds one on/off switch, reached by reference from another application domain.
 */
using System;

namespace ObriVia.Common.Marshals
{
    public class OnScreenDisplaySettings : MarshalByRefObject
    {
        public bool Active { get; set; }
    }
}
