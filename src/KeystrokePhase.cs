/// <summary>
/// Phases that a user input keystroke can go through.
/// </summary>
public enum KeystrokePhase { Unpressed, Pressed, Held, Released };
