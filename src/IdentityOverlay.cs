/*
 * Draws a name and score label that follows one avatar on screen. Represent binds an avatar, fills
 * the text and portrait layers, and activates the object. While the label is shown, LateUpdate
 * places it over the avatar's suit renderer, sets its scale from camera distance and sets its
 * alpha from screen position. Match events from MatchProvider keep the score current and hide the
 * label when the match ends, and Clear unbinds and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class IdentityOverlay : MonoBehaviour
{
    [SerializeField] Text nameText;
    [SerializeField] Text scoreText;
    [SerializeField] Image backgroundImageLayer;
    [SerializeField] Image[] portraitImageLayers;
    [SerializeField] float fullyVisibleWidth;
    [SerializeField] float fullyInvisibleMargin;
    [SerializeField] float nearDistance;
    [SerializeField] float farDistance;
    [SerializeField] float nearScale;
    [SerializeField] float farScale;

    VelocityMatch match;
    RectTransform rectTransform;
    CanvasGroup overlayGroup;
    CanvasScaler scaler;
    Renderer avatarRenderer;
    Vector3 originalScale;
    bool isShown;

    public Avatar RepresentedAvatar { get; protected set; }

    void Awake()
    {
        if (transform.parent != null)
        {
            // The parent's y scale is folded in before originalScale is captured, because
            // LateUpdate always scales from originalScale and would otherwise lose that factor.
            transform.localScale *= transform.parent.localScale.y;
        }

        originalScale = transform.localScale;

        FindObjectOfType<MatchProvider>()
            .ProvideMatch<VelocityMatch>(providedMatch =>
            {
                match = providedMatch;

                match.PlayerScored += (sender, e) =>
                {
                    if (RepresentedAvatar != null && e.GameName == RepresentedAvatar.GameName)
                    {
                        scoreText.text = e.Score.ToString();
                    }
                };

                match.MatchEnded += (sender, e) =>
                {
                    Hide();
                };
            });

        overlayGroup = GetComponent<CanvasGroup>();

        // The overlay starts inactive and unbound until Represent activates it.
        Clear();
    }

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        scaler = GetComponentInParent<CanvasScaler>();
    }

    void LateUpdate()
    {
        // Skipped after Clear or Hide, and when no camera is tagged MainCamera so Camera.main is
        // null.
        if (RepresentedAvatar != null
         && isShown
         && Camera.main != null)
        {
            Rect screenBounds = avatarRenderer.bounds.ToViewportRect();

            // The label is placed at the bounds' horizontal center and at 1 − yMin, shifted so
            // screen center is 0, then scaled to canvas units. For example, center x 0.75 with a
            // 1920-wide reference resolution gives x 480.
            Vector2 adjustedPosition = new Vector2(
                screenBounds.center.x, 1.0f - screenBounds.yMin) - new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = Vector2.Scale(adjustedPosition, scaler.referenceResolution);

            float inverseLerp = Camera.main.transform.position
                                .DistanceTo(RepresentedAvatar.transform.position)
                                .InverseLerp(nearDistance, farDistance);
            Vector3 screenPosition =
                Camera.main.WorldToViewportPoint(RepresentedAvatar.AvatarModel.transform.position);

            transform.localScale = originalScale
                * inverseLerp.Smooth().Lerp(nearScale, farScale);

            // A z below 0 means the avatar is behind the camera, so the label is hidden. Otherwise
            // alpha fades out as the horizontal position, mapped to −1…1 and taken as an absolute
            // value, moves from fullyVisibleWidth toward 1 minus fullyInvisibleMargin.
            overlayGroup.alpha = screenPosition.z < 0
                               ? 0
                               : Mathf.Abs(screenPosition.x.Lerp(-1.0f, 1.0f))
                                    .InverseLerp(fullyVisibleWidth, 1.0f - fullyInvisibleMargin)
                                    .Smooth(1, 0);
        }
    }

    public void Represent(Avatar avatar)
    {
        RepresentedAvatar = avatar;
        name = "Identity Overlay (" + avatar.GameName + ")";
        gameObject.SetActive(true);
        isShown = true;

        avatarRenderer = avatar.SuitRenderer;
        nameText.text = avatar.GameName;

        // match is assigned only inside the MatchProvider callback, so Represent relies on that
        // callback having run. A player with no score yet is shown as 0.
        int? playerScore = match.GetPlayerScore(avatar.GameName);
        scoreText.text = playerScore == null ? "0" : playerScore.Value.ToString();

        if (avatar.Appearance != null)
        {
            backgroundImageLayer.sprite = avatar.Appearance.BackgroundTexture;
            
            // Copies as many layers as the avatar has; extra overlay layers are emptied, so a
            // reused overlay keeps no sprite of the avatar it showed before.
            for (int i = 0; i < portraitImageLayers.Length; i++)
            {
                portraitImageLayers[i].sprite = i < avatar.Appearance.LayeredPortraitTextures.Length
                    ? avatar.Appearance.LayeredPortraitTextures[i] : null;
            }

            foreach (Image portraitLayer in portraitImageLayers)
            {
                // Slots left without a sprite are disabled so they draw nothing.
                portraitLayer.enabled = portraitLayer.sprite == null ? false : true;
            }
        }
        else
        {
            // Without an appearance no portrait is shown, rather than the previous avatar's.
            backgroundImageLayer.sprite = null;
            foreach (Image portraitLayer in portraitImageLayers)
            {
                portraitLayer.enabled = false;
            }
        }
    }

    public void Show()
    {
        // Alpha, zeroed by Hide, is restored on the next LateUpdate.
        isShown = true;
    }

    public void Hide()
    {
        isShown = false;
        // LateUpdate stops writing alpha once isShown is false, so alpha is zeroed here directly.
        overlayGroup.alpha = 0;
    }

    public void Clear()
    {
        RepresentedAvatar = null;
        isShown = false;
        name = "Identity Overlay";
        gameObject.SetActive(false);
    }
}
