/*
 * Eases a float from a start value over a duration and blends two CameraInstruction values,
 * building the camera blend on the scalar Lerp for its angle and zoom fields. It also places a
 * point on a horizontal circle. Lerp goes from its start value to its end value over the
 * duration; the Ease methods return the start value plus the change scaled by elapsed time.
 */
using System;
using ObriVia.Common.Marshals;
using SlimDX;

public static class InterpolationHelper
{
    /// <summary>
    /// Simple lerp function
    /// </summary>
    /// <param name="time">the current time</param>
    /// <param name="a">what to go from</param>
    /// <param name="b">what to go to</param>
    /// <param name="duration">the duration</param>
    public static float Lerp(float time, float a, float b, float duration)
    {
        // Time 0 gives a and time equal to duration gives b: time 5, a 10, b 20 and duration 10
        // give 15. A zero duration gives an infinite or NaN float, not an exception.
        return ((b - a)*time)/duration + a;
    }

    /// <summary>
    /// Will ease in, as in start slowly.
    /// </summary>
    public static float EaseInQuad(float time, float start, float change, float duration)
    {
        time /= duration;
        // With t = time / duration, half the duration gives start + 0.25change, so change is slow
        // at first.
        return change*time*time + start;
    }

    /// <summary>
    /// Will ease out, as in end slowly.
    /// </summary>
    public static float EaseOutQuad(float time, float start, float change, float duration)
    {
        time /= duration;
        // This equals change * (2t - t²) + start, so half the duration already gives start +
        // 0.75change.
        return -change*time*(time - 2) + start;
    }

    /// <summary>
    /// Will ease in and out - slowing down cosely at the start and end.
    /// </summary>
    public static float EaseInOutQuad(float time, float start, float change, float duration)
    {
        // Time is counted in half-durations, so t below 1 means the first half. At time equal to
        // duration, t is 2, becomes 1 after the decrement, and the result is start + change.
        // Exactly halfway, t is 1, becomes 0, and the result is start + change/2.
        time /= duration/2;
        if (time < 1)
        {
            return change/2*time*time + start;
        }
        time--;
        return -change/2*(time*(time - 2) - 1) + start;
    }

    /// <summary>
    /// Target and Position treat time as a 0 to 1 fraction in Vector3.Lerp, while Pitch, Yaw, Roll
    /// and Zoom go through the scalar Lerp with duration. Null fields count as zero, but an angle
    /// that both leave null stays null, so the camera keeps its own. The result's duration is
    /// a.Duration scaled by time and truncated, so 1000 at 0.25 gives 250.
    /// </summary>
    public static CameraInstruction Lerp(CameraInstruction a, CameraInstruction b, float time, float duration)
    {
        return new CameraInstruction(
            Vector3.Lerp(a.Target ?? new Vector3(), b.Target ?? new Vector3(), time),
            Vector3.Lerp(a.Position ?? new Vector3(), b.Position ?? new Vector3(), time),
            a.Pitch == null && b.Pitch == null ? null : Lerp(time, a.Pitch ?? 0, b.Pitch ?? 0, duration),
            a.Yaw == null && b.Yaw == null ? null : Lerp(time, a.Yaw ?? 0, b.Yaw ?? 0, duration),
            a.Roll == null && b.Roll == null ? null : Lerp(time, a.Roll ?? 0, b.Roll ?? 0, duration),
            Lerp(time, a.Zoom ?? 0, b.Zoom ?? 0, duration),
            (long)(a.Duration * time)
            );
    }

    /// <summary>
    /// The angle is in radians and the circle lies in the X-Z plane with Y unchanged. Angle 0 gives
    /// origin + (radius, 0, 0), and π/2 gives origin + (0, 0, radius).
    /// </summary>
    public static Vector3 ParametricCirclePoint(float radius, Vector3 origin, float angle)
    {
        return new Vector3( origin.X + (float)(radius * Math.Cos(angle)),
                            origin.Y,
                            (float)(origin.Z + (radius * Math.Sin(angle)))
        );
    }
}
