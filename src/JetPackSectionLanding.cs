using System;
using UnityEngine;

/// <summary>
/// The platform that gets set up for the player to land on to indicate to the server that he or she has progressed.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class JetPackSectionLanding : MonoBehaviour {
    /// <summary>
    /// The event that is emitted when a player has reached this landing.
    /// </summary>
    public event EventHandler<PlayerLandedEventArgs> PlayerLanded;
    /// <summary>
    /// The color that needs to be reached to progress to the next landing in a series.
    /// </summary>
    [SerializeField]
    private PowerColor color;
    /// <summary>
    /// Informs subscribers when this landing has been reached by a player.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        // The suit component is taken from the player object as-is; if it is missing, the event
        // still fires with a null suit.
        if (other.CompareTag("Player") && PlayerLanded != null) {
            PlayerLanded(this, new PlayerLandedEventArgs(other.GetComponent<MobilitySuit>(), this, color));
        }
    }
    /// <summary>
    /// Sets up the collider to be a trigger, or disables the landing if it has none.
    /// </summary>
    private void Awake() {
        BoxCollider volume = GetComponent<BoxCollider>();
        if (volume != null) {
            volume.isTrigger = true;
        } else {
            // This is reachable only if the required collider was removed, so the landing is
            // switched off and logs the error instead of failing silently.
            enabled = false;
            Debug.LogErrorFormat("{0} lacks a BoxCollider component and has been disabled.", gameObject);
        }
    }
}
