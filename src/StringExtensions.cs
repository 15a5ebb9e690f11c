/*
 * String helpers used by the other extensions, mostly thin wrappers that let string.Join, Split,
 * Insert and Format be called on the string itself.
 */
using System;
using System.Linq;


public static class StringExtensions
{
	public static string FirstWord(this string s)
	{
		if (s == null) throw new NullReferenceException();
		s = s.TrimStart();
		if (string.Empty.Equals(s)) return string.Empty;
		// A null separator array splits on whitespace, and the count of 2 keeps at most two
		// pieces, so "  hello big world" gives "hello".
		var f = s.Split((char[])null, 2); if (f.Length == 0) return string.Empty; return f[0];
	}
	
	
	public static string Join(this string separator, params string[] strings) => string.Join(separator, strings);
	public static string Join(this string separator, params object[] objects) => string.Join(separator, objects.Select(o => { return o.ToString(); }).ToArray());
	
	
	public static string[] Split(this string s, params string[] separators) => s.Split(separators, StringSplitOptions.None);
	public static string[] Split(this string s, StringSplitOptions options, params string[] separators) => s.Split(separators, options);
	/// <summary>
	/// Null separators again mean whitespace, and maxSplitCount caps the number of substrings
	/// returned.
	/// </summary>
	public static string[] Split(this string s, int maxSplitCount, StringSplitOptions options = StringSplitOptions.None) => s.Split((string[])null, maxSplitCount, options);
	
	
	/// <summary>
	/// Makes an array with one slot per repetition, fills it with s through SetAll and joins the
	/// slots, treating a null separator as empty. ToEnumeratedString uses this for its tab indent.
	/// </summary>
	public static string Repeat(this string s, int times, string separator = "") { if (separator == null) separator = string.Empty; var array = new string[times]; array.SetAll(s); return Join(separator, array); }
	
	
	
	public static string Append(this string s, string other) => s.Insert(s.Length, other);
	public static string Append(this string s, char c) => s.Append(c.ToString());
	
	public static string Prepend(this string s, string other) => s.Insert(0, other);
	public static string Prepend(this string s, char c) => s.Prepend(c.ToString());
	
	public static string Format(this string format, params object[] objects) => string.Format(format, objects);
}
