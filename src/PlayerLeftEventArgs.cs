using System;

/// <summary>Provides data for events wherein players exit this game session.</summary>
public class PlayerLeftEventArgs : EventArgs
{
    #region Constructors
    public PlayerLeftEventArgs(Player player)
    {
        // Player is stored as given; null is not rejected here either.
        Player = player;
    }
    #endregion Constructors

    #region Properties
    public Player Player { get; set; }
    #endregion Properties
}
