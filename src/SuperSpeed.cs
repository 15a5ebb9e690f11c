/*
 * The component's enabled state is the super-speed power. Enabling raises
 * CharacterMovement.groundSpeed to enhancedSpeed and, on the client with authority, plays the
 * pickup sound and shows the overlay. Disabling restores the speed captured in Awake, eases the
 * main camera back to its starting FOV, stops the audio and hides the overlay. While enabled,
 * LateUpdate widens the FOV when the avatar moves faster than its regular speed and narrows it
 * otherwise. The power starts disabled and is disabled again when the match ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(CharacterMovement))]
public class SuperSpeed : NetworkBehaviour
{
    public float enhancedSpeed;
    public float enhancedFOV;
    public float fieldBroadeningThrottle;
    public float fieldNarrowingThrottle;
    public float fieldDisableThrottle;
    public AudioClip pickupSuperSpeedSFX;
    public AudioSource audioSource;

    [HideInInspector]
    public SuperSpeedOverlay overlay;

    private CharacterMovement movement;
    private float regularSpeed;
    private float regularFOV;

    private void Reset()
    {
        enhancedSpeed = 45f;
        enhancedFOV = 120f;
        fieldBroadeningThrottle = 90f;
        fieldNarrowingThrottle = 180f;
        fieldDisableThrottle = 45f;
    }

    private void Awake()
    {
        movement = gameObject.GetComponent<CharacterMovement>();
        // Captured before any enable, so OnDisable always restores the pre-boost speed; regularFOV
        // stays 0 if there is no main camera at Awake.
        regularSpeed = movement.groundSpeed;
        if (Camera.main != null)
        {
            regularFOV = Camera.main.fieldOfView;
        }
        useGUILayout = false;
        enabled = false;
        // The null check uses Unity's destroyed-object comparison, so a component destroyed before
        // the match ends is skipped.
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match => match.MatchEnded += (sender, e) => { if (this != null) enabled = false; });
    }

    private void LateUpdate()
    {
        if (hasAuthority)
        {
            // The default throttles are in degrees per second: at 60 fps the FOV moves 1.5 degrees
            // per frame toward 120 while speeding, and 3 degrees per frame back otherwise.
            bool playerIsAccelerating = movement.Velocity.magnitude > regularSpeed;
            Camera.main.fieldOfView = Camera.main.fieldOfView.MoveTowards(playerIsAccelerating ? enhancedFOV : regularFOV,
                (playerIsAccelerating ? fieldBroadeningThrottle : fieldNarrowingThrottle) * Time.deltaTime);
        }
    }

    private void OnEnable()
    {
        // A view still easing back from an earlier grant stops easing.
        StopAllCoroutines();
        movement.groundSpeed = enhancedSpeed;
        if (hasAuthority)
        {
            if (audioSource != null && pickupSuperSpeedSFX != null)
            {
                audioSource.PlayOneShot(pickupSuperSpeedSFX);
            }
            if (overlay != null)
            {
                overlay.Show();
            }
        }
    }

    private void OnDisable()
    {
        movement.groundSpeed = regularSpeed;
        if (hasAuthority)
        {
            if (Camera.main != null)
            {
                StartCoroutine(AwaitRegularFieldOfView(Camera.main));
            }
            if (audioSource != null)
            {
                audioSource.Stop();
            }
            if (overlay != null)
            {
                overlay.Hide();
            }
        }
    }

    private IEnumerator AwaitRegularFieldOfView(Camera camera)
    {
        // At the default fieldDisableThrottle of 45, easing from 120 back to 60 degrees takes
        // about 1.3 seconds; a later OnEnable cancels it.
        while (camera.fieldOfView != regularFOV)
        {
            camera.fieldOfView = camera.fieldOfView.MoveTowards(regularFOV, fieldDisableThrottle * Time.deltaTime);
            yield return null;
        }
    }
}
