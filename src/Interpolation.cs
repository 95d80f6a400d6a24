using UnityEngine;

/// <summary>
/// Blends from one value to another by alpha, 0 giving from and 1 giving to, along different
/// curves. Alpha is not clamped.
/// </summary>
public static class Interpolation
{
    public static float Linear(float from, float to, float alpha)
    {
        return from + (to - from) * alpha;
    }

    /// <summary>
    /// Slow at both ends, fastest in the middle: alpha 0.5 gives the midpoint.
    /// </summary>
    public static float Sine(float from, float to, float alpha)
    {
        return Linear(from, to, (1 - Mathf.Cos(alpha * Mathf.PI)) / 2);
    }

    /// <summary>
    /// Fast at the start, slowing toward the end: alpha 0.5 already gives about 71% of the way.
    /// </summary>
    public static float SineOut(float from, float to, float alpha)
    {
        return Linear(from, to, Mathf.Sin(alpha * Mathf.PI / 2));
    }
}
