/*
 * Small helpers for the scripts.
 */
public static class Utility
{
    // Linear remap of value from [fromLow, fromHigh] to [toLow, toHigh].
    public static float Map(float value, float fromLow, float fromHigh, float toLow, float toHigh)
    {
        return toLow + (value - fromLow) * (toHigh - toLow) / (fromHigh - fromLow);
    }
}
