using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Settings panel for control scheme, music volume and camera view. Every choice is written
/// straight into the PlayerProfile found on the object tagged "Provider", so that object must exist
/// before Awake runs.
/// </summary>
public class ControlsMenu : MonoBehaviour, IMenu {
	public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

	PlayerProfile playerProfile;

	public PersonalizeMenu backMenu;

	public Texture2D ringColor;
	public Color glowColor;

	// Declare all of the Gameobjects that hold UI elements
	public GameObject controlsPanelGameObject;
	public GameObject thumbControlsToggleObject;
	public GameObject tiltControlsToggleObject;
	public GameObject standardMouseToggleObject;
	public GameObject invertedMouseToggleObject;
	public Slider musicSliderControl;
	public Slider gameSliderControl;
	public Toggle thirdPersonCameraToggle;

	AudioSource musicAudioSource;		// Background Music
	AudioSource gameAudioSource;		// In-game Sounds

	TimeProvider time;
	
	// Use this for initialization
	void Awake () {
		// add a listener to the "TransitioningTo" delegate so that when we transition from this menu
		// we will turn off this menu
		GameObject provider = GameObject.FindWithTag("Provider");
		time = provider.GetComponent<TimeProvider>();
		playerProfile = provider.GetComponent<PlayerProfile>();


		// Any transition away from this menu hides the whole menu. TransitionTo raises the event
		// before it closes the panels.
		TransitioningToMenu += delegate(object sender, MenuTransitionEventArgs e) {
			gameObject.SetActive(false);
			return;
		};

		// Get the music audio source to adjust the volume as needed
		musicAudioSource = provider.GetComponent<AudioSource>();

		// Turn off the panel
		controlsPanelGameObject.SetActive(false);
		
		// make sure the whole control scheme menu is NOT visible
		gameObject.SetActive(false);
	}

	// Setup control from the saved preferences.
	void Start () {
		SetupControlsFromSavedPrefs ();
	}

	/// <summary>
	/// Maps the saved scheme and inverted flag onto one toggle name. Mouse with an inverted value
	/// other than 0 or 1, or an unknown scheme, falls back to standard mouse.
	/// </summary>
	void SetupControlsFromSavedPrefs ()
	{
		// From the player profile we need to select the right toggle
		string currentControlScheme = playerProfile.ControlScheme;
		int invertedMouseLook = playerProfile.InvertedMouseLook;
		
		string toggleObjectName = string.Empty;
		// Based on the power controls and the inverted setting, determine which Toggle needs to be chosen
		if (currentControlScheme == "MouseAndKeyboard" && invertedMouseLook == 1) {
			toggleObjectName = "Control_Toggle_MouseControl_Inverted";
		} else if (currentControlScheme == "MouseAndKeyboard" && invertedMouseLook == 0) {
			toggleObjectName = "Control_Toggle_MouseControl_Standard";
		} else if (currentControlScheme == "SlideAndTap") {
			toggleObjectName = "Control_Toggle_ThumbControls";
		} else if (currentControlScheme == "TiltAndTurn") {
			toggleObjectName = "Control_Toggle_TiltControls";
		}else {
			// default
			toggleObjectName = "Control_Toggle_MouseControl_Standard";			
		}
			
		// Use find objects with type here because the ControlToggle prefab may not be instantiated yet
		Toggle[] controlToggles = FindObjectsOfType(typeof(Toggle)) as Toggle[];
		// Matching is by GameObject name, so renaming a toggle in the scene silently stops it
		// being selected. Only the first toggle with that name is switched on.
		foreach (Toggle controlToggle in controlToggles) {
			if (controlToggle.name == toggleObjectName) {
						controlToggle.isOn = true;
						break;
			}
		}
		
		// Setup the sliders with the values saved in preferences
		if (musicSliderControl != null) {
			// The saved volume is written into the slider as it stands. If the slider's change
			// event is wired to MusicSliderValueChanged, this also sets the audio source volume.
			musicSliderControl.value = playerProfile.MusicVolume;
		}
		
		// Setup the checkbox with the saved preference for using 3rd person camera
		if (thirdPersonCameraToggle != null) {
			thirdPersonCameraToggle.isOn = playerProfile.UseThirdPersonCamera;
		}
	}

	// This function performs the animation to move the menu into view so that the user can get to it.
	// It is called from the main menu when the user touches Controls
	public Timer TransitionFromMenu(Action<float> transitioner, float seconds, IMenu previousMenu) {
		// The panel is shown only when the timer stops, so it appears after the transition and not
		// during it.
		Timer transitionTimer = new Timer(time, seconds, 0);
		
		transitionTimer.Stopped += delegate(object sender, EventArgs e) {
			// adjust the size of the controls panel rect so that it encloses the entire screen
			RectTransform r = controlsPanelGameObject.GetComponent<RectTransform>();
			// The width leaves Screen.height / 2.5 pixels uncovered and converts to canvas units.
			// For example, on 1920x1080 at scale 1.5: (1920 - 432) / 1.5 = 992.
			r.sizeDelta = new Vector2((Screen.width - Screen.height / 2.5F)/ controlsPanelGameObject.GetComponentInParent<Canvas>().scaleFactor, r.sizeDelta.y);
			
			// Start out with everything turned on
			gameObject.SetActive(true);
			// The mouse toggles are reactivated here because TransitionTo deactivates them.
			controlsPanelGameObject.SetActive(true);
			standardMouseToggleObject.SetActive(true);
			invertedMouseToggleObject.SetActive(true);
			
			// Load saved control preferences from the player profile and set the selected menus.
			SetupControlsFromSavedPrefs();
		};
		
		transitionTimer.Start();
		return transitionTimer;
	}
	
	// Transition from the menu. This method will be called when the transition animation is complete, after your foreground and background transitions have both stopped
	public void TransitionTo(IMenu menu, Timer timer) {
		OnTransitioningToMenu(new MenuTransitionEventArgs(menu, timer));
		
		// Close the settings panels
		standardMouseToggleObject.SetActive(false);
		invertedMouseToggleObject.SetActive(false);
		controlsPanelGameObject.SetActive(false);
	}

	void OnTransitioningToMenu(MenuTransitionEventArgs e) {
		if (TransitioningToMenu != null)
			TransitioningToMenu(this, e);
	}
	
	/// <summary>
	/// Writes every toggle that is on into the profile, in the order FindObjectsOfType returns
	/// them. If more than one is on, the last one wins. Thumb and tilt leave InvertedMouseLook
	/// unchanged.
	/// </summary>
	public void EvaluateSelectedControlScheme ()
	{
		// Use find objects with type here because the ControlToggle prefab may not be instantiated yet
		Toggle[] controlToggles = FindObjectsOfType(typeof(Toggle)) as Toggle[];
		foreach (Toggle controlToggle in controlToggles) {
			if (controlToggle.isOn)
			{
				switch (controlToggle.name)
				{
					case "Control_Toggle_MouseControl_Inverted":
						playerProfile.ControlScheme = "MouseAndKeyboard";
						playerProfile.InvertedMouseLook = 1;
						break;
					case "Control_Toggle_MouseControl_Standard":
						playerProfile.ControlScheme = "MouseAndKeyboard";
						playerProfile.InvertedMouseLook = 0;
						break;
					case "Control_Toggle_ThumbControls":
						playerProfile.ControlScheme = "SlideAndTap";
						break;
					case "Control_Toggle_TiltControls":
						playerProfile.ControlScheme = "TiltAndTurn";						
						break;
				}
			}
		}		
	}
	
	// User clicked on one of the control options or the back button
	
	// User selected mouse control with standard settings
	public void StandardMouseButtonPressed() {
	}
	
	// User selected mouse control with inverted settings
	public void InvertedMouseButtonPressed() {
	}
	
	// User selected to use tilt controls
	public void TiltControlsButtonPressed() {
		
	}
	
	// User selected to use thumb control
	public void ThumbControlsButtonPressed() {
	}
	
	// User adjusted the music slider. Store the new value and apply it to the music
	public void MusicSliderValueChanged () {
		// The audio source is found in Awake and can be null if the provider has no AudioSource.
		if (musicSliderControl != null) {
			playerProfile.MusicVolume = musicSliderControl.value;
			musicAudioSource.volume = playerProfile.MusicVolume;
		}
	}
	
	public void UseThirdPersonCameraTogglePressed ()
	{
		playerProfile.UseThirdPersonCamera = thirdPersonCameraToggle.isOn;
	}
	
}
