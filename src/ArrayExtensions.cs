using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// The WithAppended overloads return a new array rather than growing the caller's one.
/// </summary>
public static class ArrayExtensions
{
    /// <summary>Creates a list from an existing array.</summary>
    /// <typeparam name="T">The object type of both parameter and returned list/array.</typeparam>
    /// <param name="array">The extended array.</param>
    /// <returns>New list.</returns>
    public static List<T> ToList<T>(this T[] array)
    {
        // For arrays this overload wins over Enumerable.ToList because T[] is the more specific
        // parameter type; the list holds a copy of the elements.
        return new List<T>(array);
    }

    /// <summary>Sets all positions in the array to a single value.</summary>
    /// <typeparam name="T">The object type of the parameter array.</typeparam>
    /// <param name="array">The extended array.</param>
    /// <param name="value">Value to which all values in the array will be set.</param>
    public static void SetAll<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            // For reference types every slot ends up holding the same instance.
            array[i] = value;
        }
    }

    /// <summary>Appends the values of another array to the end of an existing array.</summary>
    /// <typeparam name="T">The object type of both parameter and returned array.</typeparam>
    /// <param name="array">The extended array.</param>
    /// <param name="other">The array whose values are appended to the array.</param>
    /// <returns>The modified array.</returns>
    public static T[] WithAppended<T>(this T[] array, T[] other)
    {
        // Array.Resize allocates a new array and rebinds only the local parameter, so callers must
        // use the return value. When other is empty the size does not change and the same instance
        // comes back.
        Array.Resize(ref array, array.Length + other.Length);
        other.CopyTo(array, array.Length - other.Length);
        return array;
    }

    /// <summary>Appends a single value to the end of an existing array.</summary>
    /// <typeparam name="T">The object type of both parameter and returned array.</typeparam>
    /// <param name="array">The extended array.</param>
    /// <param name="value">The value to be appended to the array.</param>
    /// <returns>The modified array.</returns>
    public static T[] WithAppended<T>(this T[] array, T value)
    {
        // Always a new array one element longer; the caller's array keeps its length.
        Array.Resize(ref array, array.Length + 1);
        array[array.Length - 1] = value;
        return array;
    }

    public static int IndexOf<T>(this T[] array, T value)
    {
        // Returns -1 when the value is absent; matching uses Equals.
        return Array.IndexOf(array, value);
    }
    
    /// <summary>Creates a subarray from an existing array.</summary>
    /// <typeparam name="T">The object type of both parameter and returned array.</typeparam>
    /// <param name="array">The extended array.</param>
    /// <param name="startingIndex">The index at which copying begins.</param>
    /// <param name="length">The number of elements to copy.</param>
    /// <returns>The subarray.</returns>
    public static T[] Subarray<T>(this T[] array, int startingIndex, int length)
    {
        // Throws if startingIndex or length is negative or runs past the end; length 0 gives an
        // empty array.
        T[] subarray = new T[length];
        Array.Copy(array, startingIndex, subarray, 0, length);
        return subarray;
    }
}
