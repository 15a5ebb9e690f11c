// Stand-in for the Unity engine: Resources.Load from the Resources folder copied next to the program, or else from the player's asset table.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Loads a file from a Resources folder next to the program and otherwise asks Engine; unlike
	/// Unity, only texture and text types load from files.
	/// </summary>
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
			var file = Directory.Exists(folder)
				? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").Concat(Directory.GetFiles(folder, Path.GetFileName(path))).FirstOrDefault()
				: null;
			if (file == null)
				return Engine.LoadAsset(path, systemTypeInstance);
			Object asset;
			if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture))
			{
				var texture = new Texture2D(2, 2);
				texture.LoadImage(File.ReadAllBytes(file));
				asset = texture;
			}
			else if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				asset = new TextAsset(File.ReadAllText(file));
			else
				return null;
			asset.name = Path.GetFileName(path);
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}
}
