using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets a <see cref="Text"/> component's <see cref="Text.text"/> value
/// upon initialization, displaying the application version information
/// with a formatting string.
/// </summary>
[RequireComponent(typeof(Text))]
public class VersionText : MonoBehaviour
{
    /// <summary>
    /// A formatting string for application version information.
    /// </summary>
    /// <remarks>
    /// Initialized with value "Version {0}" by default.
    /// </remarks>
    [SerializeField]
    private string versionFormat;

    /// <summary>
    /// Runs when the component is added or reset in the editor, supplying the default format.
    /// </summary>
    private void Reset()
    {
        versionFormat = "Version {0}";
    }

    private void Awake()
    {
        // Set once at startup; versionFormat needs a {0} placeholder to show the version.
        GetComponent<Text>().text = string.Format(versionFormat, Application.version);
    }
}
