/*
 * Flies a pooled goop blob along a straight trajectory with an optional downward drop, and on
 * hitting another player's suit lets the server goop that suit. BeginTrajectory arms it and Clear
 * disarms it for reuse. The disposer, set by the owner, is called when the blob hits something or
 * exceeds its travel range.
 */
using System;
using UnityEngine;

/// <summary>
/// A projectile that slowly falls downward has a MobilitySuit effect upon collision.
/// </summary>
public class GoopProjectile : MonoBehaviour {

    public float speed;
    public Drop drop;
    public float dropRate;
    public float maxTravelDistance;

    private Action disposer;
    private Vector3 initialTrajectory;
    private Timer dropTimer;
    private float travelDistance;
    private bool isFlying;

    /// <summary>
    /// The avatar that is controlling this goop.
    /// </summary>
    /// <value>The source avatar.</value>
    public Avatar SourceAvatar { get; protected set; }

    /// <summary>
    /// Needs an object tagged Provider with a TimeProvider, since the drop timer runs on that
    /// clock; the no-op disposer keeps a projectile that has no owner from throwing.
    /// </summary>
    private void Awake() {
        var timeProvider = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
        dropTimer = new Timer(timeProvider);
        disposer = () => { };
        isFlying = false;
        name = "Goop Projectile";
    }

    private void Update() {
        if (isFlying) {
            if (travelDistance > maxTravelDistance) {
                isFlying = false;
                disposer();
            } else {
                // Velocity is trajectory times speed plus a downward term that grows with flight
                // time: speed 10, a forward trajectory, Linear drop 2 and 1.5 s elapsed give (0,
                // -3, 10), and its magnitude is added to travelDistance.
                var delta = initialTrajectory * speed;
                if (drop == Drop.Linear) {
                    delta += Vector3.down * dropRate * dropTimer.ElapsedTime;
                } else if (drop == Drop.Quadratic) {
                    delta += Vector3.down * dropRate * dropTimer.ElapsedTime.RaisedTo(2);
                }
                transform.Translate(delta * Time.deltaTime);
                travelDistance += delta.magnitude * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Hits on the shooter's own suit are ignored and leave the projectile flying; any other hit
    /// disposes it, but only the server's instance applies the goop.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        MobilitySuit suit = collision.gameObject.GetComponent<MobilitySuit>();
        if (suit != null) {
            if (suit.Avatar == SourceAvatar) {
                return;
            }
            if (suit.isServer) {
                suit.Goop(SourceAvatar);
            }
        }
        disposer();
    }

    public void SetDisposer(Action disposer) {
        this.disposer = disposer ?? (() => { });
    }

    public void BeginTrajectory(Vector3 trajectory, Avatar source) {
        SourceAvatar = source;
        name = string.Format("Goop Projectile ({0})", source.GameName);
        initialTrajectory = trajectory;
        travelDistance = 0;
        dropTimer.StartOver(0);
        isFlying = true;
    }

    public void Clear() {
        SourceAvatar = null;
        name = "Goop Projectile";
        dropTimer.Reset();
        isFlying = false;
    }
}
