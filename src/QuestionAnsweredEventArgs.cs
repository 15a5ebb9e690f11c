using System;

/// <summary>Provides data for events concerning notification of how a question was answered.</summary>
public class QuestionAnsweredEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Leaves AnswerColor at the enum's zero value, AnswerIsCorrect false and Report null.
    /// </summary>
    public QuestionAnsweredEventArgs() { }
    
    public QuestionAnsweredEventArgs(PowerColor color, bool correct, QuestionReport report)
    {
        AnswerColor = color;
        AnswerIsCorrect = correct;
        Report = report;
    }
    #endregion Constructors
    
    #region Properties
    public PowerColor AnswerColor { get; set; }
    public bool AnswerIsCorrect { get; set; }
    public QuestionReport Report { get; set; }
    #endregion Properties
}
