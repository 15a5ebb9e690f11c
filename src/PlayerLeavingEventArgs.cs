using System;

/// <summary>Provides data for events wherein this session player is leaving.</summary>
public class PlayerLeavingEventArgs : EventArgs
{
    #region Constructors
    public PlayerLeavingEventArgs(Player player)
    {
        // Player is stored as given; null is not rejected.
        Player = player;
    }
    #endregion Constructors

    #region Properties
    public Player Player { get; set; }
    #endregion Properties
}
