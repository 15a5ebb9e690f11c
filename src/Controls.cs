/// <summary>
/// The control scheme that drives the local player. MouseAndKeyboard, TiltAndTurn and SlideAndTap
/// are named after the ids PlayerProfile.ControlScheme and InputPrefsPanel store, and numbered in
/// InputPrefsPanel's order (0, 1, 2). Default is the scheme used when no id or an unknown one is
/// stored: VelocityClient then drives with the DualFieldControlScheme, so Default is SlideAndTap
/// itself and the tutorial teaches it the thumb lessons. Automatic has no lessons of its own; the
/// tutorial gives it the keyboard ones.
/// </summary>
public enum Controls { MouseAndKeyboard, TiltAndTurn, SlideAndTap, Automatic, Default = SlideAndTap }
