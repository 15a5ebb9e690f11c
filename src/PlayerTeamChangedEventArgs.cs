using System;

/// <summary>Provides data for events wherein a player changes from one team to another.</summary>
public class PlayerTeamChangedEventArgs : EventArgs
{
    #region Constructors
    public PlayerTeamChangedEventArgs(Player player, Team teamLeft, Team teamJoined)
    {
        // Both teams are stored as given; nothing checks that they differ or that either is
        // non-null.
        Player = player;
        TeamLeft = teamLeft;
        TeamJoined = teamJoined;
    }
    #endregion Constructors

    #region Properties
    public Player Player { get; set; }
    public Team TeamLeft { get; set; }
    public Team TeamJoined { get; set; }
    #endregion Properties
}
