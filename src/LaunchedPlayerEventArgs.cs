using System;
using UnityEngine;

/// <summary>
/// Information about the avatar that is being launched, the suit that is present on it, and the launcher who is doing the launching.
/// </summary>
public class LaunchedPlayerEventArgs : EventArgs {
    /// <summary>
    /// Constructs the event arguments necessary for a player to be launched by another player.
    /// </summary>
    /// <param name="avatar">The avatar that is being launched.</param>
    /// <param name="suit">The suit that the avatar is inheriting from.</param>
    /// <param name="launcher">The launcher that the avatar is being launched by.</param>
    public LaunchedPlayerEventArgs(Avatar avatar, MobilitySuit suit, Launcher launcher) {
        // All three values are stored as given, with no null checks.
        LaunchedAvatar = avatar;
        LaunchedSuit = suit;
        // The setters are public, so handlers can replace any of these values before later
        // subscribers see them.
        Launcher = launcher;
    }
    /// <summary>
    /// Which avatar is being launched.
    /// </summary>
    /// <value>Used to ascertain which avatar to make move.</value>
    public Avatar LaunchedAvatar { get; set; }
    /// <summary>
    /// Which mobility suit the avatar is wearing.
    /// </summary>
    /// <value>Used to inform the CharacterMovement as to which AirRails and Model to call.</value>
    public MobilitySuit LaunchedSuit { get; set; }
    /// <summary>
    /// Which launcher is causing the avatar to move.
    /// </summary>
    /// <value>Used to inform the avatar as to how long the player has been soaring.</value>
    public Launcher Launcher { get; set; }
}
