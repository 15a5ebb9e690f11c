/// <summary>
/// Interaction phases Began, Moved, Still, Ended take values zero through three.
/// </summary>
public enum InteractionPhase { Began, Moved, Still, Ended }
