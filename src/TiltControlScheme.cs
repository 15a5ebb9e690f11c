/*
 * Maps device tilt and two touch fields onto the local player's character. On each unlocked frame,
 * the gyroscope's Turn and Tilt combine with the jump field's slide value into look and move
 * vectors, shaped by reverseMode, which are passed to CharacterMovement. A tap on the fire field
 * toggles the avatar's GoopSoaker, and a tap on the jump field makes it Ascend. The scheme starts
 * locked. Locking disables both fields and zeroes MoveInput and LookInput, while unlocking waits a
 * frame in DelayControlUnlock before it re-enables them.
 */
using UnityEngine;
using System;
using System.Collections;

public class TiltControlScheme : MonoBehaviour, IControlScheme
{
	public float horizontalLookSpeed;
	public float verticalLookSpeed;
	public float horizontalSlideLookSpeed;

	public ReverseMovementMode reverseMode;
	

	private InputProvider input;
	private CharacterMovement character;

	private GyroscopeControl gyroscopeControl;
	private TapFieldControl fireControl;
	private SlideFieldControl jumpControl;

	private bool isLocked;
	private Vector2 moveVector;
	private Vector2 lookVector;

	public bool IsLocked
	{
		get
		{
			return this.isLocked;
		}

		set
		{
			// Acting only on a real change keeps repeated unlocks from starting extra coroutines.
			if (this.isLocked != value)
			{
				this.isLocked = value;

				if (value)
				{
					// Fields are disabled at once on lock but enabled only after a frame on
					// unlock.
					this.fireControl.enabled = false;
					this.jumpControl.enabled = false;
				}
				else
				{
					this.StartCoroutine(this.DelayControlUnlock());
				}
			}
		}
	}


	public Vector2 MoveInput
	{
		get
		{
			return this.IsLocked ? Vector2.zero : this.moveVector;
		}
	}

	public Vector2 LookInput
	{
		get
		{
			return this.IsLocked ? Vector2.zero : this.lookVector;
		}
	}

	void Reset()
	{
		this.verticalLookSpeed = 1f;
	}

	void Awake()
	{
		// Starts locked so Update never uses character before a local player has joined.
		this.isLocked = true;

		this.input = FindObjectOfType<InputProvider>();

		this.gyroscopeControl = this.FindDescendent("Gyroscope Control").GetComponent<GyroscopeControl>();
		this.fireControl = this.FindDescendent("Fire Field").GetComponent<TapFieldControl>();
		this.fireControl.enabled = false;
		this.jumpControl = this.FindDescendent("Jump Field").GetComponent<SlideFieldControl>();
		this.jumpControl.enabled = false;

		FindObjectOfType<MatchProvider>().ProvideMatch<Match>(delegate (Match match)
        {
			match.PlayerJoined += delegate (object sender, PlayerJoinedEventArgs e)
			{
				if (e.IsLocalPlayer)
				{
					this.character = e.Player.Avatar.GetComponent<CharacterMovement>();

					// Handlers are added only for the local player, and each checks the lock again
					// because a field may still fire while locking is under way.
					this.jumpControl.Tapped += delegate (object jumpSender, EventArgs jumpArgs)
					{
						if (!this.isLocked)
						{
							this.character.Ascend();
						}
					};

					GoopSoaker drencher = e.Player.Avatar.GetComponentInChildren<GoopSoaker>();
					// Avatars without a GoopSoaker get no fire handler, so taps on the fire field
					// do nothing.
					if (drencher != null)
					{
						this.fireControl.Tapped += delegate (object fireSender, EventArgs fireArgs)
						{
							if (!this.isLocked && drencher.enabled)
							{
								drencher.Toggle();
							}
						};
					}
				}
			};
        });

		// Without a gyroscope control the scheme turns itself off and never reads input.
		if (this.gyroscopeControl == null)
		{
			this.enabled = false;
		}
	}

	void Update()
	{
		if (!this.IsLocked)
		{
			this.lookVector = Vector2.zero;
			this.moveVector = Vector2.zero;

			// The modes differ only when Tilt is negative (moving backward); forward, all four
			// give look x = Turn*horizontalLookSpeed + slide.x*horizontalSlideLookSpeed.
			switch (this.reverseMode)
			{
				case ReverseMovementMode.NormalTurn:
					this.lookVector = new Vector2(
						(this.gyroscopeControl.Turn * this.horizontalLookSpeed) + (this.jumpControl.Value.x * this.horizontalSlideLookSpeed),
						this.jumpControl.Value.y * this.verticalLookSpeed);

					moveVector = new Vector2(0f, this.gyroscopeControl.Tilt);

					break;

				case ReverseMovementMode.InverseTurn:
					// Reversing flips the gyroscope turn: with Tilt -0.3, Turn 0.5 and speed 2,
					// the turn term is -1 while the slide term keeps its sign.
					this.lookVector = new Vector2(
						(this.gyroscopeControl.Tilt >= 0f ? 1 : -1) * (this.gyroscopeControl.Turn * this.horizontalLookSpeed) + (this.jumpControl.Value.x * this.horizontalSlideLookSpeed),
						this.jumpControl.Value.y * this.verticalLookSpeed);

					moveVector = new Vector2(0f, this.gyroscopeControl.Tilt);

					break;

				case ReverseMovementMode.NoTurn:
					// Reversing drops horizontal look entirely, including the slide part.
					this.lookVector = new Vector2(
						this.gyroscopeControl.Tilt >= 0f ? (this.gyroscopeControl.Turn * this.horizontalLookSpeed) + (this.jumpControl.Value.x * this.horizontalSlideLookSpeed) : 0f,
						this.jumpControl.Value.y * this.verticalLookSpeed);

					moveVector = new Vector2(0f, this.gyroscopeControl.Tilt);

					break;

				case ReverseMovementMode.Strafe:
					this.lookVector = new Vector2(
						this.gyroscopeControl.Tilt >= 0f ? (this.gyroscopeControl.Turn * this.horizontalLookSpeed) + (this.jumpControl.Value.x * this.horizontalSlideLookSpeed) : 0f,
						this.jumpControl.Value.y * this.verticalLookSpeed);

					// Reversing turns Turn into sideways movement: Tilt -0.3, Turn 0.5 gives move
					// (0.5, -0.3) and no horizontal look.
					moveVector = new Vector2(this.gyroscopeControl.Tilt >= 0f ? 0 : this.gyroscopeControl.Turn, this.gyroscopeControl.Tilt);

					break;
			}

			this.character.Look(this.lookVector);
			this.character.Move(this.moveVector);
		}
	}

	// Wait one frame before accepting control. This gives the player a chance to release the button when their vehicle spawns.
	IEnumerator DelayControlUnlock()
	{
		yield return null;
		// If the scheme was locked again during the waited frame, the fields stay disabled.
		if (this.isLocked)
		{
			yield break;
		}

		// Claims every touch already down so the fields can't read a press held through the spawn
		// as a new tap or slide.
		Interaction[] interactions = this.input.GetUnclaimedInteractions(false);
		foreach (Interaction interaction in interactions)
		{
			this.input.ClaimInteraction(interaction.id);
		}

		this.fireControl.enabled = true;
		this.jumpControl.enabled = true;
	}
}
