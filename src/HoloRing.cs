/*
 * Swaps this object's material texture to checkeredFinish once the local player reaches the final
 * lap of the VelocityMatch supplied by MatchProvider. In a one-lap match this happens when the
 * player joins; otherwise it happens when the player completes the lap before last.
 */
using UnityEngine;

public class HoloRing : MonoBehaviour
{
    [SerializeField] Texture2D checkeredFinish;

    void Awake()
    {
        Material material = GetComponent<MeshRenderer>().material;

        FindObjectOfType<MatchProvider>()
            .ProvideMatch<VelocityMatch>(match =>
            {
                match.PlayerJoined += (sender, e) =>
                {
                    if (e.IsLocalPlayer && match.MatchLapCount == 1)
                    {
                        material.mainTexture = checkeredFinish;
                    }
                };

                match.PlayerCompletedLap += (sender, e) =>
                {
                    Player player = match.PlayersByName[e.GameName];

                    // With LapsRequired 3, this fires when LapsCompleted reaches 2.
                    if (player.Avatar.isLocalPlayer && e.LapsCompleted == e.LapsRequired - 1)
                    {
                        material.mainTexture = checkeredFinish;
                    }
                };
            });
    }
}
