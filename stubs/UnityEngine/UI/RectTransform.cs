// Stand-in for the Unity engine: RectTransform, a Transform with anchors, pivot and size; its rect is worked out from the parent's.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		/// <summary>The parent RectTransform's rect (empty when there is none).</summary>
		Rect ParentRect()
		{
			var parentRect = parent as RectTransform;
			return parentRect == null ? Rect.zero : parentRect.rect;
		}

		/// <summary>A root canvas covers the screen (in canvas units); any other rect follows its anchors in its parent.</summary>
		public Rect rect
		{
			get
			{
				var canvas = GetComponent<Canvas>();
				var size = !(parent is RectTransform) && canvas != null
					? new Vector2(Screen.width, Screen.height) / canvas.scaleFactor
					: Vector2.Scale(ParentRect().size, anchorMax - anchorMin) + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		/// <summary>The point in the parent that anchoredPosition is measured from.</summary>
		Vector2 AnchorReference()
		{
			var parentRect = ParentRect();
			return parentRect.position + Vector2.Scale(parentRect.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
		}

		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference(); }
			set { var at = AnchorReference() + value; localPosition = new Vector3(at.x, at.y, localPosition.z); }
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				var offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				var offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}
	}
}
