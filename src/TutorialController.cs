/*
 * Drives the in-match help menu and the guided tutorials, all shown through one Animation
 * component. Match callbacks wired in Awake and Start cache the local player's CharacterMovement,
 * show the help toggle, and reset the objective checkmarks on each question. The toggle, which the
 * slash or question key also flips, opens the menu while freezing movement and gooping and holding
 * a cursor; switching it off tears all of that back down. The movement tutorial is a coroutine
 * that plays a named clip for each step and polls input or movement events until the step is met.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour {
	#region Events

	public event EventHandler<GameObjectEventArgs> ShowedTutorial;

	/// <summary>
	/// Raised from Update with the GameObject of the canvas group the player dismissed.
	/// </summary>
	public event EventHandler<GameObjectEventArgs> PlayerDismissedTutorial;

	#endregion

	#region Enums

	public enum TutorialMode {
		Passive,
		Interruptive
	}

	#endregion

	#region Fields

	/// <summary>
	/// Clip-name prefix for each control scheme; every movement-tutorial clip is this text plus a
	/// step, so TiltAndTurn with Run Forward plays "Tilt Controls Run Forward". Automatic has no
	/// entry, so it is remapped before any lookup.
	/// </summary>
	static readonly Dictionary<Controls, string> ControlSchemeGroupNames = new Dictionary<Controls, string>() {
		{ Controls.MouseAndKeyboard, "Keyboard Controls" },
		{ Controls.SlideAndTap, "Thumb Controls" },
		{ Controls.TiltAndTurn, "Tilt Controls" }
	};

	[SerializeField] TutorialMode mode = TutorialMode.Passive;

	[SerializeField] GameObject desktopTutorialToggleGameObject;
	[SerializeField] GameObject mobileTutorialToggleGameObject;

	[SerializeField] GameObject tutorialMenuPanelGameObject;
	[SerializeField] GameObject tutorialDropdown;
	[SerializeField] Animation tutorialAnimation;
	/// <summary>
	/// Pause placed before most movement-tutorial steps, including after each Accomplished clip.
	/// </summary>
	[SerializeField] float secondsBetweenMovementTutorials;

	[SerializeField] GameObject desktopTutorialPromptGameObject;
	[SerializeField] GameObject mobileTutorialPromptGameObject;

	[SerializeField] CanvasGroup collectFuelCellsAlpha;
	[SerializeField] CanvasGroup blueCheckAlpha;
	[SerializeField] CanvasGroup redCheckAlpha;
	[SerializeField] CanvasGroup greenCheckAlpha;
	[SerializeField] CanvasGroup yellowCheckAlpha;
	[SerializeField] CanvasGroup bonusCheckAlpha;
	[SerializeField] CanvasGroup takeCellsToTerminalAlpha;

	[SerializeField] LeaderboardOverlay leaderboardOverlay;

	[SerializeField] GameObject gettingStartedGuideGameObject;
	
	/// <summary>
	/// Labels whose font size is raised to 64 on one specific device model in Awake.
	/// </summary>
	[SerializeField] Text[] textCircles;

	VelocityClient client;
	InputProvider input;
	QuestionController questionController;
	CharacterMovement movement;
	/// <summary>
	/// Last look handler the movement tutorial subscribed, kept so CancelMovementTutorial can
	/// unsubscribe it after the coroutine is stopped.
	/// </summary>
	EventHandler<LookedEventArgs> lessonLookedHandler;
	/// <summary>
	/// While set, any interaction anywhere on screen dismisses it in Update.
	/// </summary>
	CanvasGroup interruptingCanvasGroup;
	AudioSource tutorialAudio;
	Toggle helpToggle;
	PlayerProfile playerProfile;
	FullScreenManager fullScreenManager;

	HUD hud;
	/// <summary>
	/// Cursor hold taken when the menu opens and released in DismissTutorialDropdown; null when
	/// nothing is held.
	/// </summary>
	Requisition requiredCursor;

	/// <summary>
	/// Tell the toggle-off and match-end paths which cancel routine to run.
	/// </summary>
	bool movementTutorialIsPlaying = false;
	bool objectivesTutorialIsPlaying = false;
	/// <summary>
	/// Decide which checkmarks StartObjectivesTutorial shows; all are cleared whenever a question
	/// is asked.
	/// </summary>
	bool hasBlueFuelCell;
	bool hasRedFuelCell;
	bool hasGreenFuelCell;
	bool hasYellowFuelCell;
	bool hasBonusFuelCell;

	#endregion

	#region MonoBehavior Messages

	void Awake() {
		client = FindObjectOfType<VelocityClient>();
		input = FindObjectOfType<InputProvider>();
		playerProfile = FindObjectOfType<PlayerProfile> ();
		hud = FindObjectOfType<HUD>();
		fullScreenManager = FindObjectOfType<FullScreenManager> ();
		tutorialAudio = GetComponent<AudioSource> ();

		// Match wiring needs the client; without it no movement is cached and the fuel-cell state
		// is never reset.
		if (client != null) {
			FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(match => {
				questionController = FindObjectOfType<QuestionController>();
				match.PlayerJoined += (sender, e) => {
					if (e.IsLocalPlayer) {
						// Aspect-ratio changes are allowed only while the local player is in a
						// match; MatchEnded turns this off again.
						fullScreenManager.AllowAspectRatioChange = true;
						movement = e.Player.Avatar.GetComponent<CharacterMovement>();
						// Each new question hides the terminal line and every checkmark and
						// forgets which cells were held, so a later objectives tutorial starts
						// empty.
						questionController.AskedQuestion += (askedSender, askedArgs) => {
							takeCellsToTerminalAlpha.alpha = 0f;
							blueCheckAlpha.alpha = 0f;
							redCheckAlpha.alpha = 0f;
							greenCheckAlpha.alpha = 0f;
							yellowCheckAlpha.alpha = 0f;
							bonusCheckAlpha.alpha = 0f;
							hasBlueFuelCell = false;
							hasRedFuelCell = false;
							hasGreenFuelCell = false;
							hasYellowFuelCell = false;
							hasBonusFuelCell = false;
						};
					}
				};
			});
		}

		// Exact device-model match; every other device keeps the font size set in the editor.
		if ((SystemInfo.deviceModel == "Amazon KFFOWI")) //Kindle Fire
		{
			foreach (Text text in textCircles) {
				text.fontSize = 64;
			}
		}
	}

	/// <summary>
	/// Wires the help toggle once the local player joins, and tears the tutorial down when the
	/// match ends.
	/// </summary>
	void Start() {
		FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match => {
			match.PlayerJoined += (sender, e) => {
				if (e.IsLocalPlayer) {
					desktopTutorialToggleGameObject.SetActive (true);

					CanvasGroup desktopToggleCanvasGroup = desktopTutorialPromptGameObject.GetComponent<CanvasGroup> ();
					desktopToggleCanvasGroup.alpha = 1f;
					helpToggle = desktopTutorialToggleGameObject.GetComponent<Toggle> ();

					if (helpToggle != null)
					{
						// The listener ignores the passed status, because TutorialButtonPressed
						// reads isOn from the toggle itself.
						helpToggle.onValueChanged.AddListener(status => {
							TutorialButtonPressed(helpToggle, status);
						});

						// Each match starts with the menu closed.
						helpToggle.isOn = false;
					}
				}
			};

			// The stop clip plays now, the animation halts 0.5 s later and the dropdown closes on
			// the next frame; then the toggle is hidden and aspect-ratio changes are disallowed
			// again.
			match.MatchEnded += (sender, e) => {
				tutorialAnimation.Play ("Stop Tutorial");
				StartCoroutine (StopAnimation (0.5f));
				StartCoroutine (DismissTutorialDropdown ());

				if (movementTutorialIsPlaying) {
					CancelMovementTutorial ();
				}

				helpToggle = desktopTutorialToggleGameObject.GetComponent<Toggle>();
				if (helpToggle != null)
				{
					helpToggle.isOn = false;
					helpToggle.gameObject.SetActive(false);
				}

				fullScreenManager.AllowAspectRatioChange = false;
			};
		});
	}

	void Update() {
		// Changing isOn fires the listener added in Start, so the keys behave the same as clicking
		// the toggle.
		if (helpToggle != null && (Input.GetKeyDown(KeyCode.Slash) || Input.GetKeyDown(KeyCode.Question))) {
			helpToggle.isOn = !helpToggle.isOn;
		}

		int interactionId;
		// Claims an interaction over the whole screen rect. On success, movement input comes back,
		// the group stops blocking raycasts and PlayerDismissedTutorial is raised. Clearing the
		// field means this runs once per interruption.
		if (interruptingCanvasGroup != null && input.ClaimContainedInteraction(new Rect(0, 0, Screen.width, Screen.height), out interactionId, true)) {
			movement.AcceptsInput = true;
			interruptingCanvasGroup.blocksRaycasts = false;
			OnPlayerDismissedTutorial (new GameObjectEventArgs() { GameObject = interruptingCanvasGroup.gameObject });
			interruptingCanvasGroup = null;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// On: opens the menu, freezes movement if it is cached, disables gooping and requires a HUD
	/// cursor. Off: plays the stop clip, halts it after 0.5 s, closes the menu next frame, cancels
	/// any running tutorial and hides the leaderboard overlay. The choice comes from
	/// pressedToggle.isOn, not from status, and a null toggle does nothing.
	/// </summary>
	public void TutorialButtonPressed(Toggle pressedToggle, bool status) {
		if (pressedToggle != null) {
			if (pressedToggle.isOn) {
				tutorialMenuPanelGameObject.SetActive (true);
				if (movement != null)
				{
				movement.AcceptsInput = false;
				}
				client.AllowsGooping = false;

				// Paired with Relinquish in DismissTutorialDropdown.
				requiredCursor = hud.AvailableCursor.Require();
			} else {
				tutorialAnimation.Play ("Stop Tutorial");
				StartCoroutine (StopAnimation (0.5f));
				StartCoroutine (DismissTutorialDropdown ());

				if (movementTutorialIsPlaying) {
					CancelMovementTutorial();
				}
				if (objectivesTutorialIsPlaying)
				{
					CancelObjectivesTutorial();
				}
				if (leaderboardOverlay.IsShown)
				{
					leaderboardOverlay.Hide ();
				}
			}
		}
	}

	/// <summary>
	/// Waits one frame, then closes the guide and the menu and gives back movement, gooping and the
	/// cursor, undoing the toggle-on branch.
	/// </summary>
	IEnumerator DismissTutorialDropdown() {
		yield return null;

		if (gettingStartedGuideGameObject.activeSelf) {
			gettingStartedGuideGameObject.SetActive (false);
		}

		tutorialMenuPanelGameObject.SetActive (false);
		if (movement != null) {
			movement.AcceptsInput = true;
		}
		client.AllowsGooping = true;

		if (requiredCursor != null) {
			requiredCursor.Relinquish();
			// Cleared so a second dismissal does not relinquish the same hold twice.
			requiredCursor = null;
		}
	}

	public void ShowGettingStartedGuide() {
		gettingStartedGuideGameObject.SetActive (true);
	}

	public void StartMovementTutorial() {
		StartCoroutine (DismissTutorialDropdown ());
		ShowMovementTutorial ();
	}

	/// <summary>
	/// Closes the menu next frame and shows the collect heading. The terminal line, the sound and
	/// the checkmarks appear only if a blue, red, green or yellow cell is held. The bonus check
	/// needs one of those too: a bonus cell alone shows nothing more, while bonus plus red shows
	/// both checks.
	/// </summary>
	public void StartObjectivesTutorial() {
		StartCoroutine (DismissTutorialDropdown ());
		collectFuelCellsAlpha.alpha = 1;
		objectivesTutorialIsPlaying = true;
		if (hasBlueFuelCell || hasRedFuelCell || hasGreenFuelCell || hasYellowFuelCell) {
			tutorialAudio.Play ();
			takeCellsToTerminalAlpha.alpha = 1;
			if (hasBlueFuelCell) {
				blueCheckAlpha.alpha = 1;
			}
			if (hasRedFuelCell) {
				redCheckAlpha.alpha = 1;
			}
			if (hasGreenFuelCell) {
				greenCheckAlpha.alpha = 1;
			}
			if (hasYellowFuelCell) {
				yellowCheckAlpha.alpha = 1;
			}
			if (hasBonusFuelCell) {
				bonusCheckAlpha.alpha = 1;
			}
		}	
	}

	/// <summary>
	/// Plays animationClip after delay seconds.
	/// </summary>
	IEnumerator PlayAnimation(string animationClip, float delay) {
		yield return new WaitForSeconds(delay);
		tutorialAnimation.Play(animationClip);
	}

	/// <summary>
	/// Called with a 0.5 s delay so the Stop Tutorial clip starts before the animation is halted.
	/// </summary>
	IEnumerator StopAnimation(float delay) {
		yield return new WaitForSeconds (delay);
		tutorialAnimation.Stop ();
	}

	#endregion

	#region Movement Tutorials

	void ShowMovementTutorial() {
		// Each direction must be held for one second with alignment above 0.25.
		StartCoroutine(PresentMovementTutorials(client.Controls, 1,0.25f));
	}

	/// <summary>
	/// Steps run in this order: run, where tilt adds a stand-still first and skips left and right;
	/// run finished; turn left and right; look up and down; jump; finished. The toggle is then
	/// switched off. Each timed step counts the seconds held and resets to zero on any failing
	/// frame; for example, forward held 0.8 s and then released starts again at 0.
	/// </summary>
	IEnumerator PresentMovementTutorials(Controls controlScheme, float requiredSecondsAligned, float minAlignment = 0.25f) {
		movementTutorialIsPlaying = true;
		// Automatic becomes MouseAndKeyboard because the name table has no Automatic entry and its
		// indexer would throw.
		controlScheme = controlScheme == Controls.Automatic ? Controls.MouseAndKeyboard: controlScheme;

		tutorialAnimation.Play(string.Format("{0} Run Preamble", ControlSchemeGroupNames[controlScheme]));
		if (controlScheme == Controls.TiltAndTurn) {
			yield return new WaitForSeconds (this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play (string.Format ("{0} Stand Still", ControlSchemeGroupNames [controlScheme]));
			var secondsAligned = 0f;
			while (secondsAligned < requiredSecondsAligned) {
				// Both move and look input must read exactly zero, so any movement or look
				// restarts the count.
				if (client.ControlScheme.MoveInput == Vector2.zero && client.ControlScheme.LookInput == Vector2.zero) {
					secondsAligned += Time.deltaTime;
				} else {
					secondsAligned = 0f;
				}

				yield return null;
			}

			tutorialAnimation.Play (string.Format ("{0} Stand Still Accomplished", ControlSchemeGroupNames [controlScheme]));
			tutorialAudio.Play ();
		}

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

		tutorialAnimation.Play(string.Format("{0} Run Forward", ControlSchemeGroupNames[controlScheme]));
		
		{
			var secondsAligned = 0f;
			while (secondsAligned < requiredSecondsAligned) {
				// The move input must stay aligned with the step's direction above minAlignment on
				// every frame until the count reaches requiredSecondsAligned.
				if (client.ControlScheme.MoveInput.AlignmentWith(Vector2.up) > minAlignment) {
					secondsAligned += Time.deltaTime;
				} else {
					secondsAligned = 0f;
				}

				yield return null;
			}
		}

		tutorialAnimation.Play(string.Format("{0} Run Forward Accomplished", ControlSchemeGroupNames[controlScheme]));
		tutorialAudio.Play();

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

		tutorialAnimation.Play(string.Format("{0} Run Backward", ControlSchemeGroupNames[controlScheme]));

		{
			var secondsAligned = 0f;
			while (secondsAligned < requiredSecondsAligned) {
				if (client.ControlScheme.MoveInput.AlignmentWith(-Vector2.up) > minAlignment) {
					secondsAligned += Time.deltaTime;
				} else {
					secondsAligned = 0f;
				}

				yield return null;
			}
		}

		tutorialAnimation.Play(string.Format("{0} Run Backward Accomplished", ControlSchemeGroupNames[controlScheme]));
		tutorialAudio.Play();

		if (controlScheme != Controls.TiltAndTurn) {
			yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play(string.Format("{0} Run Left", ControlSchemeGroupNames[controlScheme]));

			{
				var secondsAligned = 0f;
				while (secondsAligned < requiredSecondsAligned) {
					if (client.ControlScheme.MoveInput.AlignmentWith(-Vector2.right) > minAlignment) {
						secondsAligned += Time.deltaTime;
					} else {
						secondsAligned = 0f;
					}

					yield return null;
				}
			}
			tutorialAnimation.Play(string.Format("{0} Run Left Accomplished", ControlSchemeGroupNames[controlScheme]));
			tutorialAudio.Play();

			yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play(string.Format("{0} Run Right", ControlSchemeGroupNames[controlScheme]));

			{
				var secondsAligned = 0f;
				while (secondsAligned < requiredSecondsAligned) {
					if (client.ControlScheme.MoveInput.AlignmentWith(Vector2.right) > minAlignment) {
						secondsAligned += Time.deltaTime;
					} else {
						secondsAligned = 0f;
					}

					yield return null;
				}
			}

			tutorialAnimation.Play(string.Format("{0} Run Right Accomplished", ControlSchemeGroupNames[controlScheme]));
			tutorialAudio.Play();
		}

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

		tutorialAnimation.Play(string.Format("{0} Run Finished", ControlSchemeGroupNames[controlScheme]));

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

		tutorialAnimation.Play(string.Format("{0} Turn Look Preamble", ControlSchemeGroupNames[controlScheme]));

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

		tutorialAnimation.Play(string.Format("{0} Turn Left", ControlSchemeGroupNames[controlScheme]));

		{
			var degreesTurned = 0f;
			// Left turns arrive as non-positive x and are summed as positive degrees, and any
			// rightward event resets the sum. For example, events of -20, -20 and -10 total 50 and
			// finish the step, but -30 followed by +5 resets to 0.
			EventHandler<LookedEventArgs> lookedHandler = (sender, e) => {
				if (e.EulerAngles.x <= 0) {
					degreesTurned -= e.EulerAngles.x;
				} else {
					degreesTurned = 0;
				}
			};
			// The handler is removed when the loop ends, or by CancelMovementTutorial if the
			// coroutine is stopped mid-step.
			movement.Looked += lessonLookedHandler = lookedHandler;

			// Looked events update the sum; the loop only yields frames until the sum reaches 45.
			while (degreesTurned < 45) {
				yield return null;
			}

			movement.Looked -= lookedHandler;
		}

		tutorialAnimation.Play(string.Format("{0} Turn Left Accomplished", ControlSchemeGroupNames[controlScheme]));
		tutorialAudio.Play();

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);
		
		tutorialAnimation.Play(string.Format("{0} Turn Right", ControlSchemeGroupNames[controlScheme]));

		{
			var degreesTurned = 0f;
			// Mirror of the left turn: positive x adds up and negative x resets.
			EventHandler<LookedEventArgs> lookedHandler = (sender, e) => {
				if (e.EulerAngles.x >= 0) {
					degreesTurned += e.EulerAngles.x;
				} else {
					degreesTurned = 0;
				}
			};
			// Overwrites the stored handler, which was already unsubscribed when the left-turn
			// loop ended.
			movement.Looked += lessonLookedHandler = lookedHandler;

			while (degreesTurned < 45) {
				yield return null;
			}

			movement.Looked -= lookedHandler;
		}

		tutorialAnimation.Play(string.Format("{0} Turn Right Accomplished", ControlSchemeGroupNames[controlScheme]));
		tutorialAudio.Play();

		if (controlScheme == Controls.TiltAndTurn) {
			yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play(string.Format("{0} Look Preamble", ControlSchemeGroupNames[controlScheme]));
		}

		// Inverted mouse users get their own clips but the same angle test: up ends at 30 or more,
		// down at -30 or less.
		if (controlScheme == Controls.MouseAndKeyboard && playerProfile.InvertedMouseLook == 1) {
			yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play(string.Format("{0} Inverted Look Up", ControlSchemeGroupNames[controlScheme]));

			// Polls the vertical angle each frame with no timer, so the angle only has to be
			// reached, not held.
			while (movement.VerticalLookAngle < 30) {
				yield return null;
			}

			tutorialAnimation.Play(string.Format("{0} Inverted Look Up Accomplished", ControlSchemeGroupNames[controlScheme]));
			tutorialAudio.Play();

			yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play(string.Format("{0} Inverted Look Down", ControlSchemeGroupNames[controlScheme]));

			while (movement.VerticalLookAngle > -30) {
				yield return null;
			}

			tutorialAnimation.Play(string.Format("{0} Inverted Look Down Accomplished", ControlSchemeGroupNames[controlScheme]));
			tutorialAudio.Play();
		} else {
			yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play(string.Format("{0} Look Up", ControlSchemeGroupNames[controlScheme]));

			while (movement.VerticalLookAngle < 30) {
				yield return null;
			}

			tutorialAnimation.Play(string.Format("{0} Look Up Accomplished", ControlSchemeGroupNames[controlScheme]));
			tutorialAudio.Play();

			yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

			tutorialAnimation.Play(string.Format("{0} Look Down", ControlSchemeGroupNames[controlScheme]));

			while (movement.VerticalLookAngle > -30) {
				yield return null;
			}

			tutorialAnimation.Play(string.Format("{0} Look Down Accomplished", ControlSchemeGroupNames[controlScheme]));
			tutorialAudio.Play();

			// Reached only for tilt, since the inverted branch is for mouse and keyboard only.
			if (controlScheme == Controls.TiltAndTurn) {
				yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

				tutorialAnimation.Play(string.Format("{0} Turn Look Finished", ControlSchemeGroupNames[controlScheme]));
			}
		}

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

		tutorialAnimation.Play(string.Format("{0} Jump", ControlSchemeGroupNames[controlScheme]));

		{
			var didJump = false;
			EventHandler jumpedHandler = null;
			// Unsubscribes itself on the first jump, so the flag is set once and no handler is
			// left attached.
			jumpedHandler = delegate {
				didJump = true;
				movement.Jumped -= jumpedHandler;
			};
			movement.Jumped += jumpedHandler;

			while (!didJump) {
				yield return null;
			}
		}

		tutorialAnimation.Play(string.Format("{0} Jump Accomplished", ControlSchemeGroupNames[controlScheme]));
		tutorialAudio.Play();

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);

		tutorialAnimation.Play(string.Format("{0} Finished", ControlSchemeGroupNames[controlScheme]));

		yield return new WaitForSeconds(this.secondsBetweenMovementTutorials);
		
		// Switching the toggle off goes through the listener wired in Start, which runs the same
		// teardown as the player closing the menu.
		helpToggle = desktopTutorialToggleGameObject.GetComponent<Toggle>();
		if (helpToggle != null)
		{
			helpToggle.isOn = false;
		}

		movementTutorialIsPlaying = false;
	}

	#endregion

	#region Objectives Tutorials
	/// <summary>
	/// Plays one fixed desktop clip whatever the control scheme.
	/// </summary>
	public void ShowHowToThrow() {
		tutorialAnimation.Play ("Game Objective How To Throw Desktop");
	}

	#endregion

	#region Canceling Tutorials
	/// <summary>
	/// Stops every coroutine on this component, not only the tutorial, then detaches the stored
	/// look handler and rewinds the animation.
	/// </summary>
	public void CancelMovementTutorial () {
		StopAllCoroutines();
		if (movement != null) {
			movement.Looked -= lessonLookedHandler;
		}
		tutorialAnimation.Rewind ();
		movementTutorialIsPlaying = false;
	}

	/// <summary>
	/// Also stops every coroutine, then hides the heading, the terminal line and all five
	/// checkmarks.
	/// </summary>
	public void CancelObjectivesTutorial () {
		StopAllCoroutines();
		tutorialAnimation.Stop ();
		tutorialAnimation.Rewind();
		blueCheckAlpha.alpha = 0;
		redCheckAlpha.alpha = 0;
		greenCheckAlpha.alpha = 0;
		yellowCheckAlpha.alpha = 0;
		bonusCheckAlpha.alpha = 0;
		takeCellsToTerminalAlpha.alpha = 0;
		collectFuelCellsAlpha.alpha = 0;
		objectivesTutorialIsPlaying = false;
	}
	#endregion

	#region Leaderboard Overlay
	/// <summary>
	/// The overlay is shown at once, while the menu closes on the next frame.
	/// </summary>
	public void ShowLeaderboardOverlay() {
		StartCoroutine(DismissTutorialDropdown());
		leaderboardOverlay.Show(false);
	}
	#endregion

	#region EventHandlers/EventInvocation

	/// <summary>
	/// Raises the event with this controller as sender, and only when something is subscribed.
	/// </summary>
	void OnShowedTutorial(GameObjectEventArgs e) {
		if (ShowedTutorial != null) {
			ShowedTutorial(this, e);
		}
	}

	void OnPlayerDismissedTutorial(GameObjectEventArgs e) {
		if (PlayerDismissedTutorial != null) {
			PlayerDismissedTutorial(this, e);
		}
	}

	#endregion
}
