/*
 * Tracks players through a super-speed obstacle of five landing stages: four rows, numbered 0 to
 * 3, then the completion landings as stage 4. Each suit's count of completed landings advances
 * only on a landing of its progress colour whose stage equals the count, and each advance raises a
 * progress event out of 5. A wrong colour or an out-of-order stage regresses the suit, while
 * repeating the stage just completed is ignored. Reaching 5, or exceeding the mercy limit, clears
 * the section: the travel power is disabled and, if the next section is a LauncherSection, the
 * suit is transferred there with no progress colour. RegressPlayer makes the same transfer as soon
 * as a suit passes the mercy limit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SuperSpeedSection : CourseSection
{
    [SerializeField]
    private JetPackSectionLanding[] firstRowLandings;

    [SerializeField]
    private JetPackSectionLanding[] secondRowLandings;

    [SerializeField]
    private JetPackSectionLanding[] thirdRowLandings;

    [SerializeField]
    private JetPackSectionLanding[] fourthRowLandings;

    [SerializeField]
    private JetPackSectionLanding[] completionLandings;

    /// <summary>
    /// Per-suit count of completed landings, from 0 to 5; created in Add and dropped in Remove.
    /// </summary>
    private Dictionary<MobilitySuit, int> completedLandingsByPlayerSuit;
    /// <summary>
    /// Stage of each landing; a landing listed twice across the arrays makes Awake throw on the
    /// duplicate Add.
    /// </summary>
    private Dictionary<JetPackSectionLanding, int> completionIndexByLanding;

    public override TravelPower TravelPower
    {
        get
        {
            return TravelPower.SuperSpeed;
        }
    }

    public IEnumerable<JetPackSectionLanding> Landings
    {
        get
        {
            // Rows are concatenated in stage order and re-read on each access; every landing
            // listed here gets the PlayerLanded handler below.
            return firstRowLandings.Concat(secondRowLandings).Concat(thirdRowLandings).Concat(fourthRowLandings).Concat(completionLandings);
        }
    }

    private void Reset()
    {
        firstRowLandings = new JetPackSectionLanding[4];
        secondRowLandings = new JetPackSectionLanding[4];
        thirdRowLandings = new JetPackSectionLanding[4];
        fourthRowLandings = new JetPackSectionLanding[4];
        // An editor reset gives each of the five arrays four empty slots.
        completionLandings = new JetPackSectionLanding[4];
    }

    protected override void Awake()
    {
        base.Awake();
        completedLandingsByPlayerSuit = new Dictionary<MobilitySuit, int>();
        completionIndexByLanding = new Dictionary<JetPackSectionLanding, int>();
        foreach (JetPackSectionLanding landing in firstRowLandings)
        {
            completionIndexByLanding.Add(landing, 0);
        }
        foreach (JetPackSectionLanding landing in secondRowLandings)
        {
            completionIndexByLanding.Add(landing, 1);
        }
        foreach (JetPackSectionLanding landing in thirdRowLandings)
        {
            completionIndexByLanding.Add(landing, 2);
        }
        foreach (JetPackSectionLanding landing in fourthRowLandings)
        {
            completionIndexByLanding.Add(landing, 3);
        }
        foreach (JetPackSectionLanding landing in completionLandings)
        {
            completionIndexByLanding.Add(landing, 4);
        }
        foreach (JetPackSectionLanding landing in Landings)
        {
            landing.PlayerLanded += (sender, e) =>
            {
                // Events from suits that are not in this section, or that have no progress colour,
                // are ignored.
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
                // Example: at count 3, after the third row, landing again on a third-row landing
                // (stage 2) equals count - 1 and is ignored.
                if (completedLandingsByPlayerSuit[e.Suit] - 1 == completionIndexByLanding[e.Landing])
                {
                    return;
                }
                // Example: at count 1, a third-row landing (stage 2) skips a row, and a first-row
                // landing (stage 0) goes back; both regress the suit.
                if (completedLandingsByPlayerSuit[e.Suit] != completionIndexByLanding[e.Landing])
                {
                    RegressPlayer(e.Suit, RegressionSource.ObstacleFailure);
                    return;
                }
                completedLandingsByPlayerSuit[e.Suit]++;
                OnPlayerProgressed(new PlayerProgressedEventArgs(e.Suit.Avatar, completedLandingsByPlayerSuit[e.Suit], 5, this));
                if (PlayerClearedObstacles(e.Suit))
                {
                    SetTravelPowerEnabled(e.Suit, false);
                    // The suit is passed on only when a LauncherSection follows; otherwise it
                    // stays here with its power disabled.
                    if (NextSection is LauncherSection)
                    {
                        TransferToNextSection(e.Suit, PowerColor.None);
                    }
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
        // The regression event reports the restart against 5 stages and whether the mercy limit is
        // exceeded.
        OnPlayerRegressed(new PlayerRegressedEventArgs(suit.Avatar, PlayerRegressionsExceedMercyLimit(suit), 5, this));
    }

    public override void RegressPlayer(MobilitySuit suit, RegressionSource source)
    {
        base.RegressPlayer(suit, source);
        // Checked after base.RegressPlayer, so once the suit is past the mercy limit it moves on
        // to a following LauncherSection instead of retrying this section.
        if (PlayerRegressionsExceedMercyLimit(suit) && NextSection is LauncherSection)
        {
            TransferToNextSection(suit, PowerColor.None);
        }
    }

    public override bool PlayerClearedObstacles(MobilitySuit suit)
    {
        int progress;
        // Suits missing from the dictionary count as cleared only when they are past the mercy
        // limit.
        return PlayerRegressionsExceedMercyLimit(suit) || (completedLandingsByPlayerSuit.TryGetValue(suit, out progress) &&
            progress >= 5);
    }
}
