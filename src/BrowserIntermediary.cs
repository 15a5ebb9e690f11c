/*
 * Exposes browser-related events and a static full-screen flag, with the first instance to wake
 * published as a shared static reference.
 */
using System;
using UnityEngine;

public class BrowserIntermediary : MonoBehaviour
{
    public static BrowserIntermediary browserIntermediary;

    public event EventHandler<ExternalCursorLockChangedEventArgs> ExternalCursorLockChanged;
    public event EventHandler<BrowserAuthenticatedEventArgs> BrowserAuthenticated;

    public static bool BrowserAllowsFullScreen { get; protected set; }

    private void Awake()
    {
        // Later instances do not replace the first, so the static reference keeps pointing at it.
        if(browserIntermediary == null)
        {
            browserIntermediary = this;
        }
    }
    #region Methods

    /// <summary>
    /// Raises the event only when at least one handler is attached.
    /// </summary>
    private void OnBrowserAuthenticated(BrowserAuthenticatedEventArgs e)
    {
        if (BrowserAuthenticated != null)
        {
            BrowserAuthenticated(this, e);
        }
    }

    private void OnExternalCursorLockChanged(ExternalCursorLockChangedEventArgs e)
    {
        if (ExternalCursorLockChanged != null)
        {
            ExternalCursorLockChanged(this, e);
        }
    }
    #endregion
}
