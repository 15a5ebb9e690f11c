/*
 * Carries the suit, the landing and its color for a landing event.
 */
using System;

/// <summary>Provides data for events related to the landing of power.</summary>
public class PlayerLandedEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Sets null references and PowerColor.None explicitly, so handlers can test LandingColor
    /// against None to spot an empty instance.
    /// </summary>
    public PlayerLandedEventArgs()
    {
        Suit = null;
        Landing = null;
        LandingColor = PowerColor.None;
    }
    
    public PlayerLandedEventArgs(MobilitySuit suit, JetPackSectionLanding landing, PowerColor color)
    {
        Suit = suit;
        Landing = landing;
        LandingColor = color;
    }
    #endregion Constructors

    #region Properties
    public MobilitySuit Suit { get; set; }
    public JetPackSectionLanding Landing { get; set; }
    public PowerColor LandingColor { get; set; }
    #endregion Properties
}
