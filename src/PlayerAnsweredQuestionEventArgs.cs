/*
 * Bundles, for one answer event, who answered, in which section, with which color, whether the
 * answer was right, the points source and the question report.
 */
using System;

/// <summary>Provides data for events concerning player being notified that their question was correct.</summary>
public class PlayerAnsweredQuestionEventArgs : EventArgs
{

    #region Constructors
    /// <summary>
    /// Leaves every property at its type's default value, so SectionIndex is 0 and AnswerIsCorrect
    /// is false.
    /// </summary>
    public PlayerAnsweredQuestionEventArgs() { }
    /// <summary>
    /// The color argument becomes AnswerColor and correct becomes AnswerIsCorrect.
    /// </summary>
    public PlayerAnsweredQuestionEventArgs(Avatar answerer, int sectionIndex, PowerColor color, bool correct, PointsSource source, QuestionReport report)
    {
        Answerer = answerer;
        SectionIndex = sectionIndex;
        AnswerColor = color;
        AnswerIsCorrect = correct;
        PointsSource = source;
        Report = report;
    }
    #endregion

    #region Properties
    public Avatar Answerer { get; set; }
    public int SectionIndex { get; set; }
    public PowerColor AnswerColor { get; set; }
    public bool AnswerIsCorrect { get; set; }
    public PointsSource PointsSource { get; set; }
    public QuestionReport Report { get; set; }
    #endregion Properties
}
