/*
 * Drives the local player's super-jump HUD. Awake registers with the match so that, when the local
 * player joins, the overlay hooks that avatar's CharacterMovement and SuperJump and hands itself
 * to SuperJump as its overlay. While shown, Update writes the avatar's height plus altitudeOffset
 * to the readout and slides a marker between the HUD bounds. Show and Hide switch every child
 * object and the isShowing flag, which gates both Update and the chevron-spread animation played
 * on each jump.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SuperJumpOverlay : MonoBehaviour
{
    public Text readoutLabel;
    public Transform slidingTransform;
    public float maxHUDHeight;
    public float minHUDHeight;
    public float maxVisualWorldHeight;
    public float minVisualWorldHeight;
    public GameObject tapGo;
    public GameObject spacebarGo;
    public float altitudeOffset;

    private CharacterMovement movement;
    private SuperJump superJump;
    private bool isShowing;

    public Animation hudAnimation;
    public Animation spreadAnimation;

    private void Awake()
    {
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
        {
            match.PlayerJoined += (sender, e) =>
            {
                if (e.IsLocalPlayer)
                {
                    movement = e.Player.Avatar.GetComponent<CharacterMovement>();
                    movement.Jumping += (jumpingSender, jumpingArgs) =>
                    {
                        // Jumps replay the spread animation only while the overlay is visible.
                        if (isShowing)
                            spreadAnimation.Play();
                    };
                    superJump = e.Player.Avatar.GetComponent<SuperJump>();
                    superJump.overlay = this;
                    gameObject.SetActive(true);
                    AnimationState spreadAnimationState = spreadAnimation["Chevron Spread"];
                    // Scaling speed by clip length over enhancedDuration makes the clip span
                    // exactly the boost; for example, a 2 s clip with a 4 s enhancedDuration plays
                    // at speed 0.5.
                    spreadAnimationState.speed = spreadAnimationState.length / superJump.enhancedDuration;
                }
            };
        });
        hudAnimation.GetComponent<CanvasGroup>().alpha = 1f;
        isShowing = false;
        // Starts hidden, with all children inactive until Show is called.
        Hide();
    }

    private void Update()
    {
        if (isShowing)
        {
            float currHeight = movement.transform.position.y + altitudeOffset;
            // "F0" rounds to a whole number and PadLeft makes it at least three characters, so a
            // height of 7.6 reads "008".
            readoutLabel.text = currHeight.ToString("F0").PadLeft(3, '0');
            // Height becomes a fraction between the visual world bounds, then a y in the HUD
            // range; with world bounds 0..100 and HUD bounds -50..50, a height of 25 gives 0.25
            // and y = -25.
            slidingTransform.localPosition = slidingTransform.localPosition.ReplaceY(currHeight.InverseLerp(minVisualWorldHeight,
                maxVisualWorldHeight).Lerp(minHUDHeight, maxHUDHeight));
        }
    }

    public void Show()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
        // After every child is activated, the tap prompt is switched back off so only the spacebar
        // prompt shows.
        tapGo.SetActive(false);
        spacebarGo.SetActive(true);
        hudAnimation.Play();
        isShowing = true;
    }

    public void Hide()
    {
        // Update only touches movement while isShowing is true, so clearing it here freezes the
        // readout and slider.
        isShowing = false;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }
}
