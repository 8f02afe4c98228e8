/*
 * Describes a camera move in which each nullable component is optional, plus a duration that
 * defaults to 60. The class is marked serializable and derives from MarshalByRefObject.
 */
using SlimDX;
using System;

namespace ObriVia.Common.Marshals
{
    [Serializable]
    public class CameraInstruction : MarshalByRefObject
    {
        /// <summary>
        /// Set only by the constructor; the multiply operator leaves it unchanged.
        /// </summary>
        public readonly long Duration;

        public Vector3? Target;
        public Vector3? Position;

        public float? Pitch;
        public float? Yaw;
        public float? Roll;
        public float? Zoom;

        public override string ToString()
        {
            // Lists only non-null components, one per line, and always ends with Duration, with no
            // trailing newline.
            string returnString = string.Empty;
            returnString +=         Target == null          ? string.Empty : $"Target: ({Target?.X},{Target?.Y},{Target?.Z})\n";
            returnString +=         Position == null        ? string.Empty : $"Position: ({Position?.X},{Position?.Y},{Position?.Z})\n";
            returnString +=         Pitch == null           ? string.Empty : $"Pitch: ({Pitch})\n";
            returnString +=         Yaw == null             ? string.Empty : $"Yaw: ({Yaw})\n";
            returnString +=         Roll == null            ? string.Empty : $"Roll: ({Roll})\n";
            returnString +=         Zoom == null            ? string.Empty : $"Zoom: ({Zoom})\n";
            returnString +=                                                  $"Duration: {Duration}";
            return returnString;
        }

        /// <summary>
        /// Changes and returns the same instance rather than a copy, so cam * 2 also alters cam.
        /// Null components stay null; for example, Zoom 1.5 times 2 becomes 3.
        /// </summary>
        public static CameraInstruction operator *(CameraInstruction cam, float number)
        {
            cam.Target      = cam.Target == null    ? null : Vector3.Multiply(cam.Target.Value, number);
            cam.Position    = cam.Position == null  ? null : Vector3.Multiply(cam.Position.Value, number);

            cam.Pitch       = cam.Pitch == null     ? null : cam.Pitch * number;
            cam.Yaw         = cam.Yaw == null       ? null : cam.Yaw * number;

            cam.Roll        = cam.Roll == null      ? null : cam.Roll * number;
            cam.Zoom        = cam.Zoom == null      ? null : cam.Zoom * number;
            return cam;
        }

        /// <summary>
        /// Target and Position are non-nullable parameters, so every new instance starts with both
        /// set.
        /// </summary>
        public CameraInstruction(Vector3 target, Vector3 position, float? pitch, float? yaw, float? roll, float? zoom, long duration = 60)
        {
            Target      = target;
            Position    = position;

            Pitch       = pitch;
            Yaw         = yaw;
            Roll        = roll;
            Zoom        = zoom;

            Duration    = duration;
        }
    }
}
