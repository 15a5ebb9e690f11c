/*
 * Reports one completed lap with the game name, lap counts, race position and score. It has no
 * parameterless constructor.
 */
using System;

/// <summary>Provides data for events for completion of a lap in a course.</summary>
public class PlayerCompletedLapEventArgs : EventArgs
{
    #region Constructors
    public PlayerCompletedLapEventArgs(string gameName, int lapsCompleted, int lapsRequired, int position, int score)
    {
        GameName = gameName;
        LapsCompleted = lapsCompleted;
        LapsRequired = lapsRequired;
        Position = position;
        Score = score;
    }
    #endregion Constructors

    #region Properties
    public string GameName { get; set; }
    public int LapsCompleted { get; set; }
    public int LapsRequired { get; set; }
    /// <summary>
    /// Computed on each read rather than stored. With 3 completed of 3 required it is true, and it
    /// stays true if completed exceeds required.
    /// </summary>
    public bool PlayerFinishedRace { get { return LapsCompleted >= LapsRequired; } }
    public int Position { get; set; }
    public int Score { get; set; }
    #endregion Properties
}
