/// <summary>
/// Reverse movement modes; NormalTurn is zero, then InverseTurn, NoTurn, Strafe.
/// </summary>
public enum ReverseMovementMode { NormalTurn, InverseTurn, NoTurn, Strafe }
