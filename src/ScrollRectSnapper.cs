/*
 * Snaps a horizontal ScrollRect so that one child of its content ends up centred, either after the
 * user scrolls or on request. A scroll-event listener picks the destination child and arms a
 * pending snap. Update starts the snap when the mouse button is released or the scroll has been
 * quiet for snapDelaySeconds, animates horizontalNormalizedPosition to the child's position, and
 * raises Snapped when it arrives. Mouse tracking at the end of Update records which child was
 * centred when a press began, and that record steers the listener toward the same child or its
 * neighbour.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectSnapper : MonoBehaviour
{
    [SerializeField]
    float visibleWidthsPerSecond;
    [SerializeField]
    float snapDelaySeconds;
    [SerializeField]
    bool snapOnScroll;
    [SerializeField]
    float adjacentSnapThresholdPercentage;

	ScrollRect scrollRect;
    bool willSnap;
    bool isSnapping;
    /// <summary>
    /// While willSnap is set, this holds the deadline for starting a snap; once isSnapping is set,
    /// it holds the animation's start time.
    /// </summary>
    float originTime;
    float originNormalPosition;
    float intermediateNormalPosition;
    float destinationNormalPosition;
    int destinationContentIndex;
    bool scrollStayedInOriginContent;
    int scrollOriginContentIndex;

    public event EventHandler<SnappedEventArgs> Snapped;
    
    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so these are the
    /// starting values for the serialized settings.
    /// </summary>
    void Reset()
    {
        visibleWidthsPerSecond = 0.35f;
        snapDelaySeconds = 0.35f;
        snapOnScroll = true;
        adjacentSnapThresholdPercentage = 0.25f;
    }

    void Awake()
    {
        scrollRect = GetComponentInChildren<ScrollRect>();

        // snapOnScroll is read only here, so changing it after Awake does not affect whether user
        // scrolling snaps.
        if (snapOnScroll)
        {
            scrollRect.onValueChanged.AddListener((Vector2 scrollAmount) => {
                // The animation's own writes to horizontalNormalizedPosition raise this event too;
                // skipping them while isSnapping keeps a running snap from re-planning itself.
                // Every other scroll event pushes originTime later, so the delay restarts for as
                // long as scrolling continues.
                if (!isSnapping)
                {
                    originTime = Time.time + snapDelaySeconds;
                    originNormalPosition = scrollRect.horizontalNormalizedPosition;

                    if (scrollStayedInOriginContent)
                    {
                        // Turns the normalized distance from the origin child's position into
                        // pixels by scaling it by the scrollable width.
                        float normalOffsetFromOriginCenter =
                            (scrollRect.horizontalNormalizedPosition -
                             GetChildNormalPosition(scrollOriginContentIndex)) *
                            GetScrollableContentWidth();

                        float originContentWidth =
                            scrollRect.content.GetChild(scrollOriginContentIndex).
                                       GetComponent<RectTransform>().rect.width;

                        // Compares that offset with half the origin child's width. With a 400 px
                        // child and a threshold of 0.25, a 40 px offset gives 0.2 and returns to
                        // the same child. A 60 px offset gives 0.3 and moves one child in the
                        // scroll direction, clamped to the first or last index.
                        if
                        (
                            Mathf.Abs(normalOffsetFromOriginCenter / (0.5f * originContentWidth)) <
                            Mathf.Clamp
                            (
                                adjacentSnapThresholdPercentage, 0.0f, 1.0f
                            )
                        )
                        {
                            destinationContentIndex = scrollOriginContentIndex;
                        }
                        else
                        {
                            destinationContentIndex =
                                Mathf.Clamp
                                (
                                    scrollOriginContentIndex + Math.Sign(normalOffsetFromOriginCenter),
                                    0,
                                    scrollRect.content.childCount - 1 
                                );
                        }
                    }
                    else
                    {
                        // If the press moved to another child, or a snap has already started since
                        // the press, the destination is simply the child closest to the centre.
                        destinationContentIndex = GetChildIndexNearestCenter();
                    }

                    destinationNormalPosition = GetChildNormalPosition(destinationContentIndex);
                    willSnap = true;
                }
            });
        }
    }

    void Update()
    {
        if (willSnap)
        {
            // Check for mouse-up, or a lack of scroll (velocity) 
            // after a sufficient delay
            if (Input.GetMouseButtonUp(0) ||
                (Time.time > originTime &&
                 !Input.GetMouseButton(0)))
            {
                willSnap = false;
                isSnapping = true;
                originTime = Time.time;
                intermediateNormalPosition = scrollRect.horizontalNormalizedPosition;
                scrollStayedInOriginContent = false;
            }
        }
        
        if (isSnapping)
        {
            // Check if the scroll has changed (like if the user is dragging)
            if (Mathf.Approximately(intermediateNormalPosition,
                                    scrollRect.horizontalNormalizedPosition))
            {
                float normalPositionDelta =
                    GetScrollableContentWidth() *
                    Mathf.Abs(originNormalPosition - destinationNormalPosition);

                // Duration is the pixel distance divided by viewport widths per second: moving 600
                // px in an 800 px viewport at 0.35 takes 600 / 280, about 2.14 s.
                float duration = normalPositionDelta /
                    (
                        scrollRect.GetComponent<RectTransform>().rect.width *
                        visibleWidthsPerSecond
                    );

                float normalDelta =
                    (Time.time - originTime).
                        InverseLerp(0.0f, duration);

                scrollRect.horizontalNormalizedPosition =
                    normalDelta.Smooth(0.0f, 1.0f).
                        Lerp(originNormalPosition,
                             destinationNormalPosition);

                intermediateNormalPosition = scrollRect.horizontalNormalizedPosition;

                if (Mathf.Approximately(normalDelta, 1.0f))
                {
                    isSnapping = false;

                    OnSnapped
                    (
                        new SnappedEventArgs
                        (
                            destinationContentIndex,
                            scrollRect.content.childCount
                        )
                    );
                }
            }
            else
            {
                // The position no longer matches what the previous frame wrote, so something else
                // moved the content, such as a drag; the snap is dropped without raising Snapped.
                isSnapping = false;
            }
        }

        // This is used to determine whether a snap should occur after
        // the very next scroll event, or not
        if (Input.GetMouseButtonDown(0))
        {
            scrollStayedInOriginContent = true;
            scrollOriginContentIndex = GetChildIndexNearestCenter();
        }
        else if (Input.GetMouseButton(0))
        {
            // Once the centred child changes during a press, the flag stays false until the next
            // press.
            scrollStayedInOriginContent &=
                (GetChildIndexNearestCenter() == scrollOriginContentIndex);
        }
    }

    public void CenterOnChild(RectTransform contentTransform)
    {
        CenterOnChild(contentTransform.GetSiblingIndex());
    }

    /// <summary>
    /// Cancels any pending or running snap and jumps straight to the child; no Snapped event is
    /// raised.
    /// </summary>
    public void CenterOnChild(int index)
    {
        willSnap = false;
        isSnapping = false;
        scrollRect.horizontalNormalizedPosition = GetChildNormalPosition(index);
    }

    /// <summary>
    /// Arms a snap with originTime set to now, so Update starts it on a later frame as long as the
    /// mouse button is not held, animating from the current position.
    /// </summary>
    public void SnapToChild(int index)
    {
        willSnap = true;
        originTime = Time.time;
        originNormalPosition = scrollRect.horizontalNormalizedPosition;
        destinationNormalPosition = GetChildNormalPosition(index);
        destinationContentIndex = index;
    }

    public void CenterOnNextChild()
    {
        CenterOnChild(Mathf.Min(GetChildIndexNearestCenter() + 1,
                                scrollRect.content.childCount - 1));
    }

    public void SnapToNextChild()
    {
        SnapToChild(Mathf.Min(GetChildIndexNearestCenter() + 1,
                                scrollRect.content.childCount - 1));
    }

    public void CenterOnPreviousChild()
    {
        CenterOnChild(Mathf.Max(GetChildIndexNearestCenter() - 1, 0));
    }

    public void SnapToPreviousChild()
    {
        SnapToChild(Mathf.Max(GetChildIndexNearestCenter() - 1, 0));
    }

    public void CenterOnFirstChild()
    {
        CenterOnChild(0);
    }

    public void SnapToFirstChild()
    {
        SnapToChild(0);
    }

    public void CenterOnLastChild()
    {
        CenterOnChild(scrollRect.content.childCount - 1);
    }

    public void SnapToLastChild()
    {
        SnapToChild(scrollRect.content.childCount - 1);
    }

    /// <summary>
    /// Sums child widths only, so spacing or padding between children is not counted. The child
    /// centre is placed by InverseLerp between half a viewport from the content's left edge and
    /// half a viewport from its right edge. Three 400 px children in a 400 px viewport put child
    /// 1's centre at 600 of 1200, and (600 - 200) / (1000 - 200) gives 0.5.
    /// </summary>
    float GetChildNormalPosition(int index)
    {
        int childCount = scrollRect.content.childCount;

        RectTransform indexContentTransform =
            scrollRect.content.GetChild(index).GetComponent<RectTransform>();

        float offsetFromLeftEdge = 0.5f * indexContentTransform.rect.width;

        // Get the distance to the center of this content object in pixels,
        // from the left-edge of the scroll area
        for (int i = 0; i < index; ++i)
        {
                offsetFromLeftEdge +=
                    scrollRect.content.GetChild(i).
                        GetComponent<RectTransform>().rect.width;
        }

        float offsetFromRightEdge = 0.5f * indexContentTransform.rect.width;

        // Get the distance to the center of this content object in pixels,
        // from the right-edge of the scroll area
        for (int i = index + 1; i < childCount; ++i)
        {
            offsetFromRightEdge +=
                    scrollRect.content.GetChild(i).
                        GetComponent<RectTransform>().rect.width;
        }

        float totalScrollPx = offsetFromLeftEdge + offsetFromRightEdge;
        float scrollAreaWidth =
            scrollRect.GetComponent<RectTransform>().rect.width;

        return
            offsetFromLeftEdge.
                        InverseLerp(0.5f * scrollAreaWidth, 
                                     totalScrollPx - 0.5f * scrollAreaWidth);
    }

    /// <summary>
    /// Walks the children from the first, taking each one's x distance from the scroll rect via
    /// ToLocalPoint, and stops at the first distance that grows, returning the previous index. If
    /// no distance grows, the last child is returned, and empty content gives 0.
    /// </summary>
    int GetChildIndexNearestCenter()
    {
        int i;
        float lastDistanceToCenter = float.MaxValue;

        for (i = 0; i < scrollRect.content.childCount; ++i)
        {
            float distanceToCenter =
                Mathf.Abs(scrollRect.content.GetChild(i).
                                                position.ToLocalPoint(scrollRect.transform).x);

            if (distanceToCenter > lastDistanceToCenter)
            {
                break;
            }
            else
            {
                lastDistanceToCenter = distanceToCenter;
            }
        }

        return Mathf.Max(0, i - 1);
    }

    float GetContentWidth()
    {
        float contentWidth = 0.0f;
        int childCount = scrollRect.content.childCount;

        for (int i = 0; i < childCount; ++i)
        {
            contentWidth +=
                scrollRect.content.GetChild(i).
                    GetComponent<RectTransform>().rect.width;
        }

        return contentWidth;
    }

    /// <summary>
    /// The pixel width covered as horizontalNormalizedPosition goes from 0 to 1, used to turn
    /// normalized differences into pixels.
    /// </summary>
    float GetScrollableContentWidth()
    {
        return GetContentWidth() -
               scrollRect.GetComponent<RectTransform>().rect.width;
    }

    void OnSnapped(SnappedEventArgs e)
    {
        // Copies the event into a local so that a handler removed between the check and the call
        // cannot cause a null invocation.
        var handler = Snapped;
        if (handler != null) handler(this, e);
    }
}
