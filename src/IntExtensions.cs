using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Extensions for integer value types. Suitable for the Unity framework.</summary>
public static class IntExtensions
{
    /// <summary>Provides a value from an initial value moved towards a target value, maintaining integer value. Based on <see cref="Mathf.MoveTowards(Single,Single,Single)"/>.</summary>
    public static int MoveTowards(this int value, int target, int maxDisplacement)
    {
        int headedThere = target - value;
        // Moves at most |maxDisplacement| and never overshoots: 3 toward 10 by 4 gives 7, by 20
        // gives 10, and 10 toward 3 by -4 gives 6.
        return value + (System.Math.Sign(headedThere) * Mathf.Min(Mathf.Abs(maxDisplacement), Mathf.Abs(headedThere)));
    }

    /// <summary>Converts an integer to a string representing the number as a subscript.</summary>
    /// <param name="value">The integer for which to output a subscript string.</param>
    /// <returns>A string representing the specified number as a subscript. Only 0-9 supported, otherwise unchanged.</returns>
    public static string ToSubscriptString(this int value)
    {
        // The table is rebuilt on every call.
        Dictionary<string, string> subscripts = new Dictionary<string, string>
        {
            { "0", "₀" }, { "1", "₁" }, { "2", "₂" }, { "3", "₃" }, { "4", "₄" },
            { "5", "₅" }, { "6", "₆" }, { "7", "₇" }, { "8", "₈" }, { "9", "₉" },
        };
        
        string result = string.Empty;
        char digit;
        // Uses ToString, so a minus sign passes through unchanged: -12 becomes "-₁₂".
        string numerals = value.ToString();
        for (int i = 0; i < numerals.Length; i++)
        {
            digit = numerals[i];
            string digitString = digit.ToString();
            if (subscripts.ContainsKey(digitString))
            {
                result += subscripts[digitString];
            } else
            {
                result += digitString;
            }
        }
        return result;
    }

    public static int[] ParseToInts(this string[] unparsedStrings)
    {
        if (unparsedStrings == null)
        {
            throw new ArgumentNullException("unparsedStrings");
        }
        int[] parsed = new int[unparsedStrings.Length];
        for (int i = 0; i < parsed.Length; i++)
        {
            // int.Parse uses the current culture and throws on a null, non-numeric or out-of-range
            // entry.
            parsed[i] = int.Parse(unparsedStrings[i]);
        }
        return parsed;
    }
}
