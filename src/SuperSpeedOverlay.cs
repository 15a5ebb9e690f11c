/*
 * Runs the local player's super-speed HUD. Awake gathers the Image on each child of the left and
 * right line containers and, once the local player joins, hands itself to that avatar's
 * SuperSpeed. Three timers share the TimeProvider. The intro timer, as long as the HUD clip,
 * starts a soften timer. Over fadeDuration the soften timer eases the line alpha bounds from bold
 * to subtle and fades the listed images and texts. A 0.125 s chasing timer recolours every line
 * with a travelling sine wave and restarts itself while the overlay is showing. Show resets the
 * alphas and restarts the intro and chasing timers. Hide lets the chasing loop end at its next
 * stop and deactivates the children.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SuperSpeedOverlay : MonoBehaviour
{
    public Animation hudAnimation;
    public float frequency;
    public float normalizedWavelength;
    public float minBoldLineAlpha;
    public float maxBoldLineAlpha;
    public float minSubtleLineAlpha;
    public float maxSubtleLineAlpha;
    public Transform leftLinesContainer;
    public Transform rightLinesContainer;
    public Image[] fadeableImages;
    public Text[] fadeableTexts;
    public float fadedAlpha;
    public float unfadedAlpha;
    public float fadeDuration;

    private Timer introTimer;
    private Timer lineChasingTimer;
    private Action resetAlphaAction;
    private List<Image> leftLines;
    private List<Image> rightLines;
    private float minLineAlpha;
    private float maxLineAlpha;
    private int lineCount;
    private bool isShowing;

    private void Awake()
    {
        leftLines = new List<Image>();
        if (leftLinesContainer != null)
        {
            foreach (Transform line in leftLinesContainer)
            {
                Image lineImage = line.GetComponent<Image>();
                if (lineImage != null)
                {
                    leftLines.Add(lineImage);
                }
            }
        }
        rightLines = new List<Image>();
        if (rightLinesContainer != null)
        {
            foreach (Transform line in rightLinesContainer)
            {
                Image lineImage = line.GetComponent<Image>();
                if (lineImage != null)
                {
                    rightLines.Add(lineImage);
                }
            }
        }
        // Unequal counts only warn; lineCount takes the larger count and the chase loop skips
        // indices past the shorter list.
        if(leftLines.Count != rightLines.Count)
        {
            Debug.LogWarning("There are a different number of left lines and right lines.");
        }
        lineCount = Mathf.Max(leftLines.Count, rightLines.Count);
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match =>
        {
            match.PlayerJoined += (sender, e) =>
            {
                if (e.IsLocalPlayer)
                {
                    var superSpeed = e.Player.Avatar.GetComponent<SuperSpeed>();
                    superSpeed.overlay = this;
                }
            };
            hudAnimation.GetComponent<CanvasGroup>().alpha = 1f;
        });

        TimeProvider timeProvider = FindObjectOfType<TimeProvider>();
        introTimer = new Timer(timeProvider, hudAnimation.clip.length);
        // softenTimer is held only by the intro timer's Stopped handler, so it runs solely after
        // an intro finishes.
        Timer softenTimer = new Timer(timeProvider, fadeDuration);
        introTimer.Stopped += (sender, e) => softenTimer.StartOver();
        softenTimer.Ticked += (sender, e) =>
        {
            // Each tick eases the soften progress and moves the line bounds from bold to subtle,
            // and the fadeable graphics from alpha 1 to fadedAlpha.
            minLineAlpha = softenTimer.Progress.Value.Smooth().Lerp(minBoldLineAlpha, minSubtleLineAlpha);
            maxLineAlpha = softenTimer.Progress.Value.Smooth().Lerp(maxBoldLineAlpha, maxSubtleLineAlpha);
            foreach (Image image in fadeableImages)
            {
                image.color = image.color.ReplaceAlpha(softenTimer.Progress.Value.Smooth().Lerp(1f, fadedAlpha));
            }
            foreach (Text text in fadeableTexts)
            {
                text.color = text.color.ReplaceAlpha(softenTimer.Progress.Value.Smooth().Lerp(1f, fadedAlpha));
            }
        };
        lineChasingTimer = new Timer(timeProvider, 0.125f);
        lineChasingTimer.Stopped += (sender, e) =>
        {
            for (int lineIndex = 0; lineIndex < lineCount; lineIndex++)
            {
                float relativeLineIndex = lineIndex / (lineCount * normalizedWavelength);
                // The sine, from -1 to 1, is mapped to 0..1 and then into the current bounds, so a
                // sine of 0 gives the midpoint of minLineAlpha and maxLineAlpha.
                float alpha = Mathf.Sin(frequency * (Time.time + relativeLineIndex) * Mathf.PI).InverseLerp(-1f, 1f).Lerp(minLineAlpha, maxLineAlpha);
                if (lineIndex < leftLines.Count)
                {
                    leftLines[lineIndex].color = leftLines[lineIndex].color.ReplaceAlpha(alpha);
                }
                if (lineIndex < rightLines.Count)
                {
                    rightLines[lineIndex].color = rightLines[lineIndex].color.ReplaceAlpha(alpha);
                }
            }
            // Restarting only while showing keeps the loop alive; after Hide, the loop ends at its
            // next stop.
            if (isShowing)
            {
                lineChasingTimer.StartOver();
            }
        };
        // Started once here; isShowing is still false, so this first pass runs once and does not
        // repeat.
        lineChasingTimer.StartOver();

        // Undoes a previous soften pass by restoring the bold line bounds and unfadedAlpha on the
        // fadeable graphics.
        resetAlphaAction = () =>
        {
            minLineAlpha = minBoldLineAlpha;
            maxLineAlpha = maxBoldLineAlpha;
            foreach (Image image in fadeableImages)
            {
                image.color = image.color.ReplaceAlpha(unfadedAlpha);
            }
            foreach (Text text in fadeableTexts)
            {
                text.color = text.color.ReplaceAlpha(unfadedAlpha);
            }
        };
        Hide();
    }

    public void Show()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
        hudAnimation.Play();
        // Resetting the alphas before the intro timer restarts means each Show begins bold and
        // softens again after the clip length.
        resetAlphaAction();
        introTimer.StartOver();
        lineChasingTimer.StartOver();
        isShowing = true;
    }

    public void Hide()
    {
        isShowing = false;
        // Rewind puts the HUD clip back at its start, so the next Show plays it from the
        // beginning.
        hudAnimation.Rewind();
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }
}
