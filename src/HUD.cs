/*
 * Drives the race screen's overlay, dialogs and sounds from the network client, the match, the
 * local player's suit and the question controller. Awake looks up scene services and builds the
 * cursor availability. It also turns client join failures and server disconnects into modal
 * dialogs that lead back to the main menu. It then asks the MatchProvider for the match and
 * subscribes to its phase, timer, join, leave and progress events to drive the countdown text,
 * time box, lane label, power-up buttons and audio. Start adds scoring, lap and answer handlers
 * for the answer response panel, and LateUpdate opens a leave-early dialog on Escape. Modal
 * dialogs share the modalPanelRequired claim fields, and answer messages share a counter that lets
 * only the newest one fade.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HUD : MonoBehaviour
{
    /// <summary>
    /// Clock handed to every Timer made here: the crowd chant delay and both fade timers.
    /// </summary>
    private TimeProvider time;

    private GameService gameService;
    /// <summary>
    /// Null until the MatchProvider callback in Awake assigns it; the Disconnected handler and
    /// LateUpdate test for null before using it.
    /// </summary>
    private VelocityMatch match;
    private VelocityClient client;
    private PlayerProfile playerProfile;
    private FullScreenManager screen;
    
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource starterAudio;
    [SerializeField] private AudioSource crowdWallaAudio;
    [SerializeField] private AudioSource crowdChantAudio;
    [SerializeField] private AudioSource crowdCheerAudio;
    [SerializeField] private AudioSource crowdApplauseAudio;
    [SerializeField] private AudioClip countdownBeep;
    [SerializeField] private AudioClip goBeep;
    [SerializeField] private AudioClip starterReady;
    [SerializeField] private AudioClip starterSet;
    [SerializeField] private AudioClip starterShot;
    [SerializeField] private AudioClip correctAnswerSFX;
    [SerializeField] private AudioClip wrongAnswerSFX;
    [SerializeField] private AudioClip sectionProgressSFX;
    [SerializeField] private AudioClip sectionCompletionSFX;
	[SerializeField] private AudioClip sectionRegressSFX;
    [SerializeField] private AudioClip sectionMercySFX;
    [SerializeField] private AudioClip questionMercySFX;
    [SerializeField] private float speedLineCycleDuration;

    [SerializeField] private GameObject timeBoxGameObject;
	[SerializeField] private CanvasGroup timeboxCanvasGroup;
    [SerializeField] private Text timeText;
    [SerializeField] private GameObject answerResponsePanel;
    [SerializeField] private GameObject countdownTimerGameObject;
	[SerializeField] private Text countdownText;
	[SerializeField] private LeaderboardOverlay leaderboardOverlay;
    [SerializeField] private Button cancelConnectingButton;
    /// <summary>
    /// UpdateTeamDisplay reads indexes 0 to 3 for the Blue, Red, Green and Yellow team names, so
    /// the array needs at least four colors.
    /// </summary>
    [SerializeField] private Color[] teamColors;
    [SerializeField] private GameObject[] powerUpButtonGameObjects;
    [SerializeField] private Text gameNameText;
    [SerializeField] private Text sendRateText;
    [SerializeField] private GameObject laneLabelObject;
    /// <summary>
    /// Indexed 0 to 3 for the Blue, Red, Green and Yellow progress colors in the suit's
    /// ProgressColorChanged handler; needs at least four sprites.
    /// </summary>
    [SerializeField] private Sprite[] laneColorSprites;
    [SerializeField] private Image laneImage;
    [SerializeField] private GameObject connectingToServerOverlay;
    [SerializeField] private GameObject connectingToServerTextGameObject;
    [SerializeField] private GameObject backToMainMenuButton;
    [SerializeField] private GameObject teleportingNotificationGameObject;

    [SerializeField] private Sprite cautionIcon;
    [SerializeField] private Sprite noteIcon;
    [SerializeField] private Sprite stopIcon;
    [SerializeField] private Color dialogBackgroundColor;

    public Timer SpeedLineAnimationTimer { get; protected set; }
    /// <summary>
    /// Built in Awake from a lock-and-hide action and a free-and-show action; claims taken from it
    /// with Require are kept in connectingRequiredCursor and modalPanelRequiredCursor.
    /// </summary>
    public Availability AvailableCursor { get; protected set; }

    /// <summary>
    /// Last whole second handled during Countdown, so the starter "ready" and "set" sounds play
    /// once each rather than on every tick within that second.
    /// </summary>
    private int currentCount = 0;
    /// <summary>
    /// The countdown fade now running; FadeOutCountdown clears it before starting a new one.
    /// </summary>
    private Timer countdownFadeTimer;
    /// <summary>
    /// Generation number for answer panel messages: each FadeOutAnswerResponseText call increments
    /// it, and only the coroutine holding the latest value may fade and hide the panel.
    /// </summary>
    private int answerResponseFadeCount;
    private CanvasGroup countdownTimerCanvasGroup;
    private MobilitySuit suit;
    /// <summary>
    /// Assigned at the end of Awake to the fourth AudioSource on this object; carries the section
    /// progress, regress and mercy sounds and the late-join go beep.
    /// </summary>
    private AudioSource beepAudio;
    private ModalPanel modalPanel;
    /// <summary>
    /// Taken in Awake while connecting and relinquished, then nulled, when the local player joins
    /// on a client.
    /// </summary>
    private Requisition connectingRequiredCursor;

    /// <summary>
    /// Both claims are taken when a modal dialog appears and released by a dialog's dismiss action.
    /// Null means not held, and the null checks before each Require keep repeated dialogs from
    /// taking a second claim.
    /// </summary>
    private Requisition modalPanelRequiredCursor;
    private Requisition modalPanelRequiredControlsLock;

    private void Awake()
    {
        // Scene-wide lookups; of these, only playerProfile and client are checked for null before
        // use.
        this.time = FindObjectOfType<TimeProvider>();
        
        this.gameService = FindObjectOfType<GameService>();
        this.playerProfile = FindObjectOfType<PlayerProfile>();
        this.screen = FindObjectOfType<FullScreenManager>();

        // Without a profile, the welcome text and the music volume stay as set in the scene.
        if (this.playerProfile != null)
        {
			// For a GameName of "Racer" this shows "Welcome" on one line and "Racer!" on the next.
			this.gameNameText.text = string.Format("Welcome\n{0}!", this.playerProfile.GameName);
            
			if (this.musicSource != null)
            {
                this.musicSource.volume = this.playerProfile.MusicVolume;
            }
        }

        // The first action locks and hides the cursor and the second frees and shows it;
        // Availability decides which one runs as claims come and go.
        this.AvailableCursor = new Availability(() =>
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }, () =>
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        });

        // A claim is held from the start, covering the whole time the connecting overlay is up.
        this.connectingRequiredCursor = this.AvailableCursor.Require();

        // Cached because the phase handlers reset its alpha to 1 and FadeOutCountdown lowers it
        // every tick.
        this.countdownTimerCanvasGroup = this.countdownTimerGameObject.GetComponent<CanvasGroup>();

        this.client = FindObjectOfType<VelocityClient>();

        // Without a client the connecting overlay is not switched on and no join or disconnect
        // dialogs are wired, so modalPanel is assigned only in this branch.
        if (this.client != null)
        {
            this.connectingToServerOverlay.SetActive(true);

            // A missing key falls back to "Light"; any stored value other than "Heavy" keeps the
            // overlay's default text.
            bool loadAnticipatedHeavy = PlayerPrefs.GetString("VL_LoadAnticipated", "Light") == "Heavy";

            if (loadAnticipatedHeavy)
            {
                this.connectingToServerOverlay.GetComponentInChildren<Text>().text = "We are experiencing heavy gameroom demand.  We're creating your room, but it could take another minute.  Sorry for the inconvenience.";
            }

            this.modalPanel = ModalPanel.Instance();
            
            // A denial with an error code gets a dialog tailored to that code. A failure with
            // NoError shows a generic dialog only when the client is not retrying, and otherwise
            // the overlay stays as it is.
            this.client.JoinFailed += (sender, e) => 
            {
                // Run after Display: hides the connecting text and takes the cursor and
                // controls-lock claims unless they are already held.
                Action showModalPanel = () => 
                {
                    this.connectingToServerTextGameObject.SetActive(false);

                    if (this.modalPanelRequiredCursor == null)
                    {
                        this.modalPanelRequiredCursor = this.AvailableCursor.Require();
                    }

                    if (this.modalPanelRequiredControlsLock == null)
                    {
                        this.modalPanelRequiredControlsLock = this.client.ControlsLock.Require();
                    }
                };

                // Turns the open dialog into a loading notice and disables both buttons so it
                // cannot be pressed again. It then sets the flag the main menu reads to skip
                // authentication, disconnects and loads the menu scene.
                UnityEngine.Events.UnityAction backToMainMenu = new UnityEngine.Events.UnityAction(() => 
                {
                    this.modalPanel.headingText.text = "Loading main menu.";
                    this.modalPanel.bodyText.text = "Please wait while we load the main menu.";
                    this.modalPanel.defaultButton.interactable = false;
                    this.modalPanel.cancelButton.interactable = false;

                    StateStore.Set("Bypass Authentication Menu", true);

                    this.client.Disconnect();

                    SceneManager.LoadScene("Main Menu");
                });
                
                // Defaults for the switch below: OK and cancel both go back to the main menu, and
                // a null cancel text means a one-button dialog.
                if (e.ErrorCode != DenialResponse.ErrorCode.NoError)
                {
                    string dialogTitle;
                    string dialogBody;
                    var okButtonText = "OK";
                    UnityEngine.Events.UnityAction okButtonAction = backToMainMenu;

                    UnityEngine.Events.UnityAction cancelButtonAction = backToMainMenu;
                    string cancelButtonText = null;

                    switch (e.ErrorCode)
                    {
                        case DenialResponse.ErrorCode.IncompatibleVersion:
                            
                            dialogTitle = "Time to update!";
                            dialogBody = "This version of Velocity is incompatible with the gameroom you're trying to join.  Please update Velocity to play.";

                            // Only this case replaces OK with opening the store page; the dialog
                            // does not leave the scene or release its claims.
                            okButtonAction = () => 
                            {
                                Application.OpenURL(this.gameService.StoreUrl);
                            };
                            break;
                        
                        case DenialResponse.ErrorCode.TooManyConnectedPlayers:
                            
                            dialogTitle = "Gameroom full!";
                            dialogBody = "This gameroom is full.  Please pick a different gameroom or create your own.";
                            break;

                        case DenialResponse.ErrorCode.DetectedDuplicatePlayerId:
                            
                            dialogTitle = "Already playing in gameroom!";
                            dialogBody = "This player is already playing in this gameroom.  If you just left and are trying to re-join, wait a few seconds and try again.";
                            break;
                        
                        case DenialResponse.ErrorCode.InvalidPassword:
                            
                            dialogTitle = "Incorrect password!";
                            dialogBody = "The password you entered is incorrect.  Please try again or choose a different gameroom.";
                            break;

                        // The only two-button case. Cancel keeps backToMainMenu, and OK retries
                        // the join.
                        case DenialResponse.ErrorCode.TeamIsFull:
                        
                            dialogTitle = "Team is full!";
                            dialogBody = "The team you selected is full.  Would you like to join with an auto-assigned team?";
                            okButtonText = "Join with auto-assigned team.";
                            cancelButtonText = "Don't join.";

                            // Dismisses the dialog and releases and nulls both claims so a later
                            // failure can claim them again. It then shows the connecting text,
                            // disconnects, stores "0" under "Join Team" and calls Connect half a
                            // second later.
                            okButtonAction = () =>
                            {
                                this.modalPanel.Dismiss();

                                if (this.modalPanelRequiredCursor != null)
                                {
                                    this.modalPanelRequiredCursor.Relinquish();
                                    this.modalPanelRequiredCursor = null;
                                }

                                if (this.modalPanelRequiredControlsLock != null)
                                {
                                    this.modalPanelRequiredControlsLock.Relinquish();
                                    this.modalPanelRequiredControlsLock = null;
                                }
                                
                                this.connectingToServerTextGameObject.SetActive(true);
                                this.client.Disconnect();
                                StateStore.Set("Join Team", "0");

                                this.AfterSeconds(0.5f, () => 
                                {
                                    this.client.Connect();
                                });
                            };

                            break;

                        case DenialResponse.ErrorCode.MatchAlreadyBegan:

                            dialogTitle = "Race already started!";
                            dialogBody = "The match you are trying to join has already begun.  Please pick a different gameroom or create your own.";
                            break;

                        case DenialResponse.ErrorCode.PlayerAlreadyFinished:

                            dialogTitle = "Already finished race!";
                            dialogBody = "You have already finished the race for this match.  Please pick a different gameroom or create your own.";
                            break;

                        // Any other code shows its enum name as the body text.
                        default:

                            dialogTitle = "Connection error!";
                            dialogBody = e.ErrorCode.ToString();
                            break;
                    }

                    // Null or empty cancel text picks the one-button overload. The two-button
                    // overload takes the cancel text and action before the OK ones.
                    if (string.IsNullOrEmpty(cancelButtonText))
                    {
                        this.modalPanel.Display(this.dialogBackgroundColor, this.stopIcon, dialogTitle, dialogBody, okButtonText, okButtonAction);
                    }
                    else
                    {
                        this.modalPanel.Display(this.dialogBackgroundColor, this.stopIcon, dialogTitle, dialogBody, cancelButtonText, okButtonText, cancelButtonAction, okButtonAction);
                    }

                    showModalPanel();
                }
                else if (!e.RetryingConnection)
                {
                    // Shown only for a NoError failure with no retry pending; e.Reason is placed
                    // into the message.
                    this.modalPanel.Display(this.dialogBackgroundColor, this.stopIcon, "Failed to join gameroom!", string.Format("The client can't connect to the server because of the following error: {0}", e.Reason), "OK", backToMainMenu);
                    showModalPanel();
                }
            };

            // Only a server-initiated disconnect during an unfinished match shows this dialog.
            // Unlike backToMainMenu, its OK action loads the menu without calling Disconnect.
            this.client.Disconnected += (sender, e) => 
            {
                // A null match means the MatchProvider callback has not run yet, so there is no
                // race to report as lost.
                if (this.match != null && 
                    this.match.Phase != MatchPhase.Over && 
                    e.Initiator == NetworkPeer.Server)
                {
                    this.modalPanel.Display(this.dialogBackgroundColor, this.stopIcon, "Disconnected!", "You have been disconnected from the gameroom.  Please try to rejoin or choose a different gameroom.", "OK", new UnityEngine.Events.UnityAction(() => 
                    {
                        this.modalPanel.headingText.text = "Loading main menu.";
                        this.modalPanel.bodyText.text = "Please wait while we load the main menu.";
                        this.modalPanel.defaultButton.interactable = false;
                        this.modalPanel.cancelButton.interactable = false;

                        StateStore.Set("Bypass Authentication Menu", true);

                        SceneManager.LoadScene("Main Menu");
                    }));

                    if (this.modalPanelRequiredCursor == null)
                    {
                        this.modalPanelRequiredCursor = this.AvailableCursor.Require();
                    }

                    if (this.modalPanelRequiredControlsLock == null)
                    {
                        this.modalPanelRequiredControlsLock = this.client.ControlsLock.Require();
                    }
                }
            };
        }

        // Every match-driven subscription in Awake is made inside this callback, once the provided
        // match is stored in the field.
        FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>((providedMatch) => 
		{
			this.match = providedMatch;
			
			// Sets the waiting text when the match is already taking players. A negative
			// RequiredPlayerCount means there is no player target. With 4 required and 3 present,
			// needed is 1, which picks the singular "player".
			if (this.match.Phase == MatchPhase.PlayersJoining)
			{
			    if (this.match.RequiredPlayerCount < 0)
			    {
			        this.countdownText.text = "Awaiting manual start.";
			    }
			    else
			    {
			        var needed = this.match.RequiredPlayerCount - this.match.PlayerCount;
			        this.countdownText.text = "Waiting for {0} {1} to join.".Format(needed, needed == 1 ? "player" : "players");
			    }

                this.countdownTimerGameObject.SetActive(true);
            }

            // Client only: when the match ends, any open dialog is dismissed, the leaderboard is
            // shown and the back-to-menu button appears.
            if (this.match.isClient) 
            {
                this.match.MatchEnded += (sender, e) => 
                {
                    this.modalPanel.Dismiss();

                    this.leaderboardOverlay.Show(false);
                    this.backToMainMenuButton.SetActive(true);
                };
            }

			this.match.PhaseChanged += (sender, e) => 
			{
				switch (e.PhaseBegan)
				{
					case MatchPhase.PlayersJoining:

						this.countdownTimerGameObject.SetActive(true);
					break;
					
					case MatchPhase.Countdown:
						
						// Seeds the count one above the first value a tick can produce. A
						// 10-second countdown gives 11, and the first tick rounds to 10, which
						// differs, so the audio check runs.
						this.currentCount = (int)(this.match.CurrentPhaseTimer.Duration.Value) + 1;
						this.countdownTimerGameObject.SetActive(true);

						// The countdown text and overlay also show on a non-client, but the crowd
						// sound plays only on a client.
						if (this.match.isClient) {
							this.crowdApplauseAudio.Play();
						}
					break;
					
					case MatchPhase.Play:

                        if (this.match.isClient)
                        {
                            this.starterAudio.PlayOneShot(this.starterShot);
                        }

						// Alpha is reset to 1 because a finished fade leaves it at 0 and
						// deactivates the overlay.
						this.countdownText.text = "Go!";
						
						this.countdownTimerCanvasGroup.alpha = 1f;

						this.FadeOutCountdown();

                        if (this.match.isClient)
                        {
                            this.musicSource.Play();

                            foreach (GameObject powerUpButtonGameObject in this.powerUpButtonGameObjects)
                            {
                                powerUpButtonGameObject.SetActive(true);
                            }

                            if (this.sendRateText != null)
                            {
                                // Shows 25 when no "Network Send Rate" value is stored.
                                this.sendRateText.text = string.Format("SendRate: {0}", StateStore.Get("Network Send Rate", 25));
                            }
                        }
					break;

					case MatchPhase.PlayFinishing:
					
						// The time box is set up only on its first reveal. For example, 65.2
						// seconds left rounds up to 66, giving TotalMinutes 1 and Seconds 6, so
						// the text is "01:06".
						if (!this.timeBoxGameObject.activeSelf)
						{
							this.timeBoxGameObject.SetActive(true);
							this.timeboxCanvasGroup.gameObject.SetActive(true);
							this.timeText.gameObject.SetActive(true);
							
							var remainingTime = TimeSpan.FromSeconds(Mathf.Ceil(this.match.SecondsRemainingInCurrentPhase));
							this.timeText.text = string.Format("{0:D2}:{1:D2}", (int)remainingTime.TotalMinutes, remainingTime.Seconds);
						}
					break;
				}
			};

			// Rounds up, so 0.2 seconds left counts as 1 and the display never reads zero while
			// time remains.
			this.match.CurrentPhaseTimer.Ticked += (sender, e) => 
			{
				var secondsRemaining = Mathf.CeilToInt(this.match.SecondsRemainingInCurrentPhase);

				switch (this.match.Phase)
				{
					case MatchPhase.PlayersJoining:

						if (this.match.RequiredPlayerCount < 0)
						{
							this.countdownText.text = "Awaiting manual start.";
						}
						else
						{
							// D2 pads the number, so 5 seconds shows as "05".
							this.countdownText.text = string.Format("Waiting for other players to join.\nStart in {0:D2} seconds, or when full.", secondsRemaining);
						}
					break;

					case MatchPhase.Countdown:

						// The text switches from "On your marks..." to "Get set..." once 3 or
						// fewer whole seconds remain.
						this.countdownText.text = secondsRemaining <= 3 ? "Get set..." : "On your marks...";
						
						// Acts only when the whole second changes and is not 0. Because
						// currentCount then takes the new value, the ready sound plays once on
						// reaching 6 and the set sound once on reaching 3.
						if (this.match.isClient && (secondsRemaining != this.currentCount && secondsRemaining != 0)) 
						{
							this.currentCount = secondsRemaining;

							if (this.currentCount == 6) {
								this.starterAudio.PlayOneShot(this.starterReady);
							}

							if (this.currentCount == 3) {
								this.starterAudio.PlayOneShot(this.starterSet);
							}
						}
					break;
					
					case MatchPhase.PlayFinishing:

						// Same formatting as the PlayFinishing reveal; 125 seconds gives "02:05".
						var remainingTime = TimeSpan.FromSeconds(Mathf.Ceil(this.match.SecondsRemainingInCurrentPhase));
						var formattedTime = string.Format("{0:D2}:{1:D2}", (int)remainingTime.TotalMinutes, remainingTime.Seconds);
						this.timeText.text = formattedTime;
					break;
				}
			};

			this.match.PlayerJoined += (sender, e) => 
			{
				// Hides the connecting overlay when the local player arrives, whatever the phase.
				if (e.IsLocalPlayer)
				{
					this.connectingToServerOverlay.SetActive(false);
				}

				// A local player joining after the start gets the go beep, the "Go!" overlay and
				// the music; during PlayFinishing the time box is shown as well.
				if (e.IsLocalPlayer && (this.match.Phase == MatchPhase.Play || this.match.Phase == MatchPhase.PlayFinishing))
				{
					this.countdownTimerGameObject.SetActive(true);
					this.beepAudio.PlayOneShot(this.goBeep);
			
					this.countdownText.text = "Go!";
				
					this.countdownTimerCanvasGroup.alpha = 1f;

					if (this.match.Phase == MatchPhase.PlayFinishing)
					{
						this.timeBoxGameObject.SetActive(true);
					}

					this.FadeOutCountdown();

					this.musicSource.Play();
				}
				
				// Any join, local or not, refreshes the waiting count while players are joining.
				if (this.match.Phase == MatchPhase.PlayersJoining)
				{
				    if (this.match.RequiredPlayerCount < 0)
				    {
				        this.countdownText.text = "Awaiting manual start.";
				    }
				    else
				    {
				        var needed = this.match.RequiredPlayerCount - this.match.PlayerCount;
				        this.countdownText.text = "Waiting for {0} {1} to join.".Format(needed, needed == 1 ? "player" : "players");
				    }
				}
			};

			this.match.PlayerLeft += (sender, e) => 
			{
				// A departure raises the number still needed, so the waiting text is rebuilt the
				// same way as on a join.
				if (this.match.Phase == MatchPhase.PlayersJoining)
				{
				    if (this.match.RequiredPlayerCount < 0)
				    {
				        this.countdownText.text = "Awaiting manual start.";
				    }
				    else
				    {
				        var needed = this.match.RequiredPlayerCount - this.match.PlayerCount;
				        this.countdownText.text = "Waiting for {0} {1} to join.".Format(needed, needed == 1 ? "player" : "players");
				    }
				}
			};
			
			if (this.match.isClient)
			{
				// Every section step plays the progress beep. Completing the triggers also plays
				// the crowd's completion sound and hides the lane label.
				this.match.LocalPlayerProgressed += (sender, e) => 
				{
                    if (e.PlayerCompletedTriggers)
                    {
                        this.beepAudio.PlayOneShot(this.sectionProgressSFX);
                        this.crowdCheerAudio.PlayOneShot(this.sectionCompletionSFX);
                        
                        this.laneLabelObject.SetActive(false);
                    }
                    else
                    {
						this.beepAudio.PlayOneShot(this.sectionProgressSFX);
                    }
				};
			}

            if (this.match.isClient)
            {
                // Mercy hides the lane label and shows "Mercy!", while Reprieve shows "Reprieve!"
                // and leaves the label as it is. Both hold for 2.5 seconds before fading, and
                // other Relief values do nothing.
                this.match.LocalPlayerWarped += (sender, e) =>
                {
                    switch (e.Relief)
                    {
                        case RegressionRelief.Mercy:
                            this.laneLabelObject.SetActive(false);
                            this.beepAudio.PlayOneShot(this.sectionMercySFX);
                            this.answerResponsePanel.SetActive(true);
                            this.answerResponsePanel.GetComponent<CanvasGroup>().alpha = 1f;
                            this.answerResponsePanel.GetComponentInChildren<Text>().text = "Mercy!";
                            StartCoroutine(FadeOutAnswerResponseText(2.5f));
                            break;

                        case RegressionRelief.Reprieve:
                            this.beepAudio.PlayOneShot(this.questionMercySFX);
                            this.answerResponsePanel.SetActive(true);
                            this.answerResponsePanel.GetComponent<CanvasGroup>().alpha = 1f;
                            this.answerResponsePanel.GetComponentInChildren<Text>().text = "Reprieve!";
                            StartCoroutine(FadeOutAnswerResponseText(2.5f));
                            break;
                    }
                };

                // The lane label comes back only when the suit still has a progress color and the
                // label is hidden.
                this.match.LocalPlayerRegressed += (sender, e) => 
                {
                    if (e.Avatar.GetComponent<MobilitySuit>().ProgressColor != PowerColor.None && 
                        !this.laneLabelObject.activeInHierarchy)
                    {
                        this.laneLabelObject.SetActive(true);
                    }
                    
					this.beepAudio.PlayOneShot(this.sectionRegressSFX);
                };

			    // A second PlayerJoined handler, client only, that sets up the local player. It
			    // starts the crowd ambience and a delayed chant, then adjusts the HUD to the
			    // phase. It also releases the connecting claim and hooks the suit and team
			    // display.
			    this.match.PlayerJoined += (sender, e) =>
			    {
			        if (e.IsLocalPlayer)
			        {
	                    this.crowdWallaAudio.Play();
			            var rand = new System.Random();
					    // Next excludes its upper bound, so the chant starts 2 to 15 seconds after
					    // joining.
					    var randomTimeIntervalWait = rand.Next(2, 16);
					    var chantTimer = new Timer(this.time, randomTimeIntervalWait);
					    chantTimer.Stopped += (chantSender, chantArgs) =>
					    {
	                	    this.crowdChantAudio.Play();
	            	    };
					    chantTimer.Start();
					
	                    // Joining mid-race gets the same start cues the PhaseChanged handler gives
	                    // everyone at the start of Play.
	                    if (this.match.Phase == MatchPhase.Play)
	                    {
	                        this.starterAudio.PlayOneShot(this.starterShot);

	                        this.countdownText.text = "Go!";
	                        this.countdownTimerGameObject.SetActive(true);
	                        this.countdownTimerCanvasGroup.alpha = 1f;
	                        this.FadeOutCountdown();
	                        this.FadeOutCountdown();

	                        this.musicSource.Play();

	                        foreach (var powerUpButtonGameObject in this.powerUpButtonGameObjects)
	                        {
	                            powerUpButtonGameObject.SetActive(true);
	                        }

                            if (this.sendRateText != null)
                            {
                                this.sendRateText.text = string.Format("SendRate: {0}", StateStore.Get("Network Send Rate", 25));
                            }
                        }
					    else if (this.match.Phase == MatchPhase.PlayFinishing)
					    {
						    // Reveals the time box as the PlayFinishing phase change does, with
						    // the same time formatting.
						    if (!this.timeBoxGameObject.activeSelf)
                    	    {
							    this.timeBoxGameObject.SetActive(true);
							    this.timeboxCanvasGroup.gameObject.SetActive(true);
							    this.timeText.gameObject.SetActive(true);
							
							    var remainingTime = TimeSpan.FromSeconds(Mathf.Ceil(this.match.SecondsRemainingInCurrentPhase));
							    this.timeText.text = string.Format("{0:D2}:{1:D2}", (int)remainingTime.TotalMinutes, remainingTime.Seconds);
						    }

                            this.starterAudio.PlayOneShot(this.starterShot);

	                        this.countdownText.text = "Go!";
	                        this.countdownTimerGameObject.SetActive(true);
	                        this.countdownTimerCanvasGroup.alpha = 1f;
	                        this.FadeOutCountdown();
	                        this.crowdApplauseAudio.Play();
	                        this.FadeOutCountdown();

	                        this.musicSource.Play();

	                        foreach (var powerUpButtonGameObject in this.powerUpButtonGameObjects)
	                        {
	                            powerUpButtonGameObject.SetActive(true);
	                        }

                            if (this.sendRateText != null)
                            {
                                this.sendRateText.text = string.Format("SendRate: {0}", StateStore.Get("Network Send Rate", 25));
                            }
                        }
	                    else
	                    {
	                        foreach (var powerUpButtonGameObject in this.powerUpButtonGameObjects)
	                        {
	                            powerUpButtonGameObject.SetActive(false);
	                        }
	                    }

	                    // Releases the claim taken in Awake; nulling it stops a later local join
	                    // from relinquishing it twice.
	                    if (this.connectingRequiredCursor != null)
	                    {
	                        this.connectingRequiredCursor.Relinquish();
	                        this.connectingRequiredCursor = null;
	                    }

				        // LateUpdate needs this suit to be set and not disabled before it offers
				        // the leave dialog.
				        this.suit = e.Player.Avatar.GetComponentInChildren<MobilitySuit>();

	                    // Blue, Red, Green and Yellow select sprites 0 to 3 and show the lane
	                    // label; any other color hides it.
	                    this.suit.ProgressColorChanged += (pCCSender, pCCEventArgs) =>
	            	    {
	                	    if (pCCEventArgs.ProgressColor == PowerColor.Blue)
						    {
							    this.laneImage.sprite = this.laneColorSprites[0];
							    this.laneLabelObject.SetActive(true);
						    }
		                    else if (pCCEventArgs.ProgressColor == PowerColor.Red)
						    {
							    this.laneImage.sprite = this.laneColorSprites[1];
							    this.laneLabelObject.SetActive(true);
						    }
						    else if (pCCEventArgs.ProgressColor == PowerColor.Green)
						    {
							    this.laneImage.sprite = this.laneColorSprites[2];
							    this.laneLabelObject.SetActive(true);
						    }
						    else if (pCCEventArgs.ProgressColor == PowerColor.Yellow)
						    {
							    this.laneImage.sprite = this.laneColorSprites[3];
							    this.laneLabelObject.SetActive(true);
						    }
					        else
					        {
					    	    this.laneLabelObject.SetActive(false);
					        }
	            	    };
	                    var myAvatar = e.Player.Avatar;
	                    // An empty team name means no team, so the HUD uses fixed white buttons
	                    // and a cyan time box. Otherwise the team color is applied a frame later
	                    // and again whenever a player with this player's Name changes team.
	                    if (string.IsNullOrEmpty(myAvatar.TeamName))
	                    {
	                        foreach (var powerUpButtonGameObject in this.powerUpButtonGameObjects)
	                        {
	                            powerUpButtonGameObject.GetComponent<Image>().color = Color.white;
	                        }

	                        this.timeBoxGameObject.GetComponent<Image>().color = Color.cyan;
	                        this.timeText.color = Color.cyan;
	                    }
	                    else
	                    {
	                        this.StartCoroutine(this.UpdateTeamDisplay(myAvatar));
	                        this.match.PlayerTeamChanged += (tuSender, tue) =>
	                        {
	                            if (tue.Player.Name == e.Player.Name)
	                            {
	                                this.StartCoroutine(this.UpdateTeamDisplay(myAvatar));
	                            }
	                        };
	                    }
				    }
			    };
            }
        });

	    // Index 3 is the fourth AudioSource in the order GetComponents returns them, so the object
	    // needs at least four.
	    var beepSources = this.GetComponents<AudioSource>();
	    this.beepAudio = beepSources[3];
    }

    private void Start()
    {
        // The leaderboard starts hidden and is shown by the MatchEnded handler.
        this.leaderboardOverlay.Hide();
        
        // This callback uses its own match parameter rather than the field that Awake's callback
        // sets.
        FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>((match) => 
        {
            if (match.isClient)
            {
                match.PlayerScored += (sender, e) => 
                {
                    // Only the local player's score is shown. Zero points means a wrong answer,
                    // and any other value is reported as points earned; both hold for 1.5 seconds.
                    if (match.PlayersByName[e.GameName].Avatar.isLocalPlayer)
                    {
                        // As the progress messages do: the panel is hidden once its last message faded.
                        this.answerResponsePanel.SetActive(true);
                        this.answerResponsePanel.GetComponent<CanvasGroup>().alpha = 1f;
                        if (e.PointsEarned == 0)
                        {
                            this.answerResponsePanel.GetComponentInChildren<Text>().text = "Sorry, wrong answer.";
                            StartCoroutine(FadeOutAnswerResponseText(1.5f));
                        } 
                        else
                        {
                            this.answerResponsePanel.GetComponentInChildren<Text>().text = "Correct! {0} points!".Format(e.PointsEarned);
                            StartCoroutine(FadeOutAnswerResponseText(1.5f));
                        }
                    }
                };
                match.PlayerCompletedLap += (sender, e) => 
                {
                    // Reacts only when the finished race belongs to the profile's GameName. The
                    // place gets a suffix from its number: 1 "st", 2 "nd", 3 "rd", anything else
                    // "th". For example, position 4 with score 120 reads "4th place, with a score
                    // of 120".
                    if (e.PlayerFinishedRace && e.GameName == this.playerProfile.GameName)
                    {
                        answerResponsePanel.SetActive(true);
                        answerResponsePanel.GetComponent<CanvasGroup>().alpha = 1f;
                        
                        var position = e.Position;
                        var endTag = string.Empty;
                        
                        if (position == 1)
                        {
                            endTag = "st";
                        }
                        else if (position == 2)
                        {
                            endTag = "nd";
                        }
                        else if (position == 3)
                        {
                            endTag = "rd";
                        }
                        else
                        {
                            endTag = "th";
                        }

                        this.answerResponsePanel.GetComponentInChildren<Text>().text = "You finished in {0}{1} place, with a score of {2}!".Format(e.Position, endTag, e.Score);
                        StartCoroutine(FadeOutAnswerResponseText(2.5f));
                        
                        // Power-ups are hidden once the local player has finished.
                        foreach (var powerUpButtonGameObject in this.powerUpButtonGameObjects)
                        {
                            powerUpButtonGameObject.SetActive(false);
                        }
                    }
                };

                // Answers are reported by the QuestionController rather than the match.
                var qController = FindObjectOfType<QuestionController>();
                qController.PlayerAnsweredQuestion += (qaSender, qaE) => 
                {
                    // A correct answer plays its sound on the first AudioSource and shows the
                    // panel, but sets no text and starts no fade here. It also brings back a
                    // hidden lane label when the suit has a progress color. A wrong answer sets
                    // its own text and fades after 1.5 seconds.
                    if (qaE.AnswerIsCorrect)
                    {
                        this.GetComponent<AudioSource>().PlayOneShot(this.correctAnswerSFX);
                        answerResponsePanel.SetActive(true);
                        answerResponsePanel.GetComponent<CanvasGroup>().alpha = 1f;
                        if (qaE.Answerer.GetComponent<MobilitySuit>().ProgressColor != PowerColor.None && 
                            !this.laneLabelObject.activeInHierarchy)
                        {
                            this.laneLabelObject.SetActive(true);
                        }
                    }
                    else
                    {
                        this.GetComponent<AudioSource>().PlayOneShot(this.wrongAnswerSFX);
                        answerResponsePanel.SetActive(true);
                        answerResponsePanel.GetComponent<CanvasGroup>().alpha = 1f;
                        this.answerResponsePanel.GetComponentInChildren<Text>().text = "Sorry, wrong answer.";
                        StartCoroutine(FadeOutAnswerResponseText(1.5f));
                    }
                };
            }
        });
    }

    /// <summary>
    /// Escape offers to leave only in windowed mode, during an unfinished match, once the local
    /// suit is known and enabled.
    /// </summary>
    private void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && 
            this.screen.Mode.IsWindowed() && 
            this.match != null && 
            this.match.Phase != MatchPhase.Over && 
            this.suit != null && 
            !this.suit.IsDisabled)
        {
            // "Don't Leave" is the cancel button: it dismisses the dialog and releases both
            // claims. "Leave" turns the dialog into a loading notice, disconnects and loads the
            // main menu.
            modalPanel.Display(this.dialogBackgroundColor, this.cautionIcon, "Leave game early?", "Are you sure you want to leave the game and return to the main menu?", "Don't Leave", "Leave", new UnityEngine.Events.UnityAction(() => 
            {
                this.modalPanel.Dismiss();

                if (this.modalPanelRequiredCursor != null)
                {
                    this.modalPanelRequiredCursor.Relinquish();
                    this.modalPanelRequiredCursor = null;
                }

                if (this.modalPanelRequiredControlsLock != null)
                {
                    this.modalPanelRequiredControlsLock.Relinquish();
                    this.modalPanelRequiredControlsLock = null;
                }
            }), new UnityEngine.Events.UnityAction(() => 
            {
                this.modalPanel.headingText.text = "Loading main menu.";
                this.modalPanel.bodyText.text = "Please wait while we load the main menu.";
                this.modalPanel.defaultButton.interactable = false;
                this.modalPanel.cancelButton.interactable = false;

                StateStore.Set("Bypass Authentication Menu", true);

                this.client.Disconnect();

                SceneManager.LoadScene("Main Menu");
            }));

            // Claims are taken after Display, as in the join-failure path, and the null checks
            // stop a second Escape press from taking them twice.
            if (this.modalPanelRequiredCursor == null)
            {
                this.modalPanelRequiredCursor = this.AvailableCursor.Require();
            }

            if (this.modalPanelRequiredControlsLock == null)
            {
                this.modalPanelRequiredControlsLock = this.client.ControlsLock.Require();
            }
        }

    }

    /// <summary>
    /// Waits one frame before reading the team name. Names matching none of the four leave the
    /// color black, and a null avatar changes nothing.
    /// </summary>
    private IEnumerator UpdateTeamDisplay(Avatar avatar)
    {
        yield return null;
        if (avatar != null)
        {
            var teamcolor = Color.black;

            if (avatar.TeamName == "Blue")
            {
                teamcolor = this.teamColors[0];
            }

            if (avatar.TeamName == "Red")
            {
                teamcolor = this.teamColors[1];
            }
            
            if (avatar.TeamName == "Green")
            {
                teamcolor = this.teamColors[2];
            }
            
            if (avatar.TeamName == "Yellow")
            {
                teamcolor = this.teamColors[3];
            }

            foreach (var powerUpButtonGameObject in this.powerUpButtonGameObjects)
            {
                powerUpButtonGameObject.GetComponent<Image>().color = teamcolor;
            }

            this.timeBoxGameObject.GetComponent<Image>().color = teamcolor;
            this.timeText.color = teamcolor;
        }
    }

    /// <summary>
    /// Callers set the overlay's alpha to 1 first. Each step lowers it by 0.05, so a full fade
    /// takes about 20 steps before the overlay is deactivated.
    /// </summary>
    public void FadeOutCountdown()
    {
        // The 2.5 argument is the timer's length, but restarting at zero on every tick means the
        // fade runs per tick rather than over those 2.5 seconds. A fade already running is
        // cleared, so fades started together do not stack.
        if (this.countdownFadeTimer != null)
        {
            this.countdownFadeTimer.Clear();
        }
        var fadeTimer = this.countdownFadeTimer = new Timer(this.time, 2.5f);
        fadeTimer.Ticked += (sender, e) => 
        {
            if (this.countdownTimerCanvasGroup.alpha > 0)
            {
                this.countdownTimerCanvasGroup.alpha = this.countdownTimerCanvasGroup.alpha - 0.05f;
                
                fadeTimer.StartOver(0);
            }
            else
            {
                this.countdownTimerGameObject.SetActive(false);
            }
        };

        fadeTimer.Start();
    }

    /// <summary>
    /// Example: message A sets the counter to 1, and message B arrives during A's hold and sets it
    /// to 2. When A wakes, 1 no longer matches 2, so it exits and only B fades the panel.
    /// </summary>
    private IEnumerator FadeOutAnswerResponseText(float waitSecs)
    {
        // The message stays fully visible for waitSecs before the fade begins. Every caller sets
        // alpha to 1 (or relies on it) before starting this. A later message ends this fade.
        var fadeCount = ++this.answerResponseFadeCount;
        yield return new WaitForSeconds(waitSecs);
        if (fadeCount != this.answerResponseFadeCount)
        {
            yield break;
        }

        var fadeTimer = new Timer(this.time, 2.5f);
        var answerResponseCanvasGroup = answerResponsePanel.GetComponent<CanvasGroup>();
        fadeTimer.Ticked += (sender, e) => 
        {
            // Checked on every tick as well, so a message arriving mid-fade stops this fade
            // without touching alpha or restarting its timer.
            if (fadeCount != this.answerResponseFadeCount)
            {
                return;
            }
            if (answerResponseCanvasGroup.alpha > 0)
            {
                answerResponseCanvasGroup.alpha = answerResponseCanvasGroup.alpha - 0.05f;
                
                fadeTimer.StartOver(0);
            }
            else
            {
                // At zero alpha the panel is hidden and its text cleared. Passing true lets
                // GetComponentInChildren find the Text even though the panel is now inactive.
                answerResponsePanel.SetActive(false);
                answerResponsePanel.GetComponentInChildren<Text>(true).text = string.Empty;
            }
        };
        fadeTimer.Start();
    }

    /// <summary>
    /// Public handler for the back-to-menu button that appears when the match ends. It relabels and
    /// disables the cancel-connecting button and hides the lane label. Then it sets the
    /// authentication-bypass flag, disconnects, shows the teleporting notice and loads the main
    /// menu.
    /// </summary>
    public void ReturnToMainMenuButtonPressed()
    {
        this.cancelConnectingButton.GetComponentInChildren<Text>().text = "Returning to main menu...";
        this.cancelConnectingButton.interactable = false;
        this.laneLabelObject.SetActive(false);
        
        StateStore.Set("Bypass Authentication Menu", true);
        
        this.client.Disconnect();
        
        this.teleportingNotificationGameObject.SetActive(true);
        SceneManager.LoadScene("Main Menu");
    }
}
