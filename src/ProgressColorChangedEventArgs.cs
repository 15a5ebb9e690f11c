using System;

/// <summary>Provides data for events wherein the color the progress object should have changes.</summary>
public class ProgressColorChangedEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Leaves GameName and Suit null, and ProgressColor at the enum's zero value.
    /// </summary>
    public ProgressColorChangedEventArgs() { }
    
    public ProgressColorChangedEventArgs(MobilitySuit suit, PowerColor color)
    {
        // Both suit and suit.Avatar must be non-null, since the name is read through them.
        GameName = suit.Avatar.GameName;
        Suit = suit;
        ProgressColor = color;
    }
    #endregion Constructors

    #region Properties
    public string GameName { get; set; }
    public MobilitySuit Suit { get; set; }
    public PowerColor ProgressColor { get; set; }
    #endregion Properties
}
