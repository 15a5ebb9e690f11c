using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Both the movement and avatar components are fetched in Awake and used unguarded, so they must be
/// present on the same object.
/// </summary>
[RequireComponent(typeof(CharacterMovement), typeof(Avatar))]
public class JetPack : NetworkBehaviour {
    /// <summary>
    /// The event emitted to indicate a player has started jetting.
    /// </summary>
    public event EventHandler Jetting;
    /// <summary>
    /// The event that is emitted to indicate a player has stopped jetting.
    /// </summary>
    public event EventHandler Jetted;
    #region Model
    /// <summary>
    /// The takeoff speed used when launching straight upward.
    /// </summary>
    public float verticalTakeoffSpeed;
    /// <summary>
    /// The takeoff speed used when launching sideways.
    /// </summary>
    public float horizontalTakeoffSpeed;
    /// <summary>
    /// Limits, in degrees, how far toward the horizontal a takeoff at full ground speed may lean.
    /// </summary>
    public float horizontalTakeoffAngle;
    /// <summary>
    /// The vertical speed aimed for when the character is not tilted.
    /// </summary>
    public float maxVerticalSpeed;
    /// <summary>
    /// The vertical speed aimed for when the character is fully tilted in any direction.
    /// </summary>
    public float minVerticalSpeed;
    /// <summary>
    /// The top horizontal speed when fully tilted.
    /// </summary>
    public float maxHorizontalSpeed;
    /// <summary>
    /// The speed in meters per second per second (e.g., meters per second squared) that the movement should be manifested with.
    /// </summary>
    public float accelerationThrottle;
    /// <summary>
    /// The speed in meters per second per second (e.g., meters per second squared) that the movement should be manifested with while the player is still grounded.
    /// </summary>
    public float enhancedGroundAccelerationThrottle;
    /// <summary>
    /// The percentage of the inertial force the character will experience on the ground while he is controlling him or herself.
    /// </summary>
    public float enhancedGroundInertia;
    /// <summary>
    /// A multiplier applied to the calculated landing velocity of the vertical component of a player's motion to extend the horizontal distance of a fall.
    /// </summary>
    public float enhancedLandingMomentumFactor;
    /// <summary>
    /// The height at which upward speed is limited to zero.
    /// </summary>
    public float maxHeight;
    /// <summary>
    /// The height above which upward speed begins to be limited.
    /// </summary>
    public float decelerationThresholdHeight;
    /// <summary>
    /// The audio clip to play when a player picks up the jetpack.
    /// </summary>
    public AudioClip pickupJetPackSFX;
    /// <summary>
    /// Background noise to play when a player flies in the avatar.
    /// </summary>
    public AudioClip thrusterSoundEffect;
    /// <summary>
    /// The object that is to play the thruster background noise.
    /// </summary>
    public AudioSource thrusterAudioSource;
    /// <summary>
    /// The overlay to indicate information regarding the ride to the player.
    /// </summary>
    [HideInInspector]
    public JetPackOverlay overlay;
    #endregion
    #region Controller
    /// <summary>
    /// The unit that is used to manage most of the player's vectors and physics.
    /// </summary>
    private CharacterMovement movement;
    /// <summary>
    /// The unit that is used to manage the avatar's physical presence.
    /// </summary>
    private CharacterController character;
    /// <summary>
    /// The unit that is used to manage the player's visual presence.
    /// </summary>
    private Avatar avatar;
    /// <summary>
    /// An indication of whether or not the avatar is presently jetting around.
    /// </summary>
    [SyncVar(hook = "SyncIsThrusting")]
    private bool isThrusting;
    /// <summary>
    /// The standard speed in meters per second per second (e.g., meters per second squared) that the movement should be manifested with while on the ground.
    /// </summary>
    private float regularGroundAccelerationThrottle;
    /// <summary>
    /// The percentage of the inertial force the character will experience on the ground while he is controlling him or herself.
    /// </summary>
    private float regularGroundInertia;
    /// <summary>
    /// A multiplier applied to the calculated landing velocity of the vertical component of a player's motion to extend the horizontal distance of a fall.
    /// </summary>
    private float regularLandingMomentumFactor;
    /// <summary>
    /// Resets the inspector variables upon the component being added or the command "Reset" being used.
    /// </summary>
    private void Reset() {
        maxVerticalSpeed = 20.0f;
        minVerticalSpeed = 7.5f;
        maxHorizontalSpeed = 15.0f;
        accelerationThrottle = 10.0f;
    }
    /// <summary>
    /// Grabs important components that will be invoked later and sets up initial values.
    /// </summary>
    private void Awake() {
        // The regular values are captured here, before OnEnable swaps in the enhanced ones, so
        // OnDisable can restore them; reading them later would capture the jetpack values instead.
        movement = GetComponent<CharacterMovement>();
        regularGroundAccelerationThrottle = movement.accelerationThrottle;
        regularLandingMomentumFactor = movement.landingMomentumFactor;
        regularGroundInertia = movement.groundInertia;
        character = GetComponent<CharacterController>();
        avatar = GetComponent<Avatar>();
        // The component starts disabled, so the jetpack stays off until something enables it, and
        // only then does OnEnable take over the movement callbacks.
        IsJetting = false;
        useGUILayout = false;
        enabled = false;
        // Returns to a normal state when the match ends.
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match => match.MatchEnded += (sender, e) => { if (this != null) enabled = false; });
        // Sets up the looping thruster sound effect.
        if (thrusterAudioSource != null && thrusterSoundEffect != null) {
            thrusterAudioSource.clip = thrusterSoundEffect;
            thrusterAudioSource.loop = true;
            thrusterAudioSource.spatialBlend = 1.0f;
            // Effects only run on clients; the server has no one to show particles or sound to.
            Jetting += (sender, e) => {
                if (isClient) {
                    SetEffectsEnabled(true);
                }
            };
            Jetted += (sender, e) => {
                if (isClient) {
                    SetEffectsEnabled(false);
                }
            };
        }
    }
    #endregion
    #region View
    /// <summary>
    /// Provides an indication as to whether or not the player is currently jetting forth.
    /// </summary>
    public bool IsJetting { get; protected set; }
    /// <summary>
    /// Sets up this script as being the primary mechanism for the player to maneuver his or her avatar.
    /// </summary>
    private void OnEnable() {
        // The effects are stopped right after the jetpack object is shown, so it never appears
        // already thrusting.
        if (avatar.JetPackGameObject != null) {
            avatar.JetPackGameObject.SetActive(true);
            SetEffectsEnabled(false);
        }
        // Hitting the ascend control toggles flight, and releasing it does nothing, because the
        // toggle already handles stopping.
        movement.Ascender = Toggle;
        movement.AscensionReleaser = () => {};
        movement.accelerationThrottle = enhancedGroundAccelerationThrottle;
        movement.landingMomentumFactor = enhancedLandingMomentumFactor;
        movement.groundInertia = enhancedGroundInertia;
        // Only the owning player hears the pickup sound and sees the overlay; other copies of this
        // avatar on the same machine stay silent.
        if (hasAuthority) {
            if (thrusterAudioSource != null) {
                thrusterAudioSource.PlayOneShot(pickupJetPackSFX, 0.5f);
            }
            if (overlay != null) {
                overlay.Show();
            }
        }
    }
    /// <summary>
    /// Reverts this script's changes to the controller.
    /// </summary>
    private void OnDisable() {
        // Release runs before the callbacks are cleared, so the mover is switched back to running
        // and the server learns that thrusting stopped.
        if (IsJetting) {
            Release();
        }
        if (avatar.JetPackGameObject != null) {
            avatar.JetPackGameObject.SetActive(false);
            SetEffectsEnabled(false);
        }
        movement.Ascender = null;
        movement.AscensionReleaser = null;
        movement.accelerationThrottle = regularGroundAccelerationThrottle;
        movement.landingMomentumFactor = regularLandingMomentumFactor;
        movement.groundInertia = regularGroundInertia;
        if (hasAuthority) {
            if (overlay != null) {
                overlay.Hide();
            }
        }
    }
    #endregion
    #region Controls
    /// <summary>
    /// Notifies subscribers as to when the player is jetting.
    /// </summary>
    /// <param name="e">Data to be sent with the event.</param>
    private void OnJetting(EventArgs e) {
        if (Jetting != null) {
            Jetting(this, e);
        }
    }
    /// <summary>
    /// Notifies subscribers as to when the player has stopped jetting.
    /// </summary>
    /// <param name="e">Data to be sent with the event.</param>
    private void OnJetted(EventArgs e) {
        if (Jetted != null) {
            Jetted(this, e);
        }
    }
    #endregion
    #region Callbacks
    /// <summary>
    /// Starts jetting; increasing in height and allowing for the movement of the body via controls override CharacterMovement.
    /// </summary>
    public void Thrust() {
        // The guard makes a repeated Thrust a no-op, so Jetting fires once per takeoff and no
        // duplicate command is sent.
        if (!IsJetting) {
            IsJetting = true;
            OnJetting(EventArgs.Empty);
            movement.Mover = Tilt;
            // Falling is cleared and airborne is set together, so movement treats the character as
            // flying under Tilt and not as dropping.
            movement.IsFalling = false;
            movement.IsAirborne = true;
            if (character.isGrounded) {
                // The launch direction leans from straight up toward the ground heading, in
                // proportion to ground speed. For example, a takeoff angle of 45 gives a lean
                // fraction of 0.5; at full ground speed the direction is halfway between up and
                // the heading, then normalized.
                Vector3 intendedDirection = movement.Velocity.magnitude.InverseLerp(0.0f, movement.groundSpeed).Lerp(0.0f, horizontalTakeoffAngle.InverseLerp(90.0f, 0.0f)).Lerp(Vector3.up, movement.Velocity.ReplaceY(0.0f).normalized).normalized;
                // Speed blends by how upward the direction points: straight up gives
                // verticalTakeoffSpeed, flat gives horizontalTakeoffSpeed. Alignment is clamped to
                // 0..1, so a downward direction counts as flat.
                movement.Velocity = intendedDirection * intendedDirection.AlignmentWith(Vector3.up).Clamp(0.0f, 1.0f).Lerp(horizontalTakeoffSpeed, verticalTakeoffSpeed);
            }
            // Only the owner tells the server. Other clients learn the state through the synced
            // variable instead.
            if (hasAuthority) {
                CmdSetThrustingState(true);
            }
        }
    }
    /// <summary>
    /// Stops jetting; causing the user to slow to a halt and fall gravitationally.
    /// </summary>
    public void Release() {
        if (IsJetting) {
            IsJetting = false;
            OnJetted(EventArgs.Empty);
            // Control goes back to normal running, and setting IsFalling hands the character back
            // to gravity.
            movement.Mover = movement.Run;
            movement.IsFalling = true;
            if (hasAuthority) {
                CmdSetThrustingState(false);
            }
        }
    }
    /// <summary>
    /// Toggles the state of whether the object is jetting or not.
    /// </summary>
    public void Toggle() {
        if (IsJetting) {
            Release();
        } else {
            Thrust();
        }
    }
    /// <summary>
    /// The movement callback for CharacterMovement; it provides the player and any scripts that train on
    /// that player effective control of the Y-axis despite otherwise leaving gravity in place.
    /// </summary>
    /// <param name="unitInput">The direction that the player is tilted.</param>
    public void Tilt(Vector2 unitInput) {
        // Stick input is turned into the world XZ plane by the avatar's facing, so tilting is
        // relative to where the character looks.
        Vector2 directionInWorld = (transform.rotation * unitInput.WithY(0.0f)).WithoutY();
        // Vertical target drops from max to min speed as tilt grows. For example, a half tilt with
        // max 20 and min 7.5 aims for 13.75 upward and 7.5 horizontal.
        Vector3 targetDirection = new Vector3(maxHorizontalSpeed * directionInWorld.x, directionInWorld.magnitude.Lerp(maxVerticalSpeed, minVerticalSpeed), maxHorizontalSpeed * directionInWorld.y);
        // Velocity moves toward the target by at most accelerationThrottle per second, so changes
        // are gradual and don't snap.
        movement.Velocity += movement.Velocity.DirectionTo(targetDirection).Clamp(accelerationThrottle) * Time.deltaTime;
        // Between the threshold and maxHeight, the allowed upward speed eases from
        // maxVerticalSpeed down to 0, capping altitude. Downward speed is never raised.
        if (transform.position.y > decelerationThresholdHeight) {
            float skew = transform.position.y.InverseLerp(decelerationThresholdHeight, maxHeight);
            movement.Velocity = movement.Velocity.ReplaceY(Mathf.Min(movement.Velocity.y, skew.Smooth(maxVerticalSpeed, 0.0f)));
        }
        // When grounded, a downward component is zeroed so flight on the ground slides instead of
        // pushing into the floor.
        if (character.isGrounded && movement.Velocity.AlignmentWith(Vector3.down) > 0.0f) {
            movement.Velocity = movement.Velocity.ReplaceY(0.0f);
        }
    }
    /// <summary>
    /// Starts or stops the particle effects and thruster sound of the user's avatar jetpack.
    /// </summary>
    /// <param name="enabled">An indication of whether the visuals should play or stop.</param>
    public void SetEffectsEnabled(bool enabled) {
        // The particle list from the avatar is iterated without a null check, so it must be
        // non-null whenever this is called.
        foreach (ParticleSystem particleSystem in avatar.JetPackParticleSystems) {
            if (enabled) {
                particleSystem.Play();
            } else {
                particleSystem.Stop();
            }
        }
        if (thrusterAudioSource != null) {
            if (enabled) {
                thrusterAudioSource.Play();
            } else {
                thrusterAudioSource.Stop();
            }
        }
    }
    #endregion
    #region Networking
    /// <summary>
    /// A network endpoint to handle synchronizing whether a player is thrusting.
    /// </summary>
    /// <param name="isThrusting">An indication of whether the server thinks the player is presently jetting.</param>
    [Command]
    private void CmdSetThrustingState(bool isThrusting) {
        // Setting the SyncVar on the server propagates it and fires SyncIsThrusting on every
        // client.
        this.isThrusting = isThrusting;
    }
    /// <summary>
    /// A callback to handle invoking local hooks when the server indicates that the thrusting state has been changed (e.g., by that client).
    /// </summary>
    /// <param name="newValue">Whether the server thinks the player is thrusting.</param>
    private void SyncIsThrusting(bool newValue) {
        // With a hook, the field must be assigned manually, or the local value would stay stale.
        isThrusting = newValue;
        SetEffectsEnabled(isThrusting);
    }
    /// <summary>
    /// A network endpoint for invoking the local endpoint for receiving notices to cease thrusting.
    /// </summary>
    [ClientRpc]
    public void RpcReleaseAtClient() {
        // The server forces every client copy to stop flying; Release sends a command back only
        // where the client has authority.
        Release();
    }

    #endregion
}
