using System;

/// <summary>Provides data for events concerning a scrolling transition within or from a menu.</summary>
public class MenuTransitionEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Leaves Menu and TransitionTimer null, for callers that fill them in through the setters.
    /// </summary>
    public MenuTransitionEventArgs() { }

    public MenuTransitionEventArgs(IMenu menu, Timer transitionTimer)
    {
        Menu = menu;
        TransitionTimer = transitionTimer;
    }
    #endregion Constructors

    #region Properties
    public IMenu Menu { get; set; }
    public Timer TransitionTimer { get; set; }
    #endregion Properties
}
