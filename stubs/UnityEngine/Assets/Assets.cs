// Stand-in for the Unity engine: asset objects (textures, sprites, audio clips, materials, text assets); nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Asset objects here only hold data: a texture keeps its size and raw bytes, and a material
	/// keeps its properties in a dictionary.
	/// </summary>
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

		/// <summary>
		/// The mipmap flag is ignored; Unity builds a mip chain when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public TextureFormat format { get; private set; }

		/// <summary>The encoded image, as loaded.</summary>
		internal byte[] encoded;

		/// <summary>Reads a PNG's (or JPEG's) size from its header; false when the bytes are no image.</summary>
		public bool LoadImage(byte[] data)
		{
			// Unity decodes the pixels and may change the format; this keeps the bytes and sets
			// only width and height.
			if (data == null || data.Length < 24)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
			else if (data[0] == 0xFF && data[1] == 0xD8)
			{
				for (var i = 2; i + 8 < data.Length; i++)
					if (data[i] == 0xFF && (data[i + 1] == 0xC0 || data[i + 1] == 0xC2))
					{
						height = data[i + 5] << 8 | data[i + 6];
						width = data[i + 7] << 8 | data[i + 8];
						break;
					}
			}
			else
				return false;
			encoded = data;
			return true;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, name = texture == null ? string.Empty : texture.name };
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material() { }
		public Material(Material source) { properties = new Dictionary<string, object>(source.properties); name = source.name; }

		T Get<T>(string property) { object value; return properties.TryGetValue(property, out value) && value is T ? (T)value : default(T); }

		public bool HasProperty(string property) { return properties.ContainsKey(property); }
		public void SetFloat(string property, float value) { properties[property] = value; }
		public float GetFloat(string property) { return Get<float>(property); }
		public void SetColor(string property, Color value) { properties[property] = value; }
		public Color GetColor(string property) { return Get<Color>(property); }
		public void SetTexture(string property, Texture value) { properties[property] = value; }
		public Texture GetTexture(string property) { return Get<Texture>(property); }
		public Color color { get { return HasProperty("_Color") ? GetColor("_Color") : Color.white; } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}
}
