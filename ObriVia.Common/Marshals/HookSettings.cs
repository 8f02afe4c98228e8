/*
 * Holds one on/off switch, shared by reference across application domains.
 */
using System;

namespace ObriVia.Common.Marshals
{
    public class HookSettings : MarshalByRefObject
    {
        public bool Active { get; set; }
    }
}
