using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Models a disruption that propels any suit that touches it, unless that suit deployed it moments before.
/// </summary>
public class BoostMine : NetworkBehaviour
{
    /// <summary>
    /// The maximum amount of time between deployment and inevitable decay.
    /// </summary>
    public float maxDuration;

    /// <summary>
    /// The amount of time immediately after deployment during which the deployer is immune to the effect.
    /// </summary>
    public float deployerImmunityDuration;

    /// <summary>
    /// The greatest direction angle (in degrees) that a propelled suit can face from the horizon.
    /// </summary>
    public float boostAngle;

    /// <summary>
    /// The speed with which to propel the unfortunate.
    /// </summary>
    public float boostSpeed;

    /// <summary>
    /// A sound effect to play when the disruption is triggered.
    /// </summary>
    public AudioClip detonationSoundEffect;

    /// <summary>
    /// A visual effect to show when the disruption is triggered.
    /// </summary>
    public GameObject detonationVisualEffect;

    /// <summary>
    /// The object responsible for deploying this thing. Synchronizes state across nodes.
    /// </summary>
    [SyncVar] private NetworkInstanceId deployerId;

    /// <summary>
    /// The timer that tracks how long this object may exist.
    /// </summary>
    private Timer expirationTimer;

    /// <summary>
    /// The timer that tracks how long the deployer is immune to the effect of this object.
    /// </summary>
    private Timer immunityTimer;

    /// <summary>
    /// Called when the object is created.
    /// </summary>
    private void Awake()
    {
        // Get a synchronized timer.
        GameObject provider = GameObject.FindWithTag("Provider");
        // Requires an object tagged "Provider" with a TimeProvider. Without it, FindWithTag
        // returns null and this line throws.
        TimeProvider time = provider.GetComponent<TimeProvider>();

        // Set up the maximum duration timer. Destroy ourselves when this thing runs out.
        expirationTimer = new Timer(time, maxDuration);
        // maxDuration and deployerImmunityDuration are read in Awake, so they must already be set
        // on the prefab. Changing them after instantiation does not affect these timers. Only the
        // server destroys here; clients follow the server's network destruction.
        expirationTimer.Stopped += (sender, e) =>
        {
            if (isServer)
            {
                NetworkServer.Destroy(gameObject);
            }
        };

        // Set up the immunity timer. We don't need to handle its stoppage; the algorithm takes care of that (or if this object just goes away).
        immunityTimer = new Timer(time, deployerImmunityDuration);

        // Start ticking.
        expirationTimer.Start();
        // Both timers tick on every node, but only the server's immunity timer is consulted when
        // deciding whether to detonate.
        immunityTimer.Start();
    }

    /// <summary>
    /// Sets the object responsible for deploying this disruption.
    /// </summary>
    /// <param name="deployerId">The network ID of the object deploying this disruption.</param>
    [Server]
    public void Initialize(NetworkInstanceId deployerId)
    {
        // deployerId is a SyncVar, so this server-side assignment reaches clients.
        this.deployerId = deployerId;
    }

    /// <summary>
    /// Occurs continuously while another object collides with this disruption.
    /// </summary>
    /// <param name="other">The object (very likely a mobility suit) colliding with this disruption.</param>
    private void OnTriggerStay(Collider other)
    {
        MobilitySuit suit = other.GetComponentInChildren<MobilitySuit>();
        // Trigger callbacks fire on every node that simulates physics. Only the server applies the
        // boost, so it happens once.
        if (isServer && (suit != null) && (!suit.IgnoresDisruption))
        {
            // Other suits detonate the mine on contact. The deployer does so only after its
            // immunity timer has stopped.
            if ((suit.GetComponent<NetworkIdentity>().netId != deployerId) || immunityTimer.IsStopped)
            {
                // Mwa haha, suffer, sucker.
                Detonate(suit);
            }
        }
    }

    /// <summary>
    /// Causes the disruption to happen.
    /// </summary>
    /// <param name="suit">The suit to propel.</param>
    [Server]
    private void Detonate(MobilitySuit suit)
    {
        // Figure out due a vertical blend is required to determine the direction of propulsion.
        Vector3 direction = VectorExtensions.Lerp(FloatExtensions.InverseLerp(boostAngle, 0, 90), suit.Movement.Velocity.ReplaceY(0).normalized, Vector3.up);

        // Set the velocity...
        suit.OverrideVelocity(direction * boostSpeed);

        // Do the FX and decay.
        RpcDetonateAtClients();
        // The RPC is sent before destruction so clients still have the object to play effects on.
        // The mine goes inert at once, and the expiration timer destroys it once the detonation
        // sound has played, so its effects are not cut off with it.
        GetComponent<Collider>().enabled = false;
        immunityTimer.Clear();
        expirationTimer.Reset(detonationSoundEffect != null ? detonationSoundEffect.length : 0f);
        expirationTimer.Start();
    }

    /// <summary>
    /// Something on the server has caused an effect to occur at all clients.
    /// </summary>
    [ClientRpc]
    private void RpcDetonateAtClients()
    {
        // Make noise...

        if (GetComponent<AudioSource>() != null && detonationSoundEffect != null)
        {
            // Sound is optional and needs both an AudioSource and a clip. PlayOneShot lets
            // overlapping plays coexist.
            GetComponent<AudioSource>().PlayOneShot(detonationSoundEffect);
        }

        // Make light...

        if (detonationVisualEffect != null)
        {
            // Activates the referenced object rather than spawning a new one, so each mine shows
            // its effect once.
            detonationVisualEffect.SetActive(true);
        }
    }
}
