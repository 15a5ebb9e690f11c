using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Fires onClick on press instead of on release.
/// </summary>
public class SubclassOfButton : Button {
	public override void OnPointerDown (PointerEventData eventData) {
		// As the base click: an inactive or non-interactable button does nothing.
		if (IsActive() && IsInteractable())
			onClick.Invoke();
	}

	/// <summary>
	/// Left empty so a press followed by a release does not invoke onClick twice.
	/// </summary>
	public override void OnPointerClick (PointerEventData eventData) {
	}
}
