/*
 * Switches the player between full screen and a fixed-size window, and keeps the window at the
 * size captured in Awake. Mode reads the current state from Screen.fullScreen and calls
 * ResizeScreen only when the other state is requested. LateUpdate shows the full-screen button
 * only while windowed with AllowAspectRatioChange set, and resizes the window back whenever its
 * dimensions drift. Under the same flag, Escape leaves full screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenManager : MonoBehaviour
{
    [SerializeField]
    private GameObject fullScreenButtonGameObject;
    [SerializeField]
    private Button fullScreenButton;
    [SerializeField]
    private int defaultWidth;
    [SerializeField]
    private int defaultHeight;
    
    public bool AllowAspectRatioChange
    {
        get;
        set;
    }

    public ScreenMode Mode
    {
        get
        {
            return 
                Screen.fullScreen ? 
                    ScreenMode.FullScreen :
                    ScreenMode.Windowed;
        }
        set
        {
            // A request for the mode already in effect is ignored, so assigning the same value
            // again causes no resolution change.
            if
            (
                Screen.fullScreen && value.IsWindowed() ||
                (
                    !Screen.fullScreen && value.IsFullScreen()
                )
            )
            {
                ResizeScreen(value);
            }
        }
    }

    private Resolution defaultSize;
    private Resolution windowedSize;

    private void Awake()
    {
        defaultSize = new Resolution();
        defaultSize.width = defaultWidth;
        defaultSize.height = defaultHeight;

        windowedSize = new Resolution();
        // Starting in full screen gives no window size to keep, so the serialized defaults are
        // used; otherwise the current window dimensions become the size that LateUpdate enforces.
        windowedSize.width = Screen.fullScreen ? defaultSize.width : Screen.width;
        windowedSize.height = Screen.fullScreen ? defaultSize.height : Screen.height;
    }

    private void LateUpdate()
    {
        // Hide full-screen button if required from code
        if (AllowAspectRatioChange && Mode.IsWindowed())
        {
            if (!fullScreenButtonGameObject.activeSelf)
            {
                fullScreenButtonGameObject.SetActive(true);
            }
        }
        else
        {
            if (fullScreenButtonGameObject.activeSelf)
            {
                fullScreenButtonGameObject.SetActive(false);
            }
        }

        if (Mode.IsWindowed())
        {
            // Prevent screen got stretch
            if 
            (
                Screen.width != windowedSize.width ||
                Screen.height != windowedSize.height
            )
            {
                // windowedSize is set only in Awake, so any user resize of the window is undone on
                // the next frame.
                ResizeScreen(ScreenMode.Windowed);
            }
        }

        if (Mode.IsFullScreen() && Input.GetKeyDown(KeyCode.Escape) && AllowAspectRatioChange)
        {
            Mode = ScreenMode.Windowed;
        }
    }

    public void FullScreenButtonPressed()
    {
        Mode = ScreenMode.FullScreen;
    }

    private void ResizeScreen(ScreenMode mode)
    {
        switch (mode)
        {
            case ScreenMode.FullScreen:
                {
                    // Full screen uses the display's current resolution rather than windowedSize.
                    Screen.SetResolution
                    (
                        Screen.currentResolution.width,
                        Screen.currentResolution.height,
                        true
                    );
                }
                break;
            case ScreenMode.Windowed:
                {
                    Screen.SetResolution(windowedSize.width,
                                         windowedSize.height, false);
                }
                break;
        }
    }
}
