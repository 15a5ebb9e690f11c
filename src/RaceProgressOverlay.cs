/*
 * Shows each player as a pooled token positioned each frame from its avatar's world position, plus
 * the local player's race position and lap text. Tokens already in the scene seed the pool. The
 * pool's resetter and preparer keep activeTokens in step with fetched tokens, and tokensByPlayer
 * maps players to them. Match events drive fetching and releasing: join, score, lap, leave and
 * end. LateUpdate stops moving tokens once the match ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// A minimap-like overlay that shows the positions of all of the players followed by a Ready button to leave
/// the race and a results button when the race is complete.
/// </summary>
public class RaceProgressOverlay : MonoBehaviour
{
	[SerializeField]
	private Transform playerTokenParent;

	[SerializeField]
	private Text lapText;

	[SerializeField]
	private Text positionText;

	[SerializeField]
	private Vector2 centerOffset;

	[SerializeField]
	private float scale;

	private Pool<PlayerToken> playerTokenPool;
	private Dictionary<Player, PlayerToken> tokensByPlayer;
	private List<PlayerToken> activeTokens;
	private bool isShown = true;

    /// <summary>
    /// Indexed by race position from 0 (unranked) to 16, matching the pool capacity of 16.
    /// </summary>
    private static string[] OrdinalText = new string[]
    {
	    "0th",
	    "1st",
	    "2nd",
	    "3rd",
	    "4th",
	    "5th",
	    "6th",
	    "7th",
	    "8th",
	    "9th",
	    "10th",
	    "11th",
	    "12th",
	    "13th",
	    "14th",
	    "15th",
	    "16th"
	};

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor, giving these defaults.
	/// </summary>
	private void Reset()
	{
		centerOffset = Vector2.zero;
		scale = 1f;
	}

	private void Awake()
	{
		tokensByPlayer = new Dictionary<Player, PlayerToken>(16);
		activeTokens = new List<PlayerToken>(16);
		// No tokens are created here: the acquirer throws, and the pool is filled by releasing the
		// scene's child tokens below.
		playerTokenPool = new Pool<PlayerToken>(
			acquirer: () => { throw new InvalidOperationException(); }, // Tokens are already part of the scene in overlay.
			resetter: token =>
			{
				token.Clear();
				activeTokens.Remove(token);
			},
			preparer: token =>
			{
				activeTokens.Add(token);
			},
			capacity: 16
		);

		if (playerTokenParent != null)
		{
			var tokens = playerTokenParent.GetComponentsInChildren<PlayerToken>();

			foreach (var token in tokens)
			{
				playerTokenPool.Release(token);
			}
		}

		FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(match =>
		{

			var profile = FindObjectOfType<PlayerProfile>();
			match.PlayerJoined += (sender, e) =>
			{
				var configuredTokens = new List<PlayerToken>(16);

				// When the local player joins, every held token is released and one is fetched for
				// each player already in the match, so joins raised earlier are rebuilt.
				if (e.IsLocalPlayer)
				{
					// On a host the server raised these players' joins already: their tokens are set anew.
					foreach (var heldToken in tokensByPlayer.Values)
						playerTokenPool.Release(heldToken);
					tokensByPlayer.Clear();

					// Process existing players first.
					foreach (Player existingPlayer in match.PlayersByName.Values)
					{
						var token = playerTokenPool.Fetch();
						token.Represent(existingPlayer.Avatar);
						tokensByPlayer.Add(existingPlayer, token);
						configuredTokens.Add(token);
					}
				}
				else
				{
					var token = playerTokenPool.Fetch();
					token.Represent(e.Player.Avatar);
					tokensByPlayer.Add(e.Player, token);
					configuredTokens.Add(token);
				}

				// Position is the player's index in the score order plus one. It becomes 0 if the
				// player is absent or has no positive score. For example, with names [A, B], B
				// scoring 5 gets 2, and B scoring 0 gets 0.
				var names = match.GetPlayerScores().Select(pair => pair.Key).ToList();

				foreach (var token in configuredTokens)
				{
					int position = names.IndexOf(token.RepresentedAvatar.GameName) + 1;
					token.Position = position > 0 && (match.GetPlayerScore(token.RepresentedAvatar.GameName) ?? 0) > 0 ? position : 0;

					if (token.RepresentsLocalPlayer)
					{
						positionText.text = OrdinalText[position];
					}
				}

			};

			match.PlayerScored += (sender, e) =>
			{
				// Positions are recomputed only during Play or PlayFinishing.
				if (match.Phase == MatchPhase.Play || match.Phase == MatchPhase.PlayFinishing)
				{
					var names = match.GetPlayerScores().Select(pair => pair.Key).ToList();

					foreach (var token in activeTokens)
					{
						int position = names.IndexOf(token.RepresentedAvatar.GameName) + 1;
						token.Position = position > 0 && (match.GetPlayerScore(token.RepresentedAvatar.GameName) ?? 0) > 0 ? position : 0;

						if (token.RepresentsLocalPlayer)
						{
							positionText.text = OrdinalText[position];
						}
					}
				}
			};

			match.PlayerCompletedLap += (sender, e) =>
			{
				if (e.GameName == profile.GameName)
				{
					// The lap shown is the next lap: after 1 completed lap it reads "Lap 2".
					lapText.text = e.PlayerFinishedRace ? "Finished" : $"Lap {e.LapsCompleted + 1}";
				}
			};

			match.PlayerLeft += (sender, e) =>
			{
				if (tokensByPlayer.TryGetValue(e.Player, out PlayerToken token))
				{
					// The token is released before its map entry is removed; the resetter also
					// drops it from activeTokens.
					playerTokenPool.Release(token);
					tokensByPlayer.Remove(e.Player);
				}
			};

			match.MatchEnded += (sender, e) =>
			{
				// Stops LateUpdate from repositioning tokens after the match ends.
				isShown = false;
				playerTokenParent.gameObject.SetActive(false);
			};
		});

		// Initialize position display and lap display.
		positionText.text = string.Empty;
		// Runs during Awake whether or not the match callback has fired yet.
		lapText.text = "Lap 1";
		isShown = true;
    }

	private void LateUpdate()
	{
		if (isShown)
		{
			// Keep each token at its avatar's position on the overlay.
			foreach (var token in activeTokens)
			{
				if (token.RepresentedAvatar != null) 
				{
					// Places the token at the avatar's position without its Y component,
					// multiplied by scale and shifted by centerOffset, with Z forced to 0.
					token.transform.localPosition = (scale * token.RepresentedAvatar.transform.position.WithoutY() + centerOffset).WithZ(0f);
				}
			}
		}
	}
}
