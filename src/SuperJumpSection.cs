/*
 * Tracks players through a super-jump obstacle of two landing stages: take-off landings at stage 0
 * and completion landings at stage 1. Each suit keeps a count of completed landings. A landing
 * event advances that count only when the landing matches the suit's progress colour and its stage
 * equals the count, and it then raises a progress event out of 2. A wrong colour or an
 * out-of-order stage regresses the player, while landing again on the stage just completed is
 * ignored. Reaching 2, or exceeding the mercy limit, counts as clearing the section and switches
 * the travel power off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SuperJumpSection : CourseSection
{
    [SerializeField]
    private JetPackSectionLanding[] takeOffLandings;

    [SerializeField]
    private JetPackSectionLanding[] completionLandings;

    /// <summary>
    /// Per-suit count of completed landings, from 0 to 2; created in Add and dropped in Remove.
    /// </summary>
    private Dictionary<MobilitySuit, int> completedLandingsByPlayerSuit;
    /// <summary>
    /// Stage of each landing; a landing listed twice, or listed in both arrays, makes Awake throw
    /// on the duplicate Add.
    /// </summary>
    private Dictionary<JetPackSectionLanding, int> completionIndexByLanding;

    public override TravelPower TravelPower
    {
        get
        {
            return TravelPower.SuperJump;
        }
    }

    public IEnumerable<JetPackSectionLanding> Landings
    {
        get
        {
            // Take-off landings come first, then completion landings, concatenated anew on each
            // read.
            return takeOffLandings.Concat(completionLandings);
        }
    }

    private void Reset()
    {
        // An editor reset leaves four empty completion slots and leaves takeOffLandings untouched.
        completionLandings = new JetPackSectionLanding[4];
    }

    protected override void Awake()
    {
        base.Awake();
        completedLandingsByPlayerSuit = new Dictionary<MobilitySuit, int>();
        completionIndexByLanding = new Dictionary<JetPackSectionLanding, int>();
        foreach (JetPackSectionLanding takeOffLanding in takeOffLandings)
        {
            completionIndexByLanding.Add(takeOffLanding, 0);
        }
        foreach (JetPackSectionLanding completionLanding in completionLandings)
        {
            completionIndexByLanding.Add(completionLanding, 1);
        }
        foreach (JetPackSectionLanding landing in Landings)
        {
            landing.PlayerLanded += (sender, e) =>
            {
                // Events from suits that are not in this section are ignored, and so are events
                // from suits with no progress colour.
                if (!CurrentPlayers.Contains(e.Suit))
                {
                    return;
                }
                if (e.Suit.ProgressColor == PowerColor.None)
                {
                    return;
                }
                if (e.LandingColor != e.Suit.ProgressColor)
                {
                    RegressPlayer(e.Suit, RegressionSource.ObstacleFailure);
                    return;
                }
                // Example: at count 1, after a take-off, landing on any take-off again (stage 0)
                // equals count - 1 and is neither punished nor counted.
                if (completedLandingsByPlayerSuit[e.Suit] - 1 == completionIndexByLanding[e.Landing])
                {
                    return;
                }
                // Example: at count 0, landing on a completion landing (stage 1) skips the
                // take-off and regresses the player.
                if (completedLandingsByPlayerSuit[e.Suit] != completionIndexByLanding[e.Landing])
                {
                    RegressPlayer(e.Suit, RegressionSource.ObstacleFailure);
                    return;
                }
                completedLandingsByPlayerSuit[e.Suit]++;
                // The event carries the new count against a total of 2 stages.
                OnPlayerProgressed(new PlayerProgressedEventArgs(e.Suit.Avatar, completedLandingsByPlayerSuit[e.Suit], 2, this));
                if (PlayerClearedObstacles(e.Suit))
                {
                    SetTravelPowerEnabled(e.Suit, false);
                }
            };
        }
    }

    public override void Add(MobilitySuit suit, PowerColor progressColor)
    {
        base.Add(suit, progressColor);
        completedLandingsByPlayerSuit.Add(suit, 0);
    }

    protected override void Remove(MobilitySuit suit)
    {
        base.Remove(suit);
        completedLandingsByPlayerSuit.Remove(suit);
    }

    protected override void ResetPlayerProgress(MobilitySuit suit)
    {
        completedLandingsByPlayerSuit[suit] = 0;
        // The regression event reports the restart, whether the mercy limit is exceeded, and the
        // total of 2 stages.
        OnPlayerRegressed(new PlayerRegressedEventArgs(suit.Avatar, PlayerRegressionsExceedMercyLimit(suit), 2, this));
    }

    public override bool PlayerClearedObstacles(MobilitySuit suit)
    {
        int progress;
        // TryGetValue lets suits that were never added, or were already removed, count as not
        // cleared unless they are past the mercy limit.
        return PlayerRegressionsExceedMercyLimit(suit) || (completedLandingsByPlayerSuit.TryGetValue(suit, out progress) &&
            progress >= 2);
    }
}
