/*
 * Drives a networked first-person character through its CharacterController. On the local player,
 * Update turns buffered move and look input into velocity each frame, switching between the
 * grounded mover Run and the airborne mover Fly, adding gravity while falling, and running a timed
 * jump. At each send interval the local player sends its position, look angles, velocity and
 * airborne flag to the server. The server accepts the position only within maxPositionDifference,
 * otherwise pushes its own position back, and then relays the state to the other clients. Remote
 * copies either snap to each relayed state or, when correctsSimply is false, follow an
 * interpolated state taken from a timestamped buffer. Jump and fall events are relayed the same
 * way, so remote copies raise them too.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;


[RequireComponent(typeof(CharacterController))]
public class CharacterMovement : NetworkBehaviour
{
	// Tunable parameters
	#region
	// Movement
	public float groundSpeed;
	public float aerialSpeed;
	public float horizontalLookSpeed;
	public float verticalLookSpeed;
	public float jumpHeight;
	public float accelerationThrottle;
	public float aerialAccelerationThrottle;
	public float aerialDeceleration;
	public bool amplifiesAerialDeceleration;
	public float landingMomentumFactor;
	public float groundInertia;
	public float tractionSpeed;
	public float jumpDuration;
	public float fallAcceleration;
	public float minLookAngle;
	public float maxLookAngle;

	// Networking
	public float continuityDuration;
	public bool correctsSimply;
	public float maxPositionDifference;
	public float remotePlayerStateDelay;
	#endregion
	
	
	/// <summary>
	/// One networked snapshot; the buffer blends every field of two snapshots with the same
	/// fraction.
	/// </summary>
	protected sealed class MovementState
	{
		public MovementState(Vector3 position, float horizontalRotation, float verticalRotation, Vector3 velocity)
		{
			Position = position;
			HorizontalRotation = horizontalRotation;
			VerticalRotation = verticalRotation;
			Velocity = velocity;
		}
		
		public Vector3 Position { get; private set; }
		public float HorizontalRotation { get; private set; }
		public float VerticalRotation { get; private set; }
		public Vector3 Velocity { get; private set; }
	}
	
	
	public event EventHandler<MovedEventArgs> Moved;
	public event EventHandler<LookedEventArgs> Looked;
	public event EventHandler Jumping;
	public event EventHandler Jumped;
	public event EventHandler Falling;
	public event EventHandler Fell;
	
	protected Match match;
	protected CharacterController character;
	protected TimeProvider time;
	protected Transform viewTransform;
	protected Timer movementContinuityTimer;
	protected Timer stateSyncTimer;
	protected TimestampedBuffer<MovementState> movementBuffer;
	/// <summary>
	/// Null means there is no recent move input, and Update then moves with a zero vector. The
	/// continuity timer clears this continuityDuration seconds after the last nonzero input, so
	/// short gaps between input events do not stop the character.
	/// </summary>
	protected Vector2? movementVector;
	/// <summary>
	/// Holds look input for one frame only: Update applies it once and then clears it.
	/// </summary>
	protected Vector2? lookVector;
	protected float verticalLookAngle;
	protected bool isFalling;
	
	public bool IsJumping { get; protected set; }
	public bool IsFalling
	{
		get { return isFalling; }
		// Only a change raises an event: false to true raises Falling, and true to false raises
		// Fell. Setting the same value again does nothing. Fell ends a jump, and on the local
		// player it is forwarded to the server.
		set
		{
			if (isFalling == false && value == true)
			{
				isFalling = value;
				OnFalling(EventArgs.Empty);
			} else if (isFalling == true && value == false)
			{
				isFalling = value;
				OnFell(EventArgs.Empty);
			}
		}
	}
	public bool IsAirborne { get; set; }
	/// <summary>
	/// Per-frame movement strategy. Update compares it with Run and Fly to detect landing and
	/// leaving the ground, so any other delegate assigned here skips those transitions.
	/// </summary>
	public Action<Vector2> Mover { get; set; }
	/// <summary>
	/// Optional replacement for Jump when ascending. ReleaseAscend calls AscensionReleaser only
	/// when this is set.
	/// </summary>
	public Action Ascender { get; set; }
	public Action AscensionReleaser { get; set; }
	public Vector3 Velocity { get; set; }
	public float VerticalLookAngle
	{
		get { return verticalLookAngle; }
		protected set
		{
			// With the Reset range of -75 to 90, setting 100 stores 90. The view is pitched by the
			// negated angle because a positive Euler x looks down.
			this.verticalLookAngle = value.Clamp(minLookAngle, maxLookAngle);
			if (viewTransform != null)
				viewTransform.localRotation = Quaternion.Euler(-verticalLookAngle, 0, 0);
		}
	}
	public bool AcceptsInput { get; set; }
	
	
	protected void Reset()
	{
		groundSpeed = 30;
		aerialSpeed = 10;
		tractionSpeed = 15;
		accelerationThrottle = 75;
		amplifiesAerialDeceleration = true;
		jumpHeight = 5;
		jumpDuration = 2;
		fallAcceleration = 9.8f;
		minLookAngle = -75;
		maxLookAngle = 90;
		continuityDuration = 0.06666667f;
	}
	
	protected void Awake()
	{
		Mover = Run;
		character = gameObject.GetComponent<CharacterController>();
		var camera = gameObject.GetComponentInChildren<Camera>();
		if (camera != null)
		{
			viewTransform = camera.transform;
			VerticalLookAngle = 0;
		}
		
		var matchProvider = FindObjectOfType<MatchProvider>();
		// The match arrives through a callback and can still be null here; Start stamps its first
		// sample with 0 in that case.
		matchProvider.ProvideMatch<Match>(providedMatch => match = providedMatch);
		
		time = FindObjectOfType<TimeProvider>();
		// The buffer's blend function interpolates position, both rotations and velocity by the
		// same t.
		movementBuffer = new TimestampedBuffer<MovementState>((a, b, t) =>
		{
			return new MovementState(
				VectorExtensions.Lerp(t, a.Position, b.Position),
				FloatExtensions.Lerp(t, a.HorizontalRotation, b.HorizontalRotation),
				FloatExtensions.Lerp(t, a.VerticalRotation, b.VerticalRotation),
				VectorExtensions.Lerp(t, a.Velocity, b.Velocity));
		});
	}
	
	public override void OnStartLocalPlayer()
	{
		AcceptsInput = true;
		
		movementContinuityTimer = new Timer(time, continuityDuration);
		movementContinuityTimer.Stopped += (sender, e) => movementVector = null;
		
		var match = FindObjectOfType<VelocityMatch>();
		// After each firing the timer restarts from zero, so state is sent once per send interval,
		// but only during Play or PlayFinishing. This uses the VelocityMatch found here, not the
		// match field.
		stateSyncTimer = Timer.StartNew(time, GetNetworkSendInterval());
		stateSyncTimer.Stopped += (sender, e) =>
		{
			if (match.Phase == MatchPhase.Play || match.Phase == MatchPhase.PlayFinishing)
				CmdStateUpdated(transform.position, transform.eulerAngles.y, VerticalLookAngle, Velocity, IsAirborne);
			stateSyncTimer.StartOver(0);
		};
		
		// Jumped and Fell raised on the local copy are forwarded to the server, which raises them
		// on the other copies.
		Jumped += (sender, e) => CmdJumped();
		Fell += (sender, e) => CmdFell();
	}
	
	protected void Start()
	{
		// Seeds the buffer with the spawn state, so remote interpolation has a sample before the
		// first network update arrives.
		movementBuffer.Add(match != null ? match.MatchSeconds : 0, new MovementState(transform.position, transform.eulerAngles.y, VerticalLookAngle, Velocity));
	}
	
	protected void Update()
	{
		if (isLocalPlayer)
		{
			// Order matters: the mover sets horizontal velocity, gravity then changes y, and only
			// then is the controller moved. For example, with fallAcceleration 9.8 and deltaTime
			// 0.02, y drops by 0.196 per frame.
			Mover(movementVector ?? Vector2.zero);
			if (IsFalling)
				Velocity = Velocity.ReplaceY(Velocity.y - fallAcceleration * Time.deltaTime);
			
			character.Move(Velocity * Time.deltaTime);
			if (Velocity.sqrMagnitude > 0)
				OnMoved(new MovedEventArgs(Velocity, IsAirborne));
			
			if (lookVector.HasValue)
			{
				var rotation = new Vector2(
					lookVector.Value.x * horizontalLookSpeed,
					lookVector.Value.y * verticalLookSpeed);
				
				transform.Rotate(0, rotation.x, 0);
				VerticalLookAngle += rotation.y;
				
				OnLooked(new LookedEventArgs(
					Quaternion.Euler(rotation.WithY(0)),
					rotation));
				
				lookVector = null;
			}
			
			// On landing, vertical speed is zeroed and the rest is scaled. With
			// landingMomentumFactor 0.5, (8,-3,6) becomes (4,0,3). Setting IsFalling to false
			// raises Fell, which ends any jump in progress.
			if (Mover == Fly && character.isGrounded)
			{
				Velocity = Velocity.ReplaceY(0);
				Velocity *= landingMomentumFactor;
				IsFalling = false;
				IsAirborne = false;
				Mover = Run;
			}
			else if (Mover == Run && !character.isGrounded)
			{
				IsFalling = true;
				IsAirborne = true;
				Mover = Fly;
			}
		}
		else if (correctsSimply == false)
		{
			// Samples the buffer remotePlayerStateDelay seconds behind the match clock, where
			// samples are more likely to exist on both sides. Position moves toward the sample at
			// up to groundSpeed per second instead of jumping to it.
			var buffered = movementBuffer.GetValue(match.MatchSeconds - remotePlayerStateDelay);
			transform.position = Vector3.MoveTowards(transform.position, buffered.Position, groundSpeed * Time.deltaTime);
			transform.rotation = Quaternion.Euler(Vector3.zero.ReplaceY(buffered.HorizontalRotation));
			VerticalLookAngle = buffered.VerticalRotation;
			Velocity = buffered.Velocity;
		}
	}
	
	[Command(channel = Channels.DefaultUnreliable)]
	private void CmdStateUpdated(Vector3 position, float horizontalLook, float verticalLook, Vector3 velocity, bool isAirborne)
	{
		// The server's own copy is the reference. A claimed position too far from it is refused,
		// and the owning client is snapped back.
		if (transform.position.DistanceTo(position) < maxPositionDifference)
			transform.position = position;
		else
		{
			RpcCorrectPosition(transform.position);
			// The rejected position is neither buffered nor passed on: the server's one is.
			position = transform.position;
		}
		
		// Simple correction applies the state immediately. Otherwise the state is buffered so the
		// server copy interpolates it like any other remote copy.
		if (correctsSimply)
		{
			transform.eulerAngles = transform.eulerAngles.ReplaceY(horizontalLook);
			VerticalLookAngle = verticalLook;
			Velocity = velocity;
			IsAirborne = isAirborne;
		}
		else
		{
			movementBuffer.Add(match.MatchSeconds, new MovementState(
				position,
				horizontalLook,
				verticalLook,
				velocity));
			IsAirborne = isAirborne;
		}
		
		RpcStateUpdated(position, horizontalLook, verticalLook, velocity, isAirborne);
	}
	
	[ClientRpc(channel = Channels.DefaultUnreliable)]
	private void RpcStateUpdated(Vector3 position, float horizontalLook, float verticalLook, Vector3 velocity, bool isAirborne)
	{
		// The owning client ignores the echo of its own state.
		if (!isLocalPlayer)
		{
			if (correctsSimply)
			{
				transform.position = position;
				transform.eulerAngles = transform.eulerAngles.ReplaceY(horizontalLook);
				VerticalLookAngle = verticalLook;
				Velocity = velocity;
				IsAirborne = isAirborne;
			}
			else
			{
				movementBuffer.Add(match.MatchSeconds, new MovementState(
					position,
					horizontalLook,
					verticalLook,
					velocity));
				IsAirborne = isAirborne;
			}
		}
	}
	
	[ClientRpc]
	private void RpcCorrectPosition(Vector3 position)
	{
		transform.position = position;
	}
	
	public void Run(Vector2 direction)
	{
		if (IsAirborne == false)
		{
			if (direction != Vector2.zero)
			{
				// Turns the 2D input into a world-space target velocity of length up to
				// groundSpeed, facing the character's yaw.
				var rotatedDirection = (transform.rotation * direction.WithY(0) * groundSpeed).WithoutY();
				// Example with groundInertia 2: standing still gives interpFactor 1/2, so
				// throttling is 75 × 0.25 = 18.75. At full speed the factor is 1 and throttling is
				// 75. Acceleration therefore builds up as the character gains speed.
				var interpFactor = Velocity.magnitude.InverseLerp(0, groundSpeed)
					.Clamp(0, 1)
					.Lerp(1 / groundInertia, 1);
				
				var throttling = accelerationThrottle * interpFactor.RaisedTo(groundInertia);
				var acceleration = rotatedDirection.Clamp(throttling * Time.deltaTime);
				
				// Horizontal speed never exceeds groundSpeed, and the vertical part is left
				// unchanged.
				Velocity = Vector2.ClampMagnitude(Velocity.WithoutY() + acceleration, groundSpeed)
					.WithY(Velocity.y);
			}
			else
				Velocity -= Vector2.ClampMagnitude(Velocity.WithoutY(), accelerationThrottle * Time.deltaTime).WithY(0);
			// Unless the character is moving upward, as during a jump, vertical speed is pinned to
			// -tractionSpeed, which keeps pressing the controller downward.
			if (Velocity.AlignmentWith(Vector3.up) <= 0)
				Velocity = Velocity.ReplaceY(-tractionSpeed);
		}
	}
	
	public void Fly(Vector2 direction)
	{
		if (IsAirborne == true)
		{
			var desiredDirection = (transform.localRotation * direction.WithY(0)).WithoutY();
			var currentVelocity = Velocity.WithoutY();
			var speedExceeds = currentVelocity.magnitude > aerialSpeed;
			// Below aerialSpeed, input accelerates at aerialSpeed per second. Above it, the
			// acceleration runs from aerialDeceleration when the input opposes motion to
			// aerialSpeed when it matches motion.
			var acceleration =
				speedExceeds
				? desiredDirection * desiredDirection.AlignmentWith(currentVelocity)
					.InverseLerp(-1, 1)
					.Lerp(aerialDeceleration, aerialSpeed)
				: desiredDirection * aerialSpeed;
			// The cap is the larger of aerialSpeed and the current speed. For example, with
			// aerialSpeed 10 while moving at 14, steering can redirect up to 14 but never raise
			// speed above it.
			var accelerationCap = Mathf.Max(aerialSpeed, currentVelocity.magnitude);
			var acceleratedVelocity =
				speedExceeds && amplifiesAerialDeceleration
				? acceleration
				: acceleration.Clamp(aerialAccelerationThrottle);
			
			Velocity = Vector2.ClampMagnitude(Velocity.WithoutY() + acceleratedVelocity * Time.deltaTime, accelerationCap)
				.WithY(Velocity.y);
		}
	}
	
	public void SetVelocity(Vector3 direction)
	{
		Velocity = direction;
	}
	
	public void SetRotation(Quaternion rotation)
	{
		var euler = rotation.eulerAngles;
		transform.eulerAngles = transform.eulerAngles.ReplaceY(euler.y);
		// Euler x runs 0-360 and is positive looking down; the look angle is positive looking up.
		VerticalLookAngle = euler.x > 180f ? 360f - euler.x : -euler.x;
		// Drops any pending look input so this frame does not rotate away from the rotation just
		// set.
		lookVector = null;
	}
	
	[Client]
	public void Look(Vector2 unitInput)
	{
		if (AcceptsInput && isLocalPlayer)
		lookVector = unitInput;
	}
	
	[Client]
	public void Move(Vector2 unitInput)
	{
		if (AcceptsInput && isLocalPlayer)
		{
			// Inputs longer than 1 are normalized, so (1,1) becomes about (0.707, 0.707). Shorter
			// analog inputs are kept as they are.
			movementVector = (unitInput.sqrMagnitude > 1 ? unitInput.normalized : unitInput);
			if (unitInput != Vector2.zero)
				movementContinuityTimer.StartOver();
		}
	}
	
	[Client]
	public void Ascend()
	{
		if (AcceptsInput && isLocalPlayer)
			(Ascender ?? new Action(Jump))();
	}
	
	[Client]
	public void ReleaseAscend()
	{
		if (isLocalPlayer && Ascender != null && AscensionReleaser != null)
			AscensionReleaser();
	}
	
	private void Jump()
	{
		if (character.isGrounded)
		{
			IsJumping = true;
			IsAirborne = true;
			OnJumping(EventArgs.Empty);
			
			EventHandler handler = null;
			handler = (sender, e) =>
			{
				IsJumping = false;
				OnJumped(EventArgs.Empty);
				Fell -= handler;
			};
			Fell += handler;
			
			var startingHeight = transform.position.y;
			// With the Reset values jumpHeight 5 and jumpDuration 2, acceleration is 2·5/4 = 2.5.
			// Upward speed then starts at 5 and falls linearly to 0 when the timer ends.
			var jumpAcceleration = 2 * jumpHeight /  jumpDuration.RaisedTo(2);
			var jumpTimer = Timer.StartNew(time, jumpDuration);
			jumpTimer.Ticked += (sender, e) =>
			{
				// Each tick's rise is the smaller of the remaining height and the scheduled step,
				// so the character never climbs past jumpHeight above the start. Dividing by the
				// tick's Amount turns that rise back into a velocity.
				var verticalAcceleration = Mathf.Min(Mathf.Max(0, jumpHeight - (transform.position.y - startingHeight)), (jumpAcceleration * (jumpDuration - jumpTimer.ElapsedTime) * e.Amount));
				Velocity = Velocity.ReplaceY(verticalAcceleration / e.Amount);
			};
			// When the timer ends, gravity takes over. The self-removing handler above then ends
			// the jump at the next landing.
			jumpTimer.Stopped += (sender, e) => IsFalling = true;
		}
	}
	
	[Command]
	private void CmdJumped()
	{
		// The host's local copy has already raised the event, so only other server copies raise it
		// here before it is broadcast.
		if (isLocalPlayer == false)
			OnJumped(EventArgs.Empty);
		RpcJumped();
	}
	
	[ClientRpc]
	private void RpcJumped()
	{
		if (isLocalPlayer == false)
			OnJumped(EventArgs.Empty);
	}
	
	[Command]
	private void CmdFell()
	{
		if (isLocalPlayer == false)
			OnFell(EventArgs.Empty);
		RpcFell();
	}
	
	[ClientRpc]
	private void RpcFell()
	{
		if (isLocalPlayer == false)
			OnFell(EventArgs.Empty);
	}
	
	public override int GetNetworkChannel()
	{
		return 2;
	}
	
	public override float GetNetworkSendInterval()
	{
		// Send interval from the stored rate; the default rate of 25 gives 0.04 s.
		return 1f / StateStore.Get<int>("Network Send Rate", 25);
	}
	
	protected void OnMoved(MovedEventArgs e)
	{
		if (Moved != null)
			Moved(this, e);
	}
	
	protected void OnLooked(LookedEventArgs e)
	{
		if (Looked != null)
			Looked(this, e);
	}
	
	protected void OnJumping(EventArgs e)
	{
		if (Jumping != null)
			Jumping(this, e);
	}
	
	protected void OnJumped(EventArgs e)
	{
		if (Jumped != null)
			Jumped(this, e);
	}
	
	protected void OnFalling(EventArgs e)
	{
		if (Falling != null)
			Falling(this, e);
	}
	
	protected void OnFell(EventArgs e)
	{
		if (Fell != null)
			Fell(this, e);
	}
}
