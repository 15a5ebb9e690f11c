/*
 * Launches players. On the server, a suit that overlaps the trigger gets its velocity overridden
 * toward the trajectory guide, every client is told through RpcLaunch, and LaunchedPlayer is
 * raised locally. Clients raise the same event when the RPC arrives. OnStartClient hooks the
 * launch sound to that event and starts the looping idle sound.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Collider))]
public class Launcher : NetworkBehaviour {
    [SerializeField] private Transform trajectoryGuide;
    [SerializeField] private float bonusSpeed;
    [SerializeField] private AudioClip launchSoundEffect;
    [SerializeField] private AudioClip launcherIdleSoundEffect;

    public event EventHandler<LaunchedPlayerEventArgs> LaunchedPlayer;

    /// <summary>
    /// Trigger detection is turned off on clients that are not also the server; they learn of
    /// launches only through RpcLaunch.
    /// </summary>
    public override void OnStartClient() {
        GetComponent<Collider>().enabled = isServer;

        // Start idle sound effect
        AudioSource idleAudioSource = GetComponentInChildren<AudioSource>();
        // GetComponentInChildren also searches this object itself. The idle source loops and plays
        // even without an idle clip, using whatever clip it already holds.
        if (idleAudioSource != null) {
            idleAudioSource.loop = true;
            if (launcherIdleSoundEffect != null) {
                idleAudioSource.clip = launcherIdleSoundEffect;
            }
            idleAudioSource.Play();
        }

        // Set up sound effects for player launching
        LaunchedPlayer += (sender, e) => {
            // Play launch sound effect when a player is launched.
            if (GetComponent<AudioSource>() != null && launchSoundEffect != null) {
                // The launch sound plays on this object's own AudioSource, not on the idle source
                // found among the children.
                GetComponent<AudioSource>().PlayOneShot(launchSoundEffect);
            }
        };
    }

    /// <summary>
    /// This runs on each physics step while a collider stays inside the trigger, so a suit's
    /// velocity is overridden and the RPC is sent on every such step.
    /// </summary>
    private void OnTriggerStay(Collider other) {
        MobilitySuit suitComponent = other.GetComponent<MobilitySuit>();
        if (suitComponent != null) {
            Vector3 bonusVelocity;
            if (trajectoryGuide != null) {
                // Normalizing makes the speed bonusSpeed whatever the guide's distance: a guide 10
                // units away with bonusSpeed 20 gives 20 units per second toward it.
                bonusVelocity = transform.position.DirectionTo(trajectoryGuide.position).normalized * bonusSpeed;
            }
            else {
                bonusVelocity = Vector3.up * bonusSpeed;
            }

            suitComponent.OverrideVelocity(bonusVelocity);

            // Clients find the suit's object from its network id.
            RpcLaunch(suitComponent.netId);
            OnLaunchedPlayer(new LaunchedPlayerEventArgs(other.GetComponent<Avatar>(), suitComponent, this));
        }
    }

    [ClientRpc]
    private void RpcLaunch(NetworkInstanceId playerId) {
        // The id is resolved against this client's own spawned objects.
        GameObject player = ClientScene.FindLocalObject(playerId);
        OnLaunchedPlayer(new LaunchedPlayerEventArgs(player.GetComponent<Avatar>(), player.GetComponent<MobilitySuit>(), this));
    }

    private void OnLaunchedPlayer(LaunchedPlayerEventArgs e) {
        if (LaunchedPlayer != null) {
            LaunchedPlayer(this, e);
        }
    }
}
