/*
 * Event data naming the match phase that ended and the one that began, both given together to the
 * constructor.
 */
using System;

public class MatchPhaseChangedEventArgs : EventArgs {
    public MatchPhase PhaseEnded { get; set; }
    public MatchPhase PhaseBegan { get; set; }

    public MatchPhaseChangedEventArgs(MatchPhase phaseEnded, MatchPhase phaseBegan) {
        this.PhaseEnded = phaseEnded;
        this.PhaseBegan = phaseBegan;
    }
}
