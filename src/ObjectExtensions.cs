/*
 * Turns arbitrary objects into multi-line strings for logging. Collections and dictionaries are
 * walked recursively, with depth raised by one per level, and generic type names are printed
 * together with their type arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ObjectExtensions
{
	public static string ToEnumeratedString<T>(this T anything, string header = null, int depth = 1)
	{
		// At depth 1 the bullet template is a newline, one tab and a bullet, and each deeper level
		// adds one more tab.
		string bullet = StringExtensions.Join(string.Empty, "\n", ("\t").Repeat(depth), "• {0}");
		string returnedString = string.Empty;
		
		ICollection collection = anything as ICollection;		
		
		// A space follows the header only when nothing will be enumerated, so a plain value or the
		// null or empty text stays on the header's line.
		if (header != null) returnedString += String.Format("{0}:{1}", header, collection != null && collection.Count > 0 ? string.Empty : " ");
		
		if (anything == null) returnedString += string.Format("null");
		else if (collection != null && collection.Count == 0) returnedString += string.Format("empty {0}", anything.GetType().GetGenericName());
		
		else if (anything is IDictionary)
		{
			IDictionary dic = (IDictionary)anything;
			if (header == null) returnedString += string.Format("{0}:", anything.GetType().GetGenericName());
			foreach (DictionaryEntry item in dic)
				returnedString += string.Format(bullet, string.Format("{0} → {1}", item.Key, item.Value.ToEnumeratedString(null, depth + 1)));
		}
		else if (anything is IEnumerable && anything as string == null)
		{
			// Strings are excluded above so that they print whole rather than character by
			// character. For a List<int> holding 1 and 2 with no header, the result is
			// "List<Int32>:" followed by "\n\t• 1" and "\n\t• 2".
			IEnumerable enumerable = (IEnumerable)anything;
			if (header == null) returnedString += string.Format("{0}:", anything.GetType().GetGenericName());
			foreach (object o in enumerable)
				returnedString += string.Format(bullet, o.ToEnumeratedString(null, depth + 1));
		}
		else returnedString += anything.ToString();
		
		return returnedString;
	}
	
	
	
	/// Recursively traverse this generic dictionary.
	/// All entries each on their own line prefixed with a bullet and its key.
	public static string ToDictionaryString(this object anything, string header = null, int depth = 1)
	{
		string bullet = StringExtensions.Join(string.Empty, "\n", ("\t").Repeat(depth), "• {0}");
		
		// Without a header, a null value is shown as "null", as in ToEnumeratedString.
		string result = header ?? (anything == null ? "null" : anything.ToString());
		
		IDictionary anythingIDictionary = anything as IDictionary;
		if (anythingIDictionary != null)
		{
			result += ":";
			int resultLength = result.Length;
			
			foreach (DictionaryEntry item in anythingIDictionary) result += string.Format(bullet, string.Format("[{0}] {1}", item.Key, item.Value.ToDictionaryString(depth: depth + 1)));
			
			// With no entries the length is unchanged, so " (empty)" follows the colon. Nested
			// values get no header and print their own ToString.
			if (resultLength == result.Length) result += " (empty)";
		}
		
		return result;
	}
	
	
	public static string GetGenericName(this Type type)
	{
		string result = type.Name;
		if (type.IsGenericType)
		{
			// Drops the arity suffix and recurses into the type arguments, so Dictionary<string,
			// List<int>> becomes "Dictionary<String, List<Int32>>".
			result = result.Split("`")[0];
			result += "<";
			Type[] genericTypeArguments = type.GetGenericArguments();
			for (int i = 0; i < genericTypeArguments.Length; i++)
			{
				result += genericTypeArguments[i].GetGenericName();
				if (i + 1 < genericTypeArguments.Length) result += ", ";
			}
			result += ">";
		}
		return result;
	}
}
