/*
 * A mine that freezes a MobilitySuit touching its trigger and spares the suit that deployed it for
 * a short time. Awake starts an expiration timer, which destroys the mine on the server when it
 * stops, and an immunity timer for the deployer. On contact the server freezes the suit, tells
 * clients to play the effects, disables the collider and re-arms expiration for the length of the
 * detonation sound.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FreezeMine : NetworkBehaviour
{
    public float maxDuration = 0.0f;
    public float deployerImmunityDuration = 0.0f;
    public float freezeDuration = 0.0f;

    public AudioClip detonationSoundEffect = null;
    public GameObject detonationVisualEffect = null;

    /// <summary>
    /// This is set through Initialize before spawning, so clients receive it with the spawned
    /// object.
    /// </summary>
    [SyncVar]
    private NetworkInstanceId deployerId;

    private Timer expirationTimer = null;
    private Timer immunityTimer = null;

    private void Awake()
    {
        var provider = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
        this.expirationTimer = new Timer(provider, this.maxDuration, 0.0f);
        this.expirationTimer.Stopped += (sender, e) =>
        {
            // Clients run this timer too, but only the server destroys the object, and that
            // removes it from the clients as well.
            if (this.isServer)
            {
                NetworkServer.Destroy(this.gameObject);
            }
        };

        this.immunityTimer = new Timer(provider, this.deployerImmunityDuration, 0.0f);

        // Both timers start when the object is created, before Initialize or spawning.
        this.expirationTimer.Start();
        this.immunityTimer.Start();
    }

    [Server]
    public void Initialize(NetworkInstanceId deployerId)
    {
        this.deployerId = deployerId;
    }

    private void OnTriggerStay(Collider other)
    {
        var suit = other.GetComponentInChildren<MobilitySuit>();
        if (this.isServer && null != suit && false == suit.IgnoresDisruption)
        {
            // While immunity is ticking, the deployer's own suit is ignored; any other suit, or
            // the deployer once immunity stops, detonates the mine.
            if (suit.GetComponent<NetworkIdentity>().netId != this.deployerId || this.immunityTimer.IsStopped)
            {
                this.Detonate(suit);
            }
        }
    }

    [Server]
    private void Detonate(MobilitySuit suit)
    {
        suit.Freeze(this.freezeDuration);

        this.RpcDetonateAtClients();

        // The mine goes inert at once, and the expiration timer destroys it once the detonation
        // sound has played, so its effects are not cut off with it.
        GetComponent<Collider>().enabled = false;
        this.immunityTimer.Clear();
        // With a 1.5 s detonation clip the mine is destroyed 1.5 s later; with no clip, the delay
        // is 0.
        this.expirationTimer.Reset(null != this.detonationSoundEffect ? this.detonationSoundEffect.length : 0.0f);
        this.expirationTimer.Start();
    }

    [ClientRpc]
    private void RpcDetonateAtClients()
    {
        if (null != GetComponent<AudioSource>() && null != this.detonationSoundEffect)
        {
            GetComponent<AudioSource>().PlayOneShot(this.detonationSoundEffect);
        }

        if (null != this.detonationVisualEffect)
        {
            this.detonationVisualEffect.SetActive(true);
        }
    }
}
