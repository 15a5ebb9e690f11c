/*
 * Turns the three mouse buttons into touch-like interactions that other components claim, so only
 * one of them reacts to each press; the scroll wheel is arbitrated the same way. Update moves each
 * button's interaction through Began, Still or Moved, and Ended, removes ended ones a frame later,
 * and clears the per-frame raycast caches. Callers read unclaimed interactions, claim them by
 * screen rect or by collider hit, and can unclaim them. Raycast and RaycastAll memoize their
 * results per interaction for the current frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InputProvider : MonoBehaviour
{
    /// <summary>
    /// Next ID to hand out. IDs start at 0 and only grow, which lets GetInteraction tell a removed
    /// ID (below this value) from one not yet issued.
    /// </summary>
    int unusedID;
    /// <summary>
    /// Non-null while scrolling is claimed, holding the value GetScrolling reports; 0 marks an idle
    /// claim waiting for scrollingIgnorance to release it.
    /// </summary>
    float? scrollingAmount;
    Timer scrollingIgnorance;
    Dictionary<int, Interaction> interactions = new Dictionary<int, Interaction>();
    List<int> unclaimedIDs = new List<int>();
    /// <summary>
    /// IDs that ended this frame. They stay readable with phase Ended until the start of the next
    /// Update removes them.
    /// </summary>
    List<int> deleteIDs = new List<int>();
    Dictionary<int, RaycastHit> raycasts = new Dictionary<int, RaycastHit>();
    Dictionary<int, RaycastHit[]> raycastAlls = new Dictionary<int, RaycastHit[]>();
    /// <summary>
    /// Keyed by mouse button index 0–2, holding that button's latest interaction.
    /// </summary>
    Dictionary<int, Interaction> mouseInteractions = new Dictionary<int, Interaction>();

    public bool HasUnclaimedInteractions { get { return unclaimedIDs.Count > 0; } }
    /// <summary>
    /// This holds because unclaimedIDs stays a duplicate-free subset of the interactions keys:
    /// Update adds and removes IDs in both, and UnclaimInteraction checks both before adding.
    /// </summary>
    public bool HasClaimedInteractions { get { return interactions.Count != unclaimedIDs.Count; } }

    void Start()
    {
        scrollingIgnorance = Timer.StartNew(FindObjectOfType<TimeProvider>(), 0.1f, 0.1f);
        // Stopping the timer drops the scroll claim, so ClaimScrolling can succeed again.
        scrollingIgnorance.Stopped += (sender, e) => scrollingAmount = null;
        interactions.Clear();
        unclaimedIDs.Clear();
        deleteIDs.Clear();
    }

    void Update()
    {
        // Removal happens before new input is read, so an interaction ended last frame was visible
        // for exactly one frame.
        foreach (int deleteID in deleteIDs)
        {
            interactions.Remove(deleteID);
            unclaimedIDs.Remove(deleteID);
        }
        deleteIDs.Clear();

        raycasts.Clear();
        raycastAlls.Clear();

        for (int i = 0; i < 3; i++)
        {
            Vector2 position = Input.mousePosition;
            bool mouseButtonPressed = Input.GetMouseButton(i);
            bool mouseButtonTracked = mouseInteractions.ContainsKey(i);
            // A press on a button with no tracked interaction begins a new one, with a fresh ID
            // and left unclaimed.
            bool mouseButtonCaptured = mouseButtonPressed && !mouseButtonTracked;

            if (mouseButtonCaptured)
            {
                var interaction = new Interaction
                {
                    id = NewID(),
                    position = position,
                    deltaPosition = Vector2.zero,
                    phase = InteractionPhase.Began
                };

                interactions.Add(interaction.id, interaction);
                unclaimedIDs.Add(interaction.id);
                mouseInteractions.Add(i, interaction);
            }
            else if (mouseButtonTracked)
            {
                if (mouseButtonPressed)
                {
                    var mouseInteractionState = mouseInteractions[i];

                    var deltaPosition = position - mouseInteractions[i].position;
                    // Previous (100, 200) and current (103, 200) give a delta of (3, 0) and phase
                    // Moved; no movement gives Still.
                    var phase = deltaPosition == Vector2.zero
                              ? InteractionPhase.Still
                              : InteractionPhase.Moved;

                    var interaction = new Interaction
                    {
                        id = mouseInteractionState.id,
                        position = position,
                        deltaPosition = deltaPosition,
                        phase = phase
                    };

                    interactions[interaction.id] = interaction;
                    mouseInteractions[i] = interaction;
                }
                else
                {
                    var mouseInteractionState = mouseInteractions[i];
                    // Ended keeps the last pressed position and a zero delta. An unclaimed ended
                    // interaction stays in unclaimedIDs until the next Update removes it.
                    var interaction = new Interaction
                    {
                        id = mouseInteractionState.id,
                        position = mouseInteractionState.position,
                        deltaPosition = Vector2.zero,
                        phase = InteractionPhase.Ended
                    };

                    interactions[interaction.id] = interaction;
                    deleteIDs.Add(interaction.id);
                    mouseInteractions.Remove(i);
                }
            }
        }

        if (scrollingAmount != null)
        {
            var scrollAmount = Input.GetAxis("Mouse ScrollWheel");

            // When the wheel stops after a claimed scroll, scrolling stays claimed but idle (0
            // blocks new claims) until the 0.1 s timer fires and frees it.
            if (scrollAmount == 0 && scrollingAmount != 0)
            {
                scrollingAmount = 0;
                scrollingIgnorance.StartOver(0);
            }
            else
            {
                scrollingAmount = scrollAmount;
            }
        }
    }

    int NewID()
    {
        var id = unusedID;
        unusedID++;
        return id;
    }

    /// <summary>
    /// Throws for unknown IDs, wording the message by range. With unusedID 5, ID 3 "no longer
    /// exists" and ID 7 "does not yet exist".
    /// </summary>
    public Interaction GetInteraction(int id)
    {
        if (!interactions.ContainsKey(id))
        {
            string reasonSuffix;

            if (id < 0)
            {
                reasonSuffix = "Interaction #" + id + " is invalid. IDs must be positive.";
            }
            else if (id < unusedID)
            {
                reasonSuffix = "Interaction #" + id + " no longer exists.";
            }
            else
            {
                reasonSuffix = "Interaction #" + id + " does not yet exist.";
            }

            throw new System.ArgumentOutOfRangeException("id", id, reasonSuffix);
        }

        return interactions[id];
    }

    /// <summary>
    /// Results follow unclaimedIDs order. onlyIfBegan keeps only presses that started this frame.
    /// </summary>
    public Interaction[] GetUnclaimedInteractions(bool onlyIfBegan = false)
    {
        var unclaimedInteractions = new List<Interaction>();

        foreach (int id in unclaimedIDs)
        {
            unclaimedInteractions.Add(GetInteraction(id));
        }

        if (onlyIfBegan)
        {
            var beganInteractions = new List<Interaction>();

            foreach(Interaction interaction in unclaimedInteractions)
            {
                if (interaction.phase == InteractionPhase.Began)
                {
                    beganInteractions.Add(interaction);
                }
            }

            return beganInteractions.ToArray();
        }
        else
        {
            return unclaimedInteractions.ToArray();
        }
    }

    /// <summary>
    /// Claims the first unclaimed interaction, in unclaimedIDs order, whose position lies inside
    /// screenRect; id is -1 when none does. By default only presses begun this frame qualify, so a
    /// drag that later enters the rect is not taken.
    /// </summary>
    public bool ClaimContainedInteraction(Rect screenRect, out int id, bool onlyIfBegan = true)
    {
        if (!HasUnclaimedInteractions)
        {
            id = -1;
            return false;
        }

        foreach (int unclaimedID in unclaimedIDs)
        {
            if (onlyIfBegan ? interactions[unclaimedID].phase == InteractionPhase.Began : true)
            {
                if (screenRect.Contains(interactions[unclaimedID].position))
                {
                    // Returning right after the claim matters, since ClaimInteraction removes the
                    // ID from the list being enumerated.
                    if (ClaimInteraction(unclaimedID))
                    {
                        id = unclaimedID;
                        return true;
                    }
                }
            }
        }

        id = -1;
        return false;
    }

    /// <summary>
    /// Returns false for an ID that is already claimed or not present. The interaction itself stays
    /// in interactions.
    /// </summary>
    public bool ClaimInteraction(int id)
    {
        if (!unclaimedIDs.Contains(id))
        {
            return false;
        }

        unclaimedIDs.Remove(id);

        return true;
    }

    /// <summary>
    /// Only an interaction that still exists can be unclaimed; one already unclaimed is left as is.
    /// </summary>
    public void UnclaimInteraction(int id)
    {
        if (interactions.ContainsKey(id) && !unclaimedIDs.Contains(id))
        {
            unclaimedIDs.Add(id);
        }
    }

    /// <summary>
    /// While a claim is held, this returns the claimed value (0 when idle) instead of the live
    /// axis.
    /// </summary>
    public float GetScrolling()
    {
        return scrollingAmount != null ? (float)scrollingAmount : Input.GetAxis("Mouse ScrollWheel");
    }

    /// <summary>
    /// Fails while a claim is held or when the wheel is still. A live value of 0.1 becomes the
    /// claim.
    /// </summary>
    public bool ClaimScrolling()
    {
        if (scrollingAmount != null)
        {
            return false;
        }

        float scroll = GetScrolling();

        if (scroll == 0)
        {
            return false;
        }

        scrollingAmount = scroll;

        return true;
    }

    /// <summary>
    /// Claims an unclaimed interaction only if its nearest ray hit is targetCollider, so another
    /// collider in front prevents the claim; id is -1 otherwise.
    /// </summary>
    public bool ClaimIntersectingInteraction(Collider targetCollider, out int id, bool onlyIfBegan = true)
    {
        if (!HasUnclaimedInteractions || targetCollider == null)
        {
            id = -1;
            return false;
        }

        foreach (int unclaimedID in unclaimedIDs)
        {
            if (onlyIfBegan ? interactions[unclaimedID].phase == InteractionPhase.Began : true)
            {
                RaycastHit hit;

                if (Raycast(unclaimedID, out hit))
                {
                    if (hit.collider == targetCollider)
                    {
                        if (ClaimInteraction(unclaimedID))
                        {
                            id = unclaimedID;
                            return true;
                        }
                    }
                }
            }
        }

        id = -1;
        return false;
    }

    /// <summary>
    /// Checks the single-hit cache first, then derives the nearest hit from a cached RaycastAll
    /// result, and only then casts with infinite range on the default layers. Misses are not
    /// cached, so a repeated miss casts again. A cached empty RaycastAll result returns false
    /// without casting.
    /// </summary>
    public bool Raycast(int id, out RaycastHit hit)
    {
        if (raycasts.ContainsKey(id))
        {
            hit = raycasts[id];
            return true;
        }
        else if (raycastAlls.ContainsKey(id))
        {
            RaycastHit[] allHits = raycastAlls[id];

            if (allHits.Length == 0)
            {
                hit = new RaycastHit();
                return false;
            }
            else
            {
                // A cached RaycastAll result, in no particular order, supplies its nearest hit.
                hit = allHits.OrderBy(candidate => candidate.distance).First();
                raycasts[id] = hit;
                return true;
            }
        }
        else if (GetRay(id).Cast(out hit, float.PositiveInfinity, Physics.DefaultRaycastLayers))
        {
            raycasts[id] = hit;
            return true;
        }
        else
        {
            return false;
        }
    }

    public RaycastHit[] RaycastAll(int id)
    {
        if (raycastAlls.ContainsKey(id))
        {
            return raycastAlls[id];
        }

        var allHits = GetRay(id).CastAll(float.PositiveInfinity, Physics.DefaultRaycastLayers);
        // The key was checked just above, and the cache is cleared every Update.
        raycastAlls.Add(id, allHits);
        return allHits;
    }

    public Ray GetRay(int id)
    {
        return GetRay(interactions[id]);
    }

    public Ray GetRay(Interaction interaction)
    {
        return Camera.main.ScreenPointToRay(interaction.position.WithZ(0.0f));
    }
}

/// <summary>
/// A value type: Update stores a new copy each frame rather than changing the old one, so a copy a
/// caller already holds does not change afterward.
/// </summary>
public struct Interaction
{
    public int id;
    public Vector2 position;
    public Vector2 deltaPosition;
    public InteractionPhase phase;

    public override string ToString()
    {
        return "interaction #" + id + " at " + position + " in phase " + phase;
    }
}
