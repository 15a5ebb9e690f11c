using System.Collections.Generic;

/// <summary>Extensions for <see cref="List{T}"/>.</summary>
public static class ListExtensions
{
    /// <summary>Gets the first item in a <see cref="List{T}"/>.</summary>
    /// <typeparam name="T">The type of the items in the list.</typeparam>
    /// <param name="list">The extended list.</param>
    /// <returns>The first item in the list.</returns>
    public static T First<T>(this List<T> list)
    {
        // Throws ArgumentOutOfRangeException on an empty list rather than returning a default.
        return list[0];
    }

    /// <summary>Gets the last item in a <see cref="List{T}"/>.</summary>
    /// <typeparam name="T">The type of the items in the list.</typeparam>
    /// <param name="list">The extended list.</param>
    /// <returns>The last item in the list.</returns>
    public static T Last<T>(this List<T> list)
    {
        // Index -1 throws on an empty list. For List<T> this and First are chosen over LINQ's
        // versions.
        return list[list.Count - 1];
    }
}
