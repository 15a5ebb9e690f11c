using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>Extensions for <see cref="IEnumerable"/> and its relatives.</summary>
public static class IEnumerableExtensions
{
    /// <summary>Produces a string joining the items in an <see cref="IEnumerable"/> with a connector string.</summary>
    /// <param name="joinable">The extended enumerable.</param>
    /// <param name="separator">A string with which to separate each item.</param>
    /// <returns>A string with no trailing connector.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="joinable"/> or <paramref name="separator"/> is <code>null</code>.</exception>
    public static string JoinWith(this IEnumerable joinable, string separator = "")
    {
        if (joinable == null)
        {
            throw new ArgumentNullException("joinable");
        }
        if (separator == null)
        {
            throw new ArgumentNullException("separator");
        }
        string result = string.Empty;
        foreach (object item in joinable)
        {
            // Each item is followed by the separator, and the final separator is cut off below.
            result += item.ToString().Append(separator);
        }
        // {1, 2, 3} with "-" builds "1-2-3-" and returns "1-2-3"; an empty sequence returns "".
        return result == string.Empty ? result : result.Substring(0, result.Length - separator.Length);
    }
    
    /// <summary>Randomly selects an intance of a type from a weighted selection of instances.</summary>
    /// <typeparam name="T">The type of instance from which to select.</typeparam>
    /// <param name="choices">The prospective selections.</param>
    /// <param name="random">An instance of <see cref="System.Random"/> to use in the process. Optional; if not specified, a new instance of <see cref="System.Random"/> will be created with the default seed (current system time in ticks) and be used.</param>
    /// <returns>The selected instance.</returns>
    public static T SequentiallyInterpolate<T>(this IEnumerable<KeyValuePair<T, float>> choices, System.Random random = null)
    {
        // A fresh Random is seeded from the clock, so calls in quick succession can repeat the
        // same pick; pass one in for varied or repeatable results.
        System.Random actualRandom = random ?? new System.Random();
        double samplePoint = actualRandom.NextDouble();
        KeyValuePair<T, float> choice = default(KeyValuePair<T, float>);
        using (IEnumerator<KeyValuePair<T, float>> enumerator = choices.GetEnumerator())
        {
            // Weights are subtracted in order until the sample falls to zero or below. With
            // weights 0.2, 0.5, 0.3 and a sample of 0.6, the second choice is picked.
            while (samplePoint > 0d && enumerator.MoveNext())
            {
                choice = enumerator.Current;
                samplePoint -= choice.Value;
            }
        }
        // If the weights add up to less than the sample, the last choice is returned; an empty
        // sequence returns default(T).
        return choice.Key;
    }
}
