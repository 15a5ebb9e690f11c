/// <summary>
/// Ways a game can start; Immediate is zero, the default value.
/// </summary>
public enum GameStartMode { Immediate, PlayerCountThreshold, PlayerControl }
