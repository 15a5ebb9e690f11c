/// <summary>
/// The status of a game room as the game service lists it: rooms below InProgress can still be
/// joined.
/// </summary>
public static class GameRoomStatus
{
	public const int InProgress = 2;
}
