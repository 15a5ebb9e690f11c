/*
 * Shows the team-choosing dialog to a client in a team match and passes each choice to the local
 * avatar's ChangeTeam. Awake pairs toggles with team names, then, once a VelocityMatch is
 * provided, wires the toggles and subscribes to team changes, player joins and phase changes. Team
 * changes refresh every label to mark full teams. The local player's join decides, by match phase,
 * whether the dialog shows fully, shrinks to the team text or hides. Show takes a cursor
 * requisition from the HUD and Hide relinquishes it, so the cursor is held only while the dialog
 * is up.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class TeamPicker : MonoBehaviour
{
	[SerializeField] private GameObject teamPickerDialogGameObject;
    [SerializeField] private RectTransform rectTransform;
	[SerializeField] private GameObject teamPickerPanelGameObject;
    [SerializeField] private GameObject teamPromptTextGameObject;
	[SerializeField] private Text currentTeamText;
	[SerializeField] private Toggle[] teamToggles;
	[SerializeField] private string[] teamNames;

    private TimeProvider time;
	private Avatar localAvatar;
    private Dictionary<string, Toggle> teamTogglesByName;
	private Requisition requiredCursor;
	private HUD hud;

	void Awake()
	{
        this.time = FindObjectOfType<TimeProvider>();
		this.hud = FindObjectOfType<HUD>();

        this.teamTogglesByName = new Dictionary<string, Toggle>(4);

		// Pairs by index up to the shorter array, so extra toggles or names are ignored; a
		// repeated name makes Add throw.
		for (int i = 0; i < Mathf.Min(this.teamToggles.Length, this.teamNames.Length); i++)
		{
			this.teamTogglesByName.Add(this.teamNames[i], this.teamToggles[i]);
		}

		FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(delegate(VelocityMatch match)
        {
			if (match.isClient && match.HasTeams)
			{
                foreach (KeyValuePair<string, Toggle> kvp in this.teamTogglesByName)
				{
					// Copied per iteration so each listener captures its own team name.
					string teamName = kvp.Key;
                    Toggle teamToggle = kvp.Value;

                    teamToggle.onValueChanged.AddListener(delegate (bool value)
                    {
						// onValueChanged also fires when a toggle turns off; only the toggle
						// turning on changes the team.
						if (value)
						{
							this.ChangeTeam(teamName);
						}
                    });
				}

				match.PlayerTeamChanged += delegate (object sender, PlayerTeamChangedEventArgs e)
				{
                    foreach (KeyValuePair<string, Toggle> kvp in this.teamTogglesByName)
                    {
                        Text label = kvp.Value.GetComponentInChildren<Text>();

                        // With TeamCapacity 4 and four players on a team, its label reads "Name
                        // (full)" and the toggle can't be chosen.
                        if (match.TeamsByName[kvp.Key].PlayerNames.Count >= match.TeamCapacity)
                        {
                            label.text = kvp.Key + " (full)";
						    kvp.Value.interactable = false;
                        }
                        else
                        {
						    label.text = kvp.Key;
						    kvp.Value.interactable = true;
                        }
                    }

					// Every player's team change refreshes the labels, but only the local player's
					// change updates the "You're on team" text.
					if (e.Player.Avatar == this.localAvatar)
					{
	                    this.UpdateTeamDisplayText(e.Player.TeamName);
					}
				};

				match.PlayerJoined += delegate(object sender, PlayerJoinedEventArgs e)
				{
					if (e.IsLocalPlayer)
					{
						this.localAvatar = e.Player.Avatar;

					    if (match.HasTeams)
						{
							if (this.localAvatar != null)
							{
			                    this.UpdateTeamDisplayText(e.Player.TeamName);

                                foreach (KeyValuePair<string, Toggle> kvp in this.teamTogglesByName)
                                {
									// Turns on the toggle of the team the player already has; the
									// isOn check skips a toggle that is already on.
									if (kvp.Key == e.Player.TeamName && !kvp.Value.isOn)
									{
										kvp.Value.isOn = true;
									}
                                }
							}

							// While players are still joining, the full dialog is shown.
							if (match.Phase == MatchPhase.PlayersJoining || match.Phase == MatchPhase.PlayersRequired)
							{
                                this.Show();
							}
							else if (match.Phase == MatchPhase.Play)
							{
                                // During play, a player without a team gets no dialog; one with a
                                // team keeps only the team text.
                                if (String.IsNullOrEmpty(e.Player.TeamName))
								{
									this.Hide(false);
								}
								else
								{
									this.Hide(true);
								}

								// At match start, hide after several seconds
								Timer hidingTheShameTimer = new Timer(time, 3f);
								// When the 3-second timer runs out it stops itself and raises
								// Stopped, which hides the remaining team text as well.
								hidingTheShameTimer.Stopped += delegate (object htSender, EventArgs htE) 
								{
									Hide(false);
                                };
								hidingTheShameTimer.Start();
							}
							else
							{
								this.Hide(false);
							}
						}
						else
						{
							this.Hide(false);
						}
					}
				};

                match.PhaseChanged += delegate (object sender, MatchPhaseChangedEventArgs e)
                {
                    // The countdown hides the whole dialog and releases the cursor.
                    if (e.PhaseBegan == MatchPhase.Countdown)
                    {
                        Hide(false);
					}
                };
			}
            else
            {
				// Non-clients and matches without teams never see the picker.
				this.Hide(false);
			}
		});
	}

	private void UpdateTeamDisplayText(string teamName)
	{
		this.currentTeamText.text = String.Format("You're on team: {0}", teamName);
	}

	private void ChangeTeam(string teamName)
	{
		this.localAvatar.ChangeTeam(teamName);
	}

	void Show()
	{
		this.teamPickerDialogGameObject.SetActive(true);
		// The requisition is kept so Hide can release it.
		this.requiredCursor = this.hud.AvailableCursor.Require();
	}

	void Hide(bool keepTeamText)
	{
	    if (keepTeamText)
		{
			this.teamPickerPanelGameObject.SetActive(false);
			this.teamPromptTextGameObject.SetActive(false);
            // Shrinks the dialog to a 300x42 strip that fits the team text alone.
            this.rectTransform.sizeDelta = new Vector2(300f, 42f);
		}
		else
		{
			this.teamPickerDialogGameObject.SetActive(false);
		}

        // Releasing only when one is held, then clearing it, keeps repeated Hide calls from
        // relinquishing twice.
        if (this.requiredCursor != null)
        {
			this.requiredCursor.Relinquish();
			this.requiredCursor = null;
        }
	}
}
