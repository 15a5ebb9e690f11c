using System;

/// <summary>Provides data for events wherein the camera perspective is changed.</summary>
public class PlayerPerspectiveChangedEventArgs : EventArgs
{
    #region Constructors
    public PlayerPerspectiveChangedEventArgs(PlayerCameraPerspective perspective)
    {
        // Stored as given; only the new perspective is carried, not the previous one.
        Perspective = perspective;
    }
    #endregion Constructors

    #region Properties
    public PlayerCameraPerspective Perspective { get; set; }
    #endregion Properties
}
