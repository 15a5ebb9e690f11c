/// <summary>
/// Whether a match is played every player for themselves or in teams; stored as its int value.
/// </summary>
public enum MatchTeams { FreeForAll, TeamBased }
