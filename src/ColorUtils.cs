using UnityEngine;

public static class ColorUtils
{
    /// <summary>
    /// Returns the same colour with the given alpha (0 to 1); the colour passed in is a copy and is
    /// not changed.
    /// </summary>
    public static Color ChangeAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }
}
