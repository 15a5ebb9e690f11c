/*
 * Switches a player's camera between first-person and third-person views. ThirdPersonPerspective
 * is the single switch: it shows or hides the Avatar layer, saves the choice to the player profile
 * and raises PerspectiveChanged. Each LateUpdate either pins the camera to this object or, in
 * third person, pulls it back along a look-dependent offset, shortened wherever geometry blocks
 * it.
 */
using System;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField]
    private Vector3 upwardThirdPersonOffset;
    [SerializeField]
    private Vector3 downwardThirdPersonOffset;
    [SerializeField]
    private float cameraPositionSpeed;

    private PlayerProfile playerProfile;
    private Camera camera;
    private CharacterMovement movement;
    private bool thirdPersonPerspective;
    public PlayerCameraPerspective Perspective { get { return ThirdPersonPerspective ? PlayerCameraPerspective.ThirdPerson : PlayerCameraPerspective.FirstPerson; } }
    public bool ThirdPersonPerspective
    {
        get { return thirdPersonPerspective; }
        set
        {
            if (value)
            {
                // Setting the Avatar layer bit lets the camera render the player's own model;
                // clearing it hides the model in first person.
                camera.cullingMask |= 1 << (LayerMask.NameToLayer("Avatar"));
            }
            else
            {
                camera.cullingMask &= ~(1 << (LayerMask.NameToLayer("Avatar")));
            }

            thirdPersonPerspective = value;

            if (playerProfile != null)
            {
                playerProfile.UseThirdPersonCamera = value;
            }

            OnPerspectiveChanged(new PlayerPerspectiveChangedEventArgs(thirdPersonPerspective ? PlayerCameraPerspective.ThirdPerson : PlayerCameraPerspective.FirstPerson));
        }
    }

    public event EventHandler<PlayerPerspectiveChangedEventArgs> PerspectiveChanged;

    private void Reset()
    {
        upwardThirdPersonOffset = new Vector3(0, 2, -6);
        downwardThirdPersonOffset = new Vector3(0, -1.5f, -12);
        cameraPositionSpeed = 50;
    }

    private void Awake()
    {
        camera = GetComponentInChildren<Camera>();
        movement = GetComponentInParent<CharacterMovement>();

        // Without a profile the setter is never called here, so the culling mask keeps its scene
        // value and the view starts in first person.
        playerProfile = FindObjectOfType<PlayerProfile>();
        if (playerProfile != null)
        {
            ThirdPersonPerspective = playerProfile.UseThirdPersonCamera;
        }
    }

    private void LateUpdate()
    {
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            ThirdPersonPerspective = !ThirdPersonPerspective;
        }

        if (thirdPersonPerspective)
        {
            // Tilts the offset about the local x axis by the negated vertical look angle.
            Quaternion localRotation = Quaternion.Euler(-movement.VerticalLookAngle, 0, 0);
            // The look angle's place between the movement's look limits blends the downward and
            // upward offsets; for example, with limits -60 and 60 an angle of 0 gives the midpoint
            // of the defaults, (0, 0.25, -9).
            Vector3 localDirection = FloatExtensions.InverseLerp(movement.VerticalLookAngle, movement.minLookAngle, movement.maxLookAngle).Lerp(downwardThirdPersonOffset, upwardThirdPersonOffset);
            Vector3 desiredDirection = transform.GlobalizeDirection(localRotation * localDirection);
            float desiredDistance = desiredDirection.magnitude;
            Ray ray = new Ray(transform.position, desiredDirection);
            // Besides the main ray, one ray goes from the pivot toward each corner of the camera's
            // near plane, so geometry near any edge of the view also pulls the camera in.
            Ray[] rays = new[]
            {
                ray,
                new Ray(transform.position, transform.position.DirectionTo(camera.ViewportToWorldPoint(new Vector3(0, 0, camera.nearClipPlane)))),
                new Ray(transform.position, transform.position.DirectionTo(camera.ViewportToWorldPoint(new Vector3(0, 1, camera.nearClipPlane)))),
                new Ray(transform.position, transform.position.DirectionTo(camera.ViewportToWorldPoint(new Vector3(1, 0, camera.nearClipPlane)))),
                new Ray(transform.position, transform.position.DirectionTo(camera.ViewportToWorldPoint(new Vector3(1, 1, camera.nearClipPlane)))),
            };

            foreach (Ray targetRay in rays)
            {
                RaycastHit raycastHit;
                // Each ray is limited to the full offset length and tests only the Default layer;
                // the nearest hit over all rays becomes the camera distance.
                if (Physics.Raycast(targetRay, out raycastHit, desiredDirection.magnitude, LayerMask.GetMask("Default")))
                {
                    Debug.DrawRay(targetRay.origin, targetRay.direction * desiredDirection.magnitude, Color.red);
                    desiredDistance = Mathf.Min(desiredDistance, raycastHit.distance);
                }
                else
                {
                    Debug.DrawRay(targetRay.origin, targetRay.direction * desiredDirection.magnitude, Color.green);
                }
            }

            // MoveTowards caps travel at cameraPositionSpeed units per second; with the default 50
            // and a 0.02 s frame the camera moves at most 1 unit.
            camera.transform.position = Vector3.MoveTowards(camera.transform.position, ray.GetPoint(desiredDistance), cameraPositionSpeed * Time.deltaTime);
        }
        else
        {
            camera.transform.position = transform.position;
        }
    }

    private void OnPerspectiveChanged(PlayerPerspectiveChangedEventArgs e)
    {
        if (PerspectiveChanged != null)
        {
            PerspectiveChanged(this, e);
        }
    }
}
