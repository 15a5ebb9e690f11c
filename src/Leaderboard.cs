/*
 * Keeps the leaderboard rows in step with a client-side match. Awake waits for the match from
 * MatchProvider and, on clients only, subscribes to join, score, team-change and leave events,
 * most of which rebuild every row through UpdatePlayerEntries. That method fills player rows in
 * the order GetPlayerScores returns them, so the first score gets slot 0 and rank 1, then fills
 * team rows the same way from GetTeamScores. Team colours are looked up by a name's position in
 * teamNames, so teamNames and teamColors must list teams in the same order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Leaderboard : MonoBehaviour
{
	#region Inspector Fields
	[SerializeField]
	LeaderboardPlayerEntry[]	playerEntries;
	[SerializeField]
	LeaderboardTeamEntry[]		teamEntries;
	[SerializeField]
	Sprite						disconnectedPortraitSprite;
	[SerializeField]
	Sprite						disconnectedSuitSprite;
	[SerializeField]
	GameObject					secondRowPlayerPanelGameObject;
	[SerializeField]
	GameObject					teamPanelGameObject;
	[SerializeField]
	string[]					teamNames;
	[SerializeField]
	Color[]						teamColors;
	[SerializeField]
	Color						noTeamColor;
	#endregion


	VelocityMatch				match;
	string						localPlayerName;


	#region Lifecycle Management
	void Awake()
	{
		// Get access to the match and register for match events.
		FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>((providedMatch) =>
		{
			match = providedMatch;
			if (!match.isClient)
				return;

			// Register for match events.
			match.PlayerJoined += (sender, e) =>
			{
				// Stored so UpdatePlayerEntries can colour the local player's row cyan.
				if (e.IsLocalPlayer)
					localPlayerName = e.Player.Name;
				this.AfterFrame(UpdatePlayerEntries);
			};
			match.PlayerScored += (sender, e) => UpdatePlayerEntries();
			match.PlayerTeamChanged += (teamChangedSender, teamChangedArgs) =>
			{
				// Update team colors.
				foreach (var playerEntry in playerEntries)
				{
					// Rows with a blank name hold no player, since Clear leaves the name empty.
					if (string.IsNullOrEmpty(playerEntry.GameName))
						continue;

					var player	= match.PlayersByName[playerEntry.GameName];
					var teamName	= player.TeamName;
					// A player with no team keeps whatever background the row already had.
					if (!string.IsNullOrEmpty(teamName))
						playerEntry.BackgroundColor = teamColors[teamNames.IndexOf(teamName)];
				}
			};
			match.PlayerLeft += (sender, e) => UpdatePlayerEntries();
		});
	}
	#endregion

	void UpdatePlayerEntries()
	{
		// Show 2nd row player entry panel if necessary.
		secondRowPlayerPanelGameObject.SetActive(match.PlayerCapacity > 8);

		// Show team panel if necessary.
		teamPanelGameObject.SetActive(match.TeamCount > 0);

		// Update the player entries.
		var playerIndex	= 0;
		foreach (var scoreEntry in match.GetPlayerScores())
		{
			var playerEntry	= playerEntries[playerIndex];

			// These texts are only written when the value differs from what is already shown.
			if (playerEntry.GameName != scoreEntry.Key)
				playerEntry.GameName = scoreEntry.Key;

			if (playerEntry.Score != scoreEntry.Value)
				playerEntry.Score = scoreEntry.Value;

			if (playerEntry.Rank != playerIndex + 1)
				playerEntry.Rank = playerIndex + 1;

			// Only the local player gets a highlight.
			playerEntry.TextColor = scoreEntry.Key == localPlayerName ?
				Color.cyan : Color.white;

			// Score keys are player names, so the same key finds the player record.
			var player		= match.PlayersByName[scoreEntry.Key];
			// Disconnected players lose their team colour, portrait and suit; a player on no team
			// has no team colour.
			playerEntry.BackgroundColor = player.IsConnected && match.TeamCount > 0 && !string.IsNullOrEmpty(player.Avatar.TeamName) ?
				teamColors[teamNames.IndexOf(player.Avatar.TeamName)] : noTeamColor;
			playerEntry.SetPortrait(player.IsConnected && player.Avatar.Appearance != null ?
				player.Avatar.Appearance.LayeredPortraitTextures : new [] { disconnectedPortraitSprite });
			playerEntry.Suit = player.IsConnected && player.Avatar.Appearance != null ?
				player.Avatar.Appearance.SuitTexture : disconnectedSuitSprite;

			++playerIndex;
		}


		if (match.HasTeams)
		{
			var teamIndex	= 0;
			foreach (var teamScoreEntry in match.GetTeamScores())
			{
				var teamEntry = teamEntries[teamIndex];

				if (teamEntry.TeamName != teamScoreEntry.Key)
					teamEntry.TeamName = teamScoreEntry.Key;

				if (teamEntry.Score != teamScoreEntry.Value)
					teamEntry.Score = teamScoreEntry.Value;

				// With teamNames {"Red", "Blue"}, a "Blue" entry takes teamColors[1].
				teamEntry.BackgroundColor = teamColors[teamNames.IndexOf(teamScoreEntry.Key)];

				++teamIndex;
			}
		}
	}
}
