// Stand-in for the Unity engine: Canvas and CanvasGroup (group alpha, interactable, blocksRaycasts), CanvasScaler; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;

		/// <summary>The enabled groups on a component's object and its parents.</summary>
		internal static CanvasGroup[] Over(Component component)
		{
			return component.GetComponentsInParent<CanvasGroup>(true).Where(g => g.enabled).ToArray();
		}
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : EventSystems.UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}
}
