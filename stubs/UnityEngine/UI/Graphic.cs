// Stand-in for the Unity engine: uGUI graphics (Text, Image, RawImage) that hold their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		static readonly Material defaultMaterial = new Material { name = "Default UI Material" };
		Material assignedMaterial;

		/// <summary>The material set, or else the shared default UI material, as in Unity.</summary>
		public virtual Material material { get { return assignedMaterial ?? defaultMaterial; } set { assignedMaterial = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = string.Empty;

		/// <summary>Never null, as in Unity.</summary>
		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public int fontSize { get; set; } = 14;

		/// <summary>An estimate, nothing being laid out: half the font size per character of the longest line.</summary>
		public float preferredWidth
		{
			get
			{
				var longest = 0;
				foreach (var line in m_Text.Split('\n'))
					longest = System.Math.Max(longest, line.Length);
				return longest * fontSize * 0.5f;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}
}
