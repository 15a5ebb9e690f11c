/*
 * Drives the local player's character from two on-screen slide fields, one for movement and one
 * for looking. Taps on the look field call Ascend, and taps on the move field toggle a GoopSoaker.
 * The scheme starts locked. When the match reports that the local player joined, it binds to that
 * avatar's CharacterMovement, and Update then passes the field values to it every frame while
 * unlocked. Unlocking waits one frame and claims any pending unclaimed input before the fields are
 * enabled again.
 */
using UnityEngine;
using System.Collections;

public class DualFieldControlScheme : MonoBehaviour, IControlScheme {
	public float horizontalLookSpeed;
	public float verticalLookSpeed;

	private CharacterMovement character;
	private InputProvider input;
	private SlideFieldControl moveControl;
	private SlideFieldControl viewControl;
	private bool isLocked;

	public bool IsLocked {
		get {
			return this.isLocked;
		}
		// Locking disables both fields at once, while unlocking goes through the delayed
		// coroutine. Setting the current value again does nothing.
		set {
			if (this.isLocked != value) {
				this.isLocked = value;
				if (value) {
					this.moveControl.enabled = false;
					this.viewControl.enabled = false;
				} else {
					this.StartCoroutine(this.DelayControlUnlock());
				}
			}
		}
	}

	public Vector2 MoveInput {
		get {
			return this.IsLocked ? Vector2.zero : this.moveControl.Value;
		}
	}

	public Vector2 LookInput {
		get {
			return this.IsLocked ? Vector2.zero : this.viewControl.Value;
		}
	}

	private void Reset()
	{
		this.horizontalLookSpeed = 1.5f;
		this.verticalLookSpeed = 1;
	}

	// Use this for initialization
	private void Awake () {
		// Starts locked, so Update and the tap handlers stay idle until something unlocks the
		// scheme.
		this.isLocked = true;
		this.input = FindObjectOfType<InputProvider>();
		this.moveControl = this.FindDescendent("Move Field").GetComponent<SlideFieldControl>();
		this.moveControl.enabled = false;
		this.viewControl = this.FindDescendent("View Field").GetComponent<SlideFieldControl>();
		this.viewControl.enabled = false;

		FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match => {
			match.PlayerJoined += (sender, e) => {
				if (e.IsLocalPlayer) {
					this.character = e.Player.Avatar.GetComponent<CharacterMovement>();
					this.viewControl.Tapped += (jumpSender, jumpArgs) => {
						if (this.isLocked == false) this.character.Ascend();
					};

					// The fire toggle is hooked up only when the avatar has a GoopSoaker, and it
					// acts only while that component is enabled.
					var drencher = e.Player.Avatar.GetComponentInChildren<GoopSoaker>();
					if (drencher != null) {
						this.moveControl.Tapped += (fireSender, fireArgs) => {
							if (this.isLocked == false && drencher.enabled) {
								drencher.Toggle();
							}
						};
					}
				}
			};
		});

		if (this.moveControl == null || this.viewControl == null) {
			this.enabled = false;
		}
	}

    private void Update()
    {
		// Uses character whenever unlocked, so IsLocked must stay true until the local player has
		// joined and character is set.
		if (this.IsLocked == false) {
			// Look input is scaled per axis. With the Reset defaults of 1.5 and 1, a field value
			// of (0.4, 0.2) becomes (0.6, 0.2).
			this.character.Look(new Vector2(this.viewControl.Value.x * this.horizontalLookSpeed, this.viewControl.Value.y * this.verticalLookSpeed));
			this.character.Move(this.moveControl.Value);
		}
    }

    private IEnumerator DelayControlUnlock()
	{
		yield return null;
		// Skips the unlock if the scheme was locked again during the wait frame.
		if (this.isLocked) yield break;
		// Claims every interaction still unclaimed, so the newly enabled fields start without
		// input carried over from before.
		var unclaimed = this.input.GetUnclaimedInteractions(false);
		for (var i = 0; i < unclaimed.Length; i++) this.input.ClaimInteraction(unclaimed[i].id);
		this.moveControl.enabled = true;
		this.viewControl.enabled = true;
	}
}
