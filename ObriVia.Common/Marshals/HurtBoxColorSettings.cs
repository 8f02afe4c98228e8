/*
 * Holds one colour per hurt box kind, shared by reference across application domains; every colour
 * stays an empty Color until something sets it.
 */
using System;
using System.Drawing;

namespace ObriVia.Common.Marshals
{
    public class HurtBoxColorSettings : MarshalByRefObject
    {
        public Color ProjInvulnerable { get; set; }
        public Color HitInvulnerable { get; set; }
        public Color Hurt { get; set; }
        public Color Grab { get; set; }
        public Color Unk3 { get; set; }
        public Color Unk4 { get; set; }
        public Color Unk5 { get; set; }
    }
}
