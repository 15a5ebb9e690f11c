/*
 * Event data for a ring hit: the ball's PowerColor and whether the answer was correct, defaulting
 * to None and false.
 */
using System;

public class HitRingEventArgs : EventArgs {
    public PowerColor BallColor { get; set; }
    public bool AnswerIsCorrect { get; set; }

    public HitRingEventArgs() {
        this.BallColor = PowerColor.None;
        this.AnswerIsCorrect = false;
    }

    public HitRingEventArgs(PowerColor color, bool correct) {
        this.BallColor = color;
        this.AnswerIsCorrect = correct;
    }
}
