/*
 * Holds a team's name, its player names and a score, and prints all three on one line with the
 * names joined by commas.
 */
using System;
using System.Collections.Generic;

public class Team {

    public Team(string name)
    {
        this.Name = name;
        // 4 is only the starting capacity; the list still grows past it.
        this.PlayerNames = new List<string>(4);
        this.Score = 0;
    }

    public Team(string name, IEnumerable<string> playerNames, int score = 0)
    {
        this.Name = name;
        // Copies the sequence into a new list, so later changes to the source don't reach the
        // team.
        this.PlayerNames = new List<string>(playerNames);
        this.Score = score;
    }

    public string Name { get; protected set; }
    public List<string> PlayerNames { get; set; }
    public int Score { get; set; }

    public override String ToString()
    {
        return String.Format("[Team: Name={0}, PlayerNames=({1}), Score={2}]",
            Name, PlayerNames.JoinWith(", "), Score);
    }
}
