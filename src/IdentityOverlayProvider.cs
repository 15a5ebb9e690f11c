/*
 * Lends out IdentityOverlay instances from a Pool: TakeOverlay fetches one and GiveOverlay
 * releases one back. New overlays are instantiated from overlayAsset under overlayParent. Overlays
 * already placed under overlayParent are handed to GiveOverlay at Awake.
 */
using UnityEngine;

public class IdentityOverlayProvider : MonoBehaviour
{
    [SerializeField] GameObject overlayAsset;
    [SerializeField] Transform overlayParent;

    Pool<IdentityOverlay> pool;

    void Awake()
    {
        pool = new Pool<IdentityOverlay>(
            () =>
            {
                GameObject o = Instantiate(overlayAsset, overlayParent.position, Quaternion.identity);
                o.transform.SetParent(overlayParent, false);
                return o.GetComponent<IdentityOverlay>();
            },
            overlay =>
            {
                overlay.Clear();
            },
            overlay =>
            {
            },
            64);

        if (overlayParent != null)
        {
            // With no argument, inactive children are skipped, so only active overlays are
            // collected.
            IdentityOverlay[] existingOverlays = overlayParent.GetComponentsInChildren<IdentityOverlay>();

            foreach(IdentityOverlay overlay in existingOverlays)
            {
                GiveOverlay(overlay);
            }
        }
    }

    public IdentityOverlay TakeOverlay()
    {
        return pool.Fetch();
    }

    public void GiveOverlay(IdentityOverlay overlay)
    {
        pool.Release(overlay);
    }
}
