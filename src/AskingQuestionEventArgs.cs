/*
 * Event data pairing an avatar with a remote multiple-choice question; both properties stay
 * publicly settable.
 */
using System;

public class AskingQuestionEventArgs : EventArgs
{
    public AskingQuestionEventArgs(Avatar avatar, RemoteMultipleChoiceQuestion question)
    {
        Avatar = avatar;
        Question = question;
    }
    
    public Avatar Avatar { get; set; }
    public RemoteMultipleChoiceQuestion Question { get; set; }
}
