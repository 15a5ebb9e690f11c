/*
 * Event data that bundles a question id, the question itself and the presenter meant to show it.
 */
using System;

public class AskedPlayerQuestionEventArgs : EventArgs {
    public int QuestionId { get; set; }
    public MultipleChoiceQuestion Question { get; set; }
    public QuestionAnswerPresenter Presenter { get; set; }

    public AskedPlayerQuestionEventArgs() {
        // The parameterless form marks an unset question with id -1 and no presenter.
        this.QuestionId = -1;
        this.Question = default(MultipleChoiceQuestion);
        this.Presenter = null;
    }

    public AskedPlayerQuestionEventArgs(int questionId, MultipleChoiceQuestion question, QuestionAnswerPresenter presenter) {
        this.QuestionId = questionId;
        this.Question = question;
        this.Presenter = presenter;
    }
}
