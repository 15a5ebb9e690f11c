/// <summary>
/// Shared values of the game rooms as the game service lists them.
/// </summary>
public static class VisorData
{
    /// <summary>
    /// The values of <see cref="GameRoom.roomType"/>: a room's game mode, kept as the int the service
    /// sends.
    /// </summary>
    public static class GameModeType
    {
        /// <summary>
        /// Capture the flag: the team-based mode, written by the server as room type 1
        /// (VelocityServer) and read as a team match for any type above 0 (Match.HasTeams).
        /// </summary>
        public const int CTF = 1;
    }
}
