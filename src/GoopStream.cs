/*
 * Tunes how much of the player's motion the goop particles inherit and, on the server only, turns
 * particle hits on other players' suits into drenches through the parent GoopSoaker.
 */
using UnityEngine;

/// <summary>
/// Simulates a particle goop stream controlled by a GoopSoaker.
/// </summary>
public class GoopStream : MonoBehaviour {
    
    public float maxVelocityInheritence;

    private CharacterMovement movement;
    private MobilitySuit suit;
    private GoopSoaker drencher;

    private void Awake() {
        drencher = GetComponentInParent<GoopSoaker>();
    }

    private void Start() {
        movement = GetComponentInParent<CharacterMovement>();
        suit = GetComponentInParent<MobilitySuit>();
    }

    /// <summary>
    /// Alignment in [-1, 1] is mapped to [0, maxVelocityInheritence], so moving sideways at
    /// alignment 0 inherits half the maximum.
    /// </summary>
    private void Update() {
        var facingAlignment = movement.transform.forward.AlignmentWith(movement.Velocity);
        GetComponent<ParticleEmitter>().emitterVelocityScale = facingAlignment.InverseLerp(-1, 1).Lerp(0, maxVelocityInheritence);
    }

    private void OnParticleCollision(GameObject hitGameObject) {
        if (!suit.isServer) {
            return;
        }
        var hitSuit = hitGameObject.GetComponentInChildren<MobilitySuit>();
        if (hitSuit != null && hitSuit != suit) {
            drencher.DrenchSuit(hitSuit);
        }
    }
}
