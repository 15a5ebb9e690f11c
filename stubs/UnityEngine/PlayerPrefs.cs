// Stand-in for the Unity engine: PlayerPrefs kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				// Changing Application.persistentDataPath drops any values that were never saved
				// and reloads them from the new file.
				if (values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
						foreach (var line in File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(p => p.Length == 3))
						{
							var text = Uri.UnescapeDataString(line[2]);
							values[Uri.UnescapeDataString(line[1])] = line[0] == "i" ? int.Parse(text, CultureInfo.InvariantCulture)
								: line[0] == "f" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
						}
				}
				return values;
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}

		public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		/// <summary>
		/// Nothing in this class writes the file except this method. Unity also writes preferences
		/// to disk when the application quits.
		/// </summary>
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Values.Select(p => string.Join("\t",
				p.Value is int ? "i" : p.Value is float ? "f" : "s",
				Uri.EscapeDataString(p.Key),
				Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture)))));
		}
	}
}
