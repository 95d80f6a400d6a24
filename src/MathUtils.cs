/// <summary>
/// Small numeric helpers.
/// </summary>
public static class MathUtils
{
    /// <summary>
    /// Maps value from one range onto another, unclamped: 5 in 0..10 onto 1..0 gives 0.5.
    /// </summary>
    public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
    }
}
