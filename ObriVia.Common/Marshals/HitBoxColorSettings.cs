/*
 * Holds one colour per hit box kind, shared by reference across application domains; each stays an
 * empty Color until set.
 */
using System;
using System.Drawing;

namespace ObriVia.Common.Marshals
{
    public class HitBoxColorSettings : MarshalByRefObject
    {
        public Color Strike { get; set; }
        public Color Projectile { get; set; }
        public Color Grab { get; set; }
        public Color Unk1 { get; set; }
        public Color Proximity { get; set; }
        public Color Hazard { get; set; }
    }
}
