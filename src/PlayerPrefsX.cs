using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// PlayerPrefs for the types it lacks: bools (stored as 1 or 0), int and string arrays (stored as
/// one string joined by a separator, so an item must not contain it), and strings kept encrypted
/// on disk. A missing key gives the default.
/// </summary>
public static class PlayerPrefsX
{
	const string DefaultSeparator = "\n";
	const string IntSeparator = ",";

	public static bool GetBool(string key, bool defaultValue = false)
	{
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue;
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static string[] GetStringArray(string key)
	{
		return GetStringArray(key, DefaultSeparator, new string[0]);
	}

	public static string[] GetStringArray(string key, string separator)
	{
		return GetStringArray(key, separator, new string[0]);
	}

	public static string[] GetStringArray(string key, string separator, string[] defaultValue)
	{
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		var joined = PlayerPrefs.GetString(key);
		return joined == string.Empty ? new string[0] : joined.Split(new[] { separator }, StringSplitOptions.None);
	}

	public static void SetStringArray(string key, string[] value)
	{
		SetStringArray(key, value, DefaultSeparator);
	}

	public static void SetStringArray(string key, string[] value, string separator)
	{
		PlayerPrefs.SetString(key, string.Join(separator, value));
	}

	public static int[] GetIntArray(string key)
	{
		return GetStringArray(key, IntSeparator, new string[0]).Select(int.Parse).ToArray();
	}

	public static void SetIntArray(string key, int[] value)
	{
		SetStringArray(key, value.Select(i => i.ToString()).ToArray(), IntSeparator);
	}

	/// <summary>
	/// Reads a string stored by SetEncryptedString; a value that does not decrypt gives the default.
	/// </summary>
	public static string GetEncryptedString(string key, string defaultValue = "")
	{
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		try
		{
			var stored = Convert.FromBase64String(PlayerPrefs.GetString(key));
			using (var aes = CipherFor(key))
			{
				aes.IV = stored.Take(16).ToArray();
				using (var decryptor = aes.CreateDecryptor())
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(stored, 16, stored.Length - 16));
			}
		}
		catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
		{
			return defaultValue;
		}
	}

	/// <summary>
	/// Stores a string encrypted (AES, a fresh IV each time) and Base64-encoded.
	/// </summary>
	public static void SetEncryptedString(string key, string value)
	{
		using (var aes = CipherFor(key))
		{
			aes.GenerateIV();
			var plain = Encoding.UTF8.GetBytes(value ?? string.Empty);
			using (var encryptor = aes.CreateEncryptor())
				PlayerPrefs.SetString(key, Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray()));
		}
	}

	static Aes CipherFor(string key)
	{
		var aes = Aes.Create();
		using (var sha = SHA256.Create())
			aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(KeySalt + key));
		return aes;
	}

	const string KeySalt = "PlayerPrefsX:";
}
