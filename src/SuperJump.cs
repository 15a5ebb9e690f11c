using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The super jump travel power. MobilitySuit turns it on by name while its player is in a
/// SuperJumpSection: each jump then rises to enhancedHeight over enhancedDuration seconds instead
/// of the movement's regular jump, and the owner sees the SuperJumpOverlay, whose chevron spread
/// lasts one enhanced jump.
/// </summary>
[RequireComponent(typeof(CharacterMovement))]
public class SuperJump : NetworkBehaviour
{
    public float enhancedHeight;
    /// <summary>
    /// Seconds a jump takes to reach enhancedHeight; must be above 0 (the overlay divides by it).
    /// </summary>
    public float enhancedDuration;
    public AudioClip pickupSuperJumpSFX;
    public AudioSource audioSource;

    [HideInInspector]
    public SuperJumpOverlay overlay;

    private CharacterMovement movement;
    private float regularHeight;
    private float regularDuration;

    private void Reset()
    {
        enhancedHeight = 20f;
        enhancedDuration = 3f;
    }

    private void Awake()
    {
        movement = gameObject.GetComponent<CharacterMovement>();
        // Captured before OnEnable overwrites the jump, so OnDisable can restore it.
        regularHeight = movement.jumpHeight;
        regularDuration = movement.jumpDuration;
        useGUILayout = false;
        // Off until granted; enabling the component applies the boost in OnEnable, and disabling
        // removes it in OnDisable.
        enabled = false;
        // The match ending turns the power off through OnDisable.
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match => match.MatchEnded += (sender, e) => { if (this != null) enabled = false; });
    }

    private void OnEnable()
    {
        movement.jumpHeight = enhancedHeight;
        movement.jumpDuration = enhancedDuration;
        if (hasAuthority)
        {
            if (audioSource != null && pickupSuperJumpSFX != null)
            {
                audioSource.PlayOneShot(pickupSuperJumpSFX);
            }
            if (overlay != null)
            {
                overlay.Show();
            }
        }
    }

    private void OnDisable()
    {
        movement.jumpHeight = regularHeight;
        movement.jumpDuration = regularDuration;
        if (hasAuthority)
        {
            if (overlay != null)
            {
                overlay.Hide();
            }
        }
    }
}
