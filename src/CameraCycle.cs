/*
 * Cycles the active view through scene cameras and players' cameras with the space key. Player
 * cameras are added one frame after a player joins and removed when the player leaves, with
 * activeCameraIndex adjusted so it still points at the same camera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CameraCycle : MonoBehaviour
{
    [SerializeField]
    private Camera[] sceneCameras;

    private Dictionary<Player, Camera> playerCameras;
    private int activeCameraIndex;

    /// <summary>
    /// Scene cameras always come first, followed by player cameras in dictionary order, and
    /// activeCameraIndex refers to this combined sequence.
    /// </summary>
    private IEnumerable<Camera> Cameras { get { return sceneCameras.Concat(playerCameras.Values); } }

    private void Awake()
    {
        playerCameras = new Dictionary<Player, Camera>(16);
        activeCameraIndex = 0;

        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
        {
            match.PlayerJoined += (sender, e) =>
            {
                this.AfterFrame(() => playerCameras.Add(e.Player, e.Player.Avatar.PlayerCamera));
            };

            match.PlayerLeft += (sender, e) =>
            {
                Camera playerCamera;
                // If the leaving player's camera is the one in view, switch to the next camera
                // before it is removed.
                if (playerCameras.TryGetValue(e.Player, out playerCamera) && playerCamera == Camera.main)
                {
                    NextCamera();
                }

                // The cameras after the removed one move down an index, the active one among them.
                if (playerCamera != null && Cameras.ToList().IndexOf(playerCamera) < activeCameraIndex)
                {
                    activeCameraIndex--;
                }

                playerCameras.Remove(e.Player);
            };
        });
    }

    void Start()
    {
        // With no cameras at all, the main camera becomes the only scene camera.
        if (Cameras.Count() == 0)
        {
            sceneCameras = new Camera[] { Camera.main };
        }

        Cameras.ElementAt(activeCameraIndex).enabled = true;
        for (int i = 1; i < Cameras.Count(); i++)
        {
            Cameras.ElementAt(i).enabled = false;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            NextCamera();
        }
    }

    void NextCamera()
    {
        Cameras.ElementAt(activeCameraIndex).enabled = false;
        // Wraps around: with three cameras, index 2 advances to 0.
        activeCameraIndex = (activeCameraIndex + 1) % Cameras.Count();
        Cameras.ElementAt(activeCameraIndex).enabled = true;
    }
}
