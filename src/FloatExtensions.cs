using System;
using UnityEngine;

/// <summary>Extensions for <see cref="Single"/> values: clamping, interpolation and easing. Suitable for the Unity framework.</summary>
public static class FloatExtensions
{
    /// <summary>Limits a value to the range [min, max]. Based on <see cref="Mathf.Clamp(Single,Single,Single)"/>.</summary>
    public static float Clamp(this float value, float min, float max)
    {
        return Mathf.Clamp(value, min, max);
    }

    /// <summary>Interpolates from <paramref name="a"/> to <paramref name="b"/> by this fraction, clamped to 0..1. Example: 0.25 from 0 to 8 gives 2.</summary>
    public static float Lerp(this float t, float a, float b)
    {
        return Mathf.Lerp(a, b, t);
    }

    /// <summary>Gives the fraction, clamped to 0..1, at which this value lies from <paramref name="a"/> to <paramref name="b"/>; the value comes first. Example: 6 between 4 and 12 gives 0.25.</summary>
    /// <returns>For an empty range (a equal to b), 0 below it and 1 at or past it, so a zero-length span counts as already run.</returns>
    public static float InverseLerp(this float value, float a, float b)
    {
        if (a == b)
        {
            return value < a ? 0f : 1f;
        }
        return Mathf.InverseLerp(a, b, value);
    }

    /// <summary>Eases this fraction with smoothstep (3t^2 - 2t^3), after clamping it to 0..1: slow at both ends, 0.5 at 0.5.</summary>
    public static float Smooth(this float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * (3f - 2f * t);
    }

    /// <summary>Interpolates from <paramref name="from"/> to <paramref name="to"/> by this fraction eased with <see cref="Smooth(Single)"/>. As <c>Mathf.SmoothStep(from, to, t)</c>.</summary>
    public static float Smooth(this float t, float from, float to)
    {
        return t.Smooth().Lerp(from, to);
    }

    /// <summary>Queries whether this value is neither infinite nor NaN.</summary>
    public static bool IsFinite(this float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    public static float RaisedTo(this float value, float power)
    {
        return (float)Math.Pow(value, power);
    }

    /// <summary>Moves this value towards a target by at most <paramref name="maxDelta"/>, never overshooting. Based on <see cref="Mathf.MoveTowards(Single,Single,Single)"/>.</summary>
    public static float MoveTowards(this float value, float target, float maxDelta)
    {
        return Mathf.MoveTowards(value, target, maxDelta);
    }

    /// <summary>Wraps this value into the range [min, max), as for angles. Example: 370 in 0..360 gives 10, and -10 gives 350.</summary>
    /// <returns><paramref name="min"/> when the range is empty.</returns>
    public static float Wrap(this float value, float min, float max)
    {
        float range = max - min;
        if (range == 0f)
        {
            return min;
        }
        float offset = (value - min) % range;
        // The remainder takes the sign of the dividend, so a value below min needs one range added.
        if (offset < 0f)
        {
            offset += range;
        }
        // Adding the range to a tiny negative remainder can round up to the range itself.
        if (offset == range)
        {
            offset = 0f;
        }
        return min + offset;
    }
}
