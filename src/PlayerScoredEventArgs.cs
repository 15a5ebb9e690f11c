/*
 * Carries one scoring event: the points earned, the running score, their source and the list of
 * per-answer points.
 */
using System;
using System.Collections.Generic;

/// <summary>Provides data for events wherein a player scores points.</summary>
public class PlayerScoredEventArgs : EventArgs
{
    #region Constructors
    public PlayerScoredEventArgs(string gameName, PointsSource source, int pointsEarned, int score, List<int> answerPointsHistory)
    {
        GameName = gameName;
        Source = source;
        PointsEarned = pointsEarned;
        Score = score;
        // The list reference is stored as given, so later changes to the caller's list show
        // through here.
        AnswerPointsHistory = answerPointsHistory;
    }
    #endregion Constructors

    #region Properties
    public string GameName { get; set; }
    public PointsSource Source { get; set; }
    public int PointsEarned { get; set; }
    public int Score { get; set; }
    public List<int> AnswerPointsHistory { get; set; }
    #endregion Properties

    /// <summary>
    /// Joins the history with hyphens, so a list of 10, 20, 5 prints as 10-20-5. A null list prints
    /// (empty), while an empty list prints nothing after the equals sign.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[PlayerScoredEventArgs: GameName={0}, Source={1}, PointsEarned={2}, Score={3}, AnswerPointsHistory={4}]", GameName, Source, PointsEarned, Score, AnswerPointsHistory == null ? "(empty)" : AnswerPointsHistory.JoinWith("-"));
    }

}
