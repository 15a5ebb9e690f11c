using System;

/// <summary>Provides data for events wherein players join this game session.</summary>
public class PlayerJoinedEventArgs : EventArgs
{
    #region Constructors
    public PlayerJoinedEventArgs(Player player, bool isLocalPlayer)
    {
        Player = player;
        IsLocalPlayer = isLocalPlayer;
    }
    #endregion Constructors

    #region Properties
    public Player Player { get; set; }
    /// <summary>
    /// Only this class or a subclass can set it, so handlers cannot flip it.
    /// </summary>
    public bool IsLocalPlayer { get; protected set; }
    #endregion Properties
}
