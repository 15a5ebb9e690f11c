using UnityEngine;
using UnityExtension;

/// <summary>Extensions for <see cref="Color"/>.</summary>
public static class ColorExtensions
{
    /// <summary>Sets the alpha component of this <see cref="Color"/>.</summary>
    /// <param name="color">The extended color.</param>
    /// <param name="alpha">The alpha value to set.</param>
    /// <returns>The modified color.</returns>
    public static Color ReplaceAlpha(this Color color, float alpha)
    {
        // Color is a struct, so this changes only the local copy; the caller's color is untouched.
        color.a = alpha;
        return color;
    }
}
