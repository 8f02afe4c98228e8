/*
 * Holds the box viewer's on/off switches and its hit and hurt box colour groups, shared by
 * reference across application domains rather than copied.
 */
using System;

namespace ObriVia.Common.Marshals
{
    public class BoxViewerSettings : MarshalByRefObject
    {
        public bool Active { get; set; }
        public bool TextEnabled { get; set; }
        public HitBoxColorSettings HitBoxColorSettings { get; }
        public HurtBoxColorSettings HurtBoxColorSettings { get; }

        public BoxViewerSettings()
        {
            HitBoxColorSettings = new HitBoxColorSettings();
            HurtBoxColorSettings = new HurtBoxColorSettings();
        }
    }
}
