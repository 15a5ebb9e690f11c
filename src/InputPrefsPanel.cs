using UnityEngine;

/// <summary>
/// IMGUI selector that writes the chosen control scheme to PlayerPrefs under "VL_ControlScheme".
/// </summary>
public class InputPrefsPanel : MonoBehaviour
{
    Rect inputPrefsPanelArea;
    public GUISkin inputPrefsGUISkin;
    /// <summary>
    /// -1 means nothing is selected, which is kept when the saved value is missing or unrecognised.
    /// </summary>
    int inputPrefsInt = -1;  
    string[] inputPrefsStrings = new string[]{
		"Use mouse and keyboard",
		"Use tilt and turn",
		"Use slide and tap",
    };

    string savedInputPrefs = string.Empty;
    
    // Use this for initialization
    void Start () {
        //get the area where we are going to put the input options
        inputPrefsPanelArea = new Rect(Screen.width/2 - 100, Screen.height/2 - 150, 300, 300);

        //set the currently selected input prefs based on what is saved in PlayerPrefs
        savedInputPrefs = PlayerPrefs.GetString("VL_ControlScheme");
        
        switch ( savedInputPrefs )
        {
            case "MouseAndKeyboard":  
                inputPrefsInt = 0;
                break;
            case "TiltAndTurn":
                inputPrefsInt = 1;
                break;
            case "SlideAndTap":
                inputPrefsInt = 2;
                break;
        }
    }
    
	void OnGUI () {
        
        GUI.skin = inputPrefsGUISkin;
		
        inputPrefsInt = GUI.SelectionGrid(inputPrefsPanelArea, inputPrefsInt, inputPrefsStrings, 1 );
		
		// Runs on every OnGUI call, so the current selection is written to PlayerPrefs repeatedly,
		// not only when it changes. Nothing is written while the value is -1.
		switch ( inputPrefsInt )
		{
			case 0:
				PlayerPrefs.SetString("VL_ControlScheme", "MouseAndKeyboard");
				break;
            case 1:
				PlayerPrefs.SetString("VL_ControlScheme", "TiltAndTurn");
				break;
            case 2:
				PlayerPrefs.SetString("VL_ControlScheme", "SlideAndTap");
				break;
		}
	}
}
