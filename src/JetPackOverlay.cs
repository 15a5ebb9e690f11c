/*
 * Drives the local player's jetpack altitude display. Awake waits for the local player to join,
 * then keeps that avatar's movement and links its jetpack, whose start and stop events swap the
 * start and stop indicators. Show turns the display on, after which Update writes the altitude and
 * moves the slide clip each frame. Hide turns it all off again.
 */
using UnityEngine;
using UnityEngine.UI;

public class JetPackOverlay : MonoBehaviour {
    public Text readoutLabel;
    public Animation hudAnimation;
    public Animation slideAnimation;
    public float maxVisualWorldHeight;
    public float minVisualWorldHeight;
    public GameObject startGo;
    public GameObject stopGo;
    public GameObject tapGo;
    public GameObject spacebarGo;
    public float altitudeOffset;
    
    private CharacterMovement movement;
    private AnimationState slideState;
    private bool isShowing;

    private void Awake() {
        // Only the local player's avatar is wired, so its jetpack can call Show and Hide on this
        // overlay.
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match => match.PlayerJoined += (sender, e) => {
            if (e.IsLocalPlayer) {
                movement = e.Player.Avatar.GetComponent<CharacterMovement>();
                JetPack jetPack = e.Player.Avatar.GetComponent<JetPack>();
                jetPack.overlay = this;
                jetPack.Jetting += (jettingSender, jettingArgs) => IndicateJetsOn();
                jetPack.Jetted += (jettedSender, jettedArgs) => IndicateJetsOff();
            }
        });
        hudAnimation.GetComponent<CanvasGroup>().alpha = 1.0f;
        slideState = slideAnimation["Tick Slide"];
        // A speed of zero freezes the slide clip, so Update places it through normalizedTime
        // instead of letting it play.
        slideState.speed = 0.0f;
        isShowing = false;
        Hide();
    }
    private void Update() {
        if (isShowing) {
            float level = movement.transform.position.y + altitudeOffset;
            // Altitude is whole metres padded to three digits; for example, 7.4 shows as "007".
            // Values of 1000 or more show in full, and a minus sign leads the digits ("-005").
            readoutLabel.text = level.ToString("000");
            // Altitude between the min and max visual heights sets how far along the slide clip is
            // shown.
            slideState.normalizedTime = level.InverseLerp(minVisualWorldHeight, maxVisualWorldHeight);
        }
    }

    public void Show() {
        startGo.SetActive(true);
        spacebarGo.SetActive(true);
        foreach (Transform child in transform) {
            // Stop stays off until IndicateJetsOn, tap stays hidden, and spacebar was turned on
            // just above.
            if (child.gameObject != stopGo && child.gameObject != tapGo && child.gameObject != spacebarGo) {
                child.gameObject.SetActive(true);
            }
        }
        hudAnimation.Play();
        slideAnimation.Play();
        isShowing = true;
    }
    public void Hide() {
        // Clearing isShowing first keeps Update from writing to a hidden readout.
        isShowing = false;
        hudAnimation.Rewind();
        slideAnimation.Stop();
        foreach (Transform child in transform) {
            child.gameObject.SetActive(false);
        }
    }

    public void IndicateJetsOn() {
        startGo.SetActive(false);
        stopGo.SetActive(true);
    }
    public void IndicateJetsOff() {
        stopGo.SetActive(false);
        startGo.SetActive(true);
    }
}
