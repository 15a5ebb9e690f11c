/*
 * Forwards a color toggle's changes to AppearanceMenu. On Awake it takes its color from a child
 * Image named "Image", falling back to defaultColor when there is none. Each later change goes to
 * the eye, hair or skin handler that colorPickerCategoryName selects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RewardColorPicker : MonoBehaviour
{
	public AppearanceMenu appearanceMenu;

	[SerializeField]
	private string colorPickerCategoryName;
	[SerializeField]
	private Color defaultColor;

	void Awake() {
		Toggle toggle = gameObject.GetComponent<Toggle>();
		// If several children are named "Image", the last one found sets the color.
		Color toggleColor = defaultColor;
		Image[] images = toggle.GetComponentsInChildren<Image>();
		foreach (Image i in images) {
			if (i.gameObject.name == "Image") {
				toggleColor = i.color;
			}
		}
		toggle.onValueChanged.AddListener((status) => {ColorToggleSelected (toggleColor, status);});
	}

	private void ColorToggleSelected(Color selectedColor, bool toggleState)
	{
		switch (colorPickerCategoryName) {
		case "Eye":
			appearanceMenu.EyeColorToggleSelected(selectedColor, toggleState);
			break;
		case "Hair":
			appearanceMenu.HairColorToggleSelected(selectedColor, toggleState);
			break;
		case "Skin":
			appearanceMenu.SkinColorToggleSelected(selectedColor, toggleState);
			break;
		default:
			Debug.Log ("colorPickerCategoryName not set properly in the inspector!");
			break;
		}
	}
	 
}
