using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shows one of several dialog layouts on a single panel by switching child objects on and off.
/// Each Display overload sets icon and input visibility, button visibility, listeners, heading,
/// body and captions. Input text and interactable flags are carried over unless an overload sets
/// them.
/// </summary>
public class ModalPanel : MonoBehaviour
{
	/// <summary>
	/// Filled lazily by Instance(). The scene should hold exactly one active ModalPanel.
	/// </summary>
	private static ModalPanel modalPanel;							// Create a static instance of this modal panel for global access
	public GameObject modalPanelObject;								// Panel GameObject member
	public GameObject modalDialogPanelGameObject;					// Modal dialog panel members
	public Image iconImage;
	public Text headingText;
	public Text bodyText;
	public InputField primaryInputField;							// Related primaryInputField placeholder text
	public Text primaryInputFieldPlaceholderText;
	public InputField secondaryInputField;							// Related secondaryInputField placeholder text
	public Text secondaryInputFieldPlaceholderText;
	public Button cancelButton;										// Related cancelButton  text
	public Text cancelButtonCaptionText;
	public Button defaultButton;									// Related defaultButton text
	public Text defaultButtonCaptionText;

	/// <summary>
	/// Set by every Display overload and cleared by Dismiss. Update reads keys only while this is
	/// true and the dialog panel is active.
	/// </summary>
	private bool watchKeyStrokes;

	/// <summary>
	/// Dismiss raises this last, after the key watch is off and the panel is hidden. A subscriber
	/// that calls Display from its handler is therefore not undone by Dismiss.
	/// </summary>
	public event EventHandler modalPanelDismissed;					// Event members

	public static ModalPanel Instance()
	{
		// If there is no instance already in the scene, find
		// an object of type ModalPanel
		if (!modalPanel)
		{
			// Unity's overloaded bool test treats a destroyed cached instance as missing, so the
			// search runs again. FindObjectOfType only finds active objects.
			modalPanel = FindObjectOfType(typeof(ModalPanel)) as ModalPanel;
			if (!modalPanel)
			{
				// When nothing is found, the error is logged and null is returned. The search is
				// repeated on the next call.
				Debug.LogError("There needs to be one active ModalPanel script on a GameObject in your scene.");
			}
		}
		return modalPanel;
	}


	// Set the dialog panel size and background color
	void AdjustPanelSizeAndColor(Color backgroundColor)
	{
		// Limit the dialog panel to the screen size (independent of scale factor)
		// Get the modal dialog panel rect transform
		RectTransform modalPanelRect = modalDialogPanelGameObject.GetComponent<RectTransform>();

		// Use the modal panel parent transform (expected to be the canvas) to get the canvas scale factor
		float scaleFactor = modalPanelObject.GetComponentInParent<Canvas>().scaleFactor;

		// Calculate the screen space dimensions using the scaleFactor
		float screenWidth = Screen.width / scaleFactor;
		float screenHeight = Screen.height / scaleFactor;

		// Get the modal dialog panel dimensions
		float panelWidth = modalPanelRect.sizeDelta.x;
		// sizeDelta equals the panel's real size only when its anchors coincide. Example: a
		// 1920x1080 screen with scale factor 2 gives 960x540 canvas units. An 800x600 panel
		// exceeds the height, so both sides become 960x540 and the width grows as well.
		float panelHeight = modalPanelRect.sizeDelta.y;

		// If the modal dialog panel width or height is greater than the corresponding screen area dimension, resize the
		// modal dialog panel dimensions to match the screen dimensions.
		if (panelWidth > screenWidth || panelHeight > screenHeight)
		{
			// Set the modal dialog dimensions to match the screen area
			modalPanelRect.sizeDelta = new Vector2(screenWidth, screenHeight);
		}

		// Adjust the background color, this will either adjust the background image color or shared material color.
		// There is no check for dimming already applied. When used then modify to check.

		Material mat = modalPanelObject.GetComponent<Image>().material;
		// The default UI material is shared by every UI graphic that has no material of its own.
		// Tinting it would recolor all of them, so only a custom material gets its _Color set.
		if (mat.name != "Default UI Material")
		{
			mat.SetColor("_Color", backgroundColor);
		}
		else
		{
			// With the default material, only this Image's own color changes.
			modalPanelObject.GetComponent<Image>().color = backgroundColor;
		}
	}

	// Watch for keyboard shortcuts
	void Update()
	{
		// This checks the dialog panel's own activeSelf, not modalPanelObject. Both must be active
		// for a key to act.
		if (watchKeyStrokes && modalDialogPanelGameObject.activeSelf)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// UnityEvent.Invoke runs the listeners even when the button is hidden or not
				// interactable. Escape therefore reaches the cancel action in every layout that
				// wired one.
				cancelButton.onClick.Invoke();
			}
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				// If Escape and Enter go down in the same frame, the cancel action runs first and
				// then the default action.
				defaultButton.onClick.Invoke();
			}
		}
	}

	// Confirmation dialog with icon, header text, body text, and custom caption and function buttons 
	public void Display(Color backgroundColor, Sprite icon, string heading, string body, string cancelButtonCaption, string defaultButtonCaption, UnityAction cancelButtonAction, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(true);
		primaryInputField.gameObject.SetActive(false);
		secondaryInputField.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(true);
		defaultButton.gameObject.SetActive(true);

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		// RemoveAllListeners clears only listeners added from script. Listeners set in the
		// Inspector keep firing alongside the new action.
		defaultButton.onClick.RemoveAllListeners();
		cancelButton.onClick.AddListener(cancelButtonAction);
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		iconImage.sprite = icon;
		// Only an exact empty string hides the heading. Any other value, null included, leaves the
		// heading object active.
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		// The fixed captions "Cancel" and "OK" are used only for an empty string. They are set
		// even when the button is hidden.
		if (cancelButtonCaption == string.Empty)
		{
			cancelButtonCaptionText.text = "Cancel";
		}
		else
		{
			cancelButtonCaptionText.text = cancelButtonCaption;
		}
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Confirmation dialog with with body text and custom caption and function buttons (without image)
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, string heading, string body, string cancelButtonCaption, string defaultButtonCaption, UnityAction cancelButtonAction, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(false);
		primaryInputField.gameObject.SetActive(false);
		secondaryInputField.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(true);
		defaultButton.gameObject.SetActive(true);

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		cancelButton.onClick.AddListener(cancelButtonAction);
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		iconImage.sprite = null;
		// The sprite was cleared above, so an icon from an earlier dialog cannot reappear if the
		// icon object is shown again without a new sprite.
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		if (cancelButtonCaption == string.Empty)
		{
			cancelButtonCaptionText.text = "Cancel";
		}
		else
		{
			cancelButtonCaptionText.text = cancelButtonCaption;
		}
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Acknowledge dialog with icon, header text, body text, and custom caption and function buttons 
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, Sprite icon, string heading, string body, string defaultButtonCaption, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(true);
		primaryInputField.gameObject.SetActive(false);
		secondaryInputField.gameObject.SetActive(false);
		// The cancel button is hidden, but Escape still invokes its onClick from Update. Its
		// script listeners are cleared below and none are added, so Escape has no script action in
		// this layout.
		cancelButton.gameObject.SetActive(false);
		defaultButton.gameObject.SetActive(true);

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		// Only the default action is wired. The cancel caption keeps whatever the previous dialog
		// set.
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		iconImage.sprite = icon;
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Acknowledge dialog with body text and custom caption and function buttons (without image)
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, string heading, string body, string defaultButtonCaption, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(false);
		primaryInputField.gameObject.SetActive(false);
		secondaryInputField.gameObject.SetActive(false);
		// Same rule as the icon variant: Escape reaches only the cleared cancel event.
		cancelButton.gameObject.SetActive(false);
		defaultButton.gameObject.SetActive(true);

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		iconImage.sprite = null;
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Single input dialog with icon, header text, body text, inputfield placeholder, and custom caption and function buttons
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, Sprite icon, string heading, string body, string inputPlaceholder, string cancelButtonCaption, string defaultButtonCaption, UnityAction cancelButtonAction, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(true);
		// The primary field is shown, but its typed text is not cleared between displays.
		primaryInputField.gameObject.SetActive(true);
		secondaryInputField.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(true);
		defaultButton.gameObject.SetActive(true);

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		cancelButton.onClick.AddListener(cancelButtonAction);
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		iconImage.sprite = icon;
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		// Only the placeholder is updated. It is shown only while the field's text is empty.
		primaryInputFieldPlaceholderText.text = inputPlaceholder;
		if (cancelButtonCaption == string.Empty)
		{
			cancelButtonCaptionText.text = "Cancel";
		}
		else
		{
			cancelButtonCaptionText.text = cancelButtonCaption;
		}
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Single input dialog with icon, header text, body text, inputfield placeholder, and default button caption and function button
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, Sprite icon, string heading, string body, string inputPlaceholder, string defaultButtonCaption, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(true);
		primaryInputField.gameObject.SetActive(true);
		secondaryInputField.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		defaultButton.gameObject.SetActive(true);

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		iconImage.sprite = icon;
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		// As in the overload with a cancel button, only the placeholder changes.
		primaryInputFieldPlaceholderText.text = inputPlaceholder;
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Single input larger dialog with heading text, body text, inputfield placeholder and custom caption and function buttons (without image)
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, string heading, string body, string inputPlaceholder, string cancelButtonCaption, string defaultButtonCaption, UnityAction cancelButtonAction, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(false);
		// The larger layouts never assign iconImage.sprite. They only hide the icon object.
		primaryInputField.gameObject.SetActive(true);
		secondaryInputField.gameObject.SetActive(false);
		// Only this overload and the double-input one reset interactable to true. Every other
		// overload keeps whatever a caller last set.
		primaryInputField.interactable = true;
		cancelButton.gameObject.SetActive(true);
		cancelButton.interactable = true;
		defaultButton.gameObject.SetActive(true);
		defaultButton.interactable = true;

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		cancelButton.onClick.AddListener(cancelButtonAction);
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		primaryInputFieldPlaceholderText.text = inputPlaceholder;
		if (cancelButtonCaption == string.Empty)
		{
			cancelButtonCaptionText.text = "Cancel";
		}
		else
		{
			cancelButtonCaptionText.text = cancelButtonCaption;
		}
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Single input larger dialog without image, heading text, body text, inputfield placeholder and default button caption and function button
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, string heading, string body, string inputPlaceholder, string defaultButtonCaption, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(false);
		primaryInputField.gameObject.SetActive(true);
		secondaryInputField.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		defaultButton.gameObject.SetActive(true);

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		// Enter triggers this action. Escape finds only the cleared cancel event.
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		// The field's previous text is kept. Only the placeholder is replaced.
		primaryInputFieldPlaceholderText.text = inputPlaceholder;
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Double input dialog with heading text, body text, inputfield placeholders and custom caption and function buttons (without image)
	// Adjusts the dialog configuration when empty strings or null objects are passed (uses default UI values).
	public void Display(Color backgroundColor, string heading, string body, string primaryInputPlaceholder, string secondaryInputPlaceholder, string cancelButtonCaption, string defaultButtonCaption, UnityAction cancelButtonAction, UnityAction defaultButtonAction)
	{
		// Call AdjustPanelSizeAndColor
		AdjustPanelSizeAndColor(backgroundColor);

		// Activate keystroke watch
		watchKeyStrokes = true;

		// Enable the modal panel game object.
		modalPanelObject.SetActive(true);

		// Enable and disable UI components
		iconImage.gameObject.SetActive(false);
		primaryInputField.gameObject.SetActive(true);
		// Both fields are shown only in this layout. Every other overload hides the secondary
		// field again.
		secondaryInputField.gameObject.SetActive(true);
		primaryInputField.interactable = true;
		// Setting both fields interactable here undoes any lock a caller put on them during an
		// earlier dialog.
		secondaryInputField.interactable = true;
		cancelButton.gameObject.SetActive(true);
		cancelButton.interactable = true;
		defaultButton.gameObject.SetActive(true);
		defaultButton.interactable = true;

		// Remove any previous onClick listeners (all) then assign the new ones
		cancelButton.onClick.RemoveAllListeners();
		defaultButton.onClick.RemoveAllListeners();
		cancelButton.onClick.AddListener(cancelButtonAction);
		defaultButton.onClick.AddListener(defaultButtonAction);

		// Configure the modal dialog
		if (heading == string.Empty)
		{
			headingText.gameObject.SetActive(false);
		}
		else
		{
			headingText.gameObject.SetActive(true);
			headingText.text = heading;
		}
		if (body == string.Empty)
		{
			bodyText.gameObject.SetActive(false);
		}
		else
		{
			bodyText.gameObject.SetActive(true);
			bodyText.text = body;
		}
		primaryInputFieldPlaceholderText.text = primaryInputPlaceholder;
		// The secondary placeholder is assigned only here, so other layouts leave its last value
		// in place while the field is hidden.
		secondaryInputFieldPlaceholderText.text = secondaryInputPlaceholder;
		if (cancelButtonCaption == string.Empty)
		{
			cancelButtonCaptionText.text = "Cancel";
		}
		else
		{
			cancelButtonCaptionText.text = cancelButtonCaption;
		}
		if (defaultButtonCaption == string.Empty)
		{
			defaultButtonCaptionText.text = "OK";
		}
		else
		{
			defaultButtonCaptionText.text = defaultButtonCaption;
		}
	}

	// Dismiss the modal panel.
	public void Dismiss()
	{
		// Deactivate keystroke watch
		watchKeyStrokes = false;

		// Disble the modal panel game object
		modalPanelObject.SetActive(false);

		// Raise the modal panel dismissed event
		OnModalPanelDismissed(EventArgs.Empty);
	}


	// Raises the modal panel dismissed event
	private void OnModalPanelDismissed(EventArgs e)
	{
		// If there are subscribers to the event, notify them
		if (modalPanelDismissed != null)
			modalPanelDismissed(this, e);
	}
}
