using UnityEngine;

/// <summary>
/// Centralized place for retrieving Goop projectiles via preinstantiated pools
/// </summary>
public class GoopProvider : MonoBehaviour {

	public GameObject goopProjectilePrefab;

    public int preinstantiantedProjectileCount;

	private Pool<GoopProjectile> goopPool;

    /// <summary>
    /// Initialize the goop pool.
    /// </summary>
	public void Awake() {
        // The second callback clears and deactivates a projectile. ProjectGoop re-activates it
        // itself after Fetch.
        goopPool = new Pool<GoopProjectile> (() => {
            return InstantiateGoopProjectile();
        }, (goop) => {
            goop.Clear();
            goop.gameObject.SetActive(false);
        }, (goop) => {
            
        });
        // Projectiles are created and released up front, so Fetch can hand them out without
        // instantiating during play.
        for (int i = 0; i < preinstantiantedProjectileCount; i++) {
            goopPool.Release(InstantiateGoopProjectile());
        }
	}

    /// <summary>
    /// Creates and launches a goop projectile from an origin.
    /// Upon collision with another Mobility Suit, the other suit is goop'd by the spewer.
    /// </summary>
    /// <param name="origin">The origin of the goop projectile.</param>
    /// <param name="trajectory">The initial trajectory of the goop.</param>
    /// <param name="sourceAvatar">The player responsible for this goop.</param>
    public GoopProjectile ProjectGoop(Vector3 origin, Vector3 trajectory, Avatar sourceAvatar) {
        var goop = goopPool.Fetch();
        goop.gameObject.SetActive(true);
        // Position is set before the flight starts, so the first Update moves from the origin.
        goop.transform.position = origin;
        goop.BeginTrajectory(trajectory, sourceAvatar);
        return goop;
    }

    private GoopProjectile InstantiateGoopProjectile() {
        var goopObject = Instantiate(goopProjectilePrefab);
        var goop = goopObject.GetComponent<GoopProjectile>();
        // The disposer captures this provider's pool, so range-out and collisions both return the
        // projectile here.
        goop.SetDisposer(() => {
            goopPool.Release(goop);
        });
        return goop;
    }
}
