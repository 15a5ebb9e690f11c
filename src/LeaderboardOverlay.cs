using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// End-of-match overlay. The next-match button stays visible only while the rematch server is
/// listed with status below 2 and a free player slot.
/// </summary>
public class LeaderboardOverlay : MonoBehaviour
{
	public bool					IsShown { get; protected set; }
	HUD							hud;
	Requisition					requiredCursor;
	Timer						nextMatchButtonVisibilityTimer;
	VelocityService				service;
	VelocityMatch				match;
	Button						backToMainMenuButton;

	#region Inspector Fields
	[SerializeField]
	GameObject					leaderboardPanelGameObject;
	[SerializeField]
	GameObject					backToMainMenuButtonGameObject;
	[SerializeField]
	Button						continueToNextMatchButton;
	#endregion

	#region Lifecycle Management
	void Awake()
	{
		// Get current HUD.
		hud	= GameObject.FindWithTag("HUD").GetComponent<HUD>();

		// Get service.
		service = FindObjectOfType<VelocityService>();

		// Get match.
		FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>((m) => match = m);

		// Enable back to main menu button if present.
		backToMainMenuButton = backToMainMenuButtonGameObject.GetComponent<Button>();
		// Null when the GameObject carries no Button, hence the null checks throughout.
		if (backToMainMenuButton != null)
			backToMainMenuButton.interactable = true;

		// Drives the rematch polling loop in Show. Clearing it stops further polls.
		nextMatchButtonVisibilityTimer = new Timer(FindObjectOfType<TimeProvider>(), 1f);
	}
	#endregion

	public void LoadMainMenu()
	{
		// Disable back to main menu button if present and (re)set it's caption.
		if (backToMainMenuButton != null)
		{
			backToMainMenuButton.interactable = false;

			var backToMainMenuButtonText = backToMainMenuButton.GetComponentInChildren<Text>();
			backToMainMenuButtonText.text = "Loading main menu.  Please wait...";
		}

		// Also disable continueToNextMatchButton if present - just in case...
		if (continueToNextMatchButton != null)
			continueToNextMatchButton.gameObject.SetActive(false);

		// No longer need to coordinate making continueToNextMatchButton visible.
		nextMatchButtonVisibilityTimer.Clear();

		// The timer is cleared first so no further rematch request is issued from the Stopped
		// handler.
		SceneManager.LoadScene("Main Menu");
	}

	public void LoadNextMatch()
	{
		// Disable back to main menu button if present.
		if (backToMainMenuButton != null)
			backToMainMenuButton.gameObject.SetActive(false);

		// Disable continue to next match button if present and (re)set it's caption.
		if (continueToNextMatchButton != null)
		{
			continueToNextMatchButton.interactable = false;

			var continueToNextMatchButtonText = continueToNextMatchButton.GetComponentInChildren<Text>();
			continueToNextMatchButtonText.text = "Joining next match.  Please wait...";
		}

		// No longer need to coordinate making continueToNextMatchButton visible.
		nextMatchButtonVisibilityTimer.Clear();

		// Handed to the next scene through StateStore. The reader must use these exact keys.
		StateStore.Set("Join Host", match.RematchIpAddress);
		StateStore.Set("Join Port", match.RematchPort);
		SceneManager.LoadScene("Space Arena Client");
	}

	public void Show(bool withButton)
	{
		leaderboardPanelGameObject.SetActive(true);
		backToMainMenuButtonGameObject.SetActive(withButton);

		// Polling only starts once the match is over and a rematch is expected.
		if (match != null && match.Phase == MatchPhase.Over && match.ExpectsRematch)
		{
			// Wait until a rematch address and port are available and then begin checking
			// whether we can connect to the rematch server...
			this.After(StartCoroutine(new WaitUntil(() =>
				!string.IsNullOrEmpty(match.RematchIpAddress) && match.RematchPort > 0)), () =>
			{
				continueToNextMatchButton.gameObject.SetActive(true);

				// The first successful reply matches the rematch by room name, external address
				// and port and records its id. Later replies only check that id.
				int? rematchId = null; // Will be set once match is found.
				// A second Show drops the polling handler of the first, so each stop polls once.
				nextMatchButtonVisibilityTimer.Clear();
				nextMatchButtonVisibilityTimer.Stopped += (sender, e) =>
				{
					service.RequestGameServers(match.LocalPlayer.Name, VelocityClient.Version,
						(matchCount, matches) =>
					{
						// The timer is restarted after every reply, so polling continues until the
						// rematch drops out or Clear is called.
						if (!rematchId.HasValue)
						{
							// Using the external address as it can be more easily
							// correlated with the address we saw before.  However, either
							// of the address fields should work as they're both unique.
							var rematch = matches.FirstOrDefault(m =>
								m.roomName	== match.GameRoom.roomName &&
								m.externalAddress == match.RematchIpAddress &&
								m.port	== match.RematchPort);
							if (rematch != null)
								rematchId = rematch.gameRoomId;

							// Keep checking whether the rematch can be validated.
							nextMatchButtonVisibilityTimer.StartOver();
						}
						else
						{
							// Hopefully our rematch server is still in the list...
							if (matches.Any(m =>
								m.gameRoomId	== rematchId.Value &&
								m.status		< GameRoomStatus.InProgress &&
								m.playerCount	< m.maxPlayers))
							{
								// Keep checking whether the rematch can be validated.
								nextMatchButtonVisibilityTimer.StartOver();
							}
							else
							{
								// If not, hide the buttons.
								continueToNextMatchButton.gameObject.SetActive(false);
							}
						}
					}, errorMessage =>
					{
						// Keep checking whether the rematch can be validated.
						nextMatchButtonVisibilityTimer.StartOver();
					});
				};
				nextMatchButtonVisibilityTimer.Start();
			});
		}



		// The cursor stays required while the overlay is shown and is released in Hide.
		if (hud != null)
			requiredCursor = hud.AvailableCursor.Require();

		IsShown	= true;
	}

	public void Hide()
	{
		IsShown	= false;
		backToMainMenuButtonGameObject.SetActive(false);
		continueToNextMatchButton.gameObject.SetActive(false);
		leaderboardPanelGameObject.SetActive(false);

		if (requiredCursor != null)
		{
			requiredCursor.Relinquish();
			// Nulled so a second Hide does not relinquish again.
			requiredCursor = null;
		}
	}
}
