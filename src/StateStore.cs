using System.Collections.Generic;

/// <summary>
/// Process-wide application state by key. It survives scene loads and hands back the very object
/// that was stored, so a stored list or dictionary can be changed in place.
/// </summary>
public static class StateStore
{
	static readonly Dictionary<string, object> values = new Dictionary<string, object>();

	/// <summary>
	/// Gets the value stored under the key, or the default when nothing of type T is stored there.
	/// </summary>
	public static T Get<T>(string key, T defaultValue = default(T))
	{
		T value;
		return TryGetValue(key, out value) ? value : defaultValue;
	}

	public static bool TryGetValue<T>(string key, out T value)
	{
		object stored;
		if (values.TryGetValue(key, out stored) && stored is T)
		{
			value = (T)stored;
			return true;
		}
		value = default(T);
		return false;
	}

	public static void Set<T>(string key, T value)
	{
		values[key] = value;
	}

	public static void Remove(string key)
	{
		values.Remove(key);
	}

	public static void Clear()
	{
		values.Clear();
	}
}
