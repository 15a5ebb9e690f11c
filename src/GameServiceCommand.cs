/// <summary>
/// Service commands carry explicit sparse integer codes, from VersionCheck=10 up to
/// EndGameRoom=8033.
/// </summary>
public enum GameServiceCommand {
	VersionCheck = 10,
	CreatePlayer = 20,
	UpdatePlayer = 22,
	SendPassword = 30,
	ValidatePlayer = 40,
	SendGameReport = 118,
	UpdateGameServer = 8020,
	SelectAllGameServers = 8030,
	SelectSomeGameServers = 8031,
	CreateGameRoom = 8032,
	EndGameRoom = 8033,
}
