/*
 * Holds a player's name, avatar, score and optional team. Whether the player is connected and
 * whether they have a team are derived from Avatar and TeamName rather than stored.
 */
using UnityEngine;

public class Player
{
  public Player(string name, Avatar avatar, string teamName = null)
  {
    Name = name;
    Avatar = avatar;
    Score = 0;
    TeamName = teamName;
  }

  public Player(string name, Avatar avatar, int score, string teamName = null)
  {
    Name = name;
    Avatar = avatar;
    Score = score;
    TeamName = teamName;
  }

  public string Name { get; protected set; }

  public Avatar Avatar { get; set; }

  public int Score { get; set; }

  public string TeamName { get; set; }

  public bool HasTeam
  {
    // A null or empty team name both count as having no team.
    get { return !string.IsNullOrEmpty(TeamName); }
  }

  public bool IsConnected
  {
    // A player whose Avatar is null counts as disconnected.
    get { return Avatar != null; }
  }

  public override string ToString()
  {
    return $"[Player: Name={Name}, Avatar={Avatar}, Score={Score}, TeamName={TeamName}, HasTeam={HasTeam}, IsConnected={IsConnected}]";
  }
}
