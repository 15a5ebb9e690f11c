/*
 * Event data carrying the selected curriculum, which is null when built with the parameterless
 * constructor.
 */
using System;

public class CurriculumSelectedEventArgs : EventArgs {
    public Curriculum Curriculum { get; set; }

    public CurriculumSelectedEventArgs() {
        this.Curriculum = null;
    }

    public CurriculumSelectedEventArgs(Curriculum curriculum) {
        this.Curriculum = curriculum;
    }
}
