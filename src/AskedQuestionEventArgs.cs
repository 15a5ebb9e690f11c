/*
 * Event data pairing an avatar with the multiple-choice question it was asked.
 */
using System;
public class AskedQuestionEventArgs : EventArgs
{
    public AskedQuestionEventArgs(Avatar avatar, MultipleChoiceQuestion question)
    {
        Avatar = avatar;
        Question = question;
    }
    
    public Avatar Avatar { get; set; }
    public MultipleChoiceQuestion Question { get; set; }
}
