using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class JetPackSection : CourseSection {
    /// <summary>
    /// The obstacles that need to be cleared to complete the course that have a first-row color.
    /// </summary>
    [SerializeField]
    private JetPackSectionLanding[] firstRowLandings;
    /// <summary>
    /// The obstacles that need to be cleared to complete the course that have a second-row color.
    /// </summary>
    [SerializeField]
    private JetPackSectionLanding[] secondRowLandings;
    /// <summary>
    /// The obstacles that need to be cleared to complete the course that have a third-row color.
    /// </summary>
    [SerializeField]
    private JetPackSectionLanding[] thirdRowLandings;
    /// <summary>
    /// The obstacles that need to be cleared to complete the course that have a fourth-row color.
    /// </summary>
    [SerializeField]
    private JetPackSectionLanding[] fourthRowLandings;
    /// <summary>
    /// The obstacles that need to be completed after the other colors to finish the course.
    /// </summary>
    [SerializeField]
    private JetPackSectionLanding[] completionLandings;
    /// <summary>
    /// The progress of each of the players to be displayed on the section progress notifier.
    /// </summary>
    private Dictionary<MobilitySuit, int> completedLandingsByPlayerSuit;
    /// <summary>
    /// A value indicating which index in the series of landings that the player will be allowed to proceed to next if the landing is cleared.
    /// </summary>
    private Dictionary<JetPackSectionLanding, int> completionIndexByLanding;
    /// <summary>
    /// Sets up a default configuration of landings.
    /// </summary>
    private void Reset() {
        firstRowLandings = new JetPackSectionLanding[4];
        secondRowLandings = new JetPackSectionLanding[4];
        thirdRowLandings = new JetPackSectionLanding[4];
        fourthRowLandings = new JetPackSectionLanding[4];
        completionLandings = new JetPackSectionLanding[4];
    }
    /// <summary>
    /// A combined set of all of the landings from the color test to the completion section.
    /// </summary>
    /// <value>Each section in the course as a singluar series.</value>
    public IEnumerable<JetPackSectionLanding> Landings {
        get {
            return firstRowLandings.Concat(secondRowLandings).Concat(thirdRowLandings).Concat(fourthRowLandings).Concat(completionLandings);
        }
    }
    /// <summary>
    /// The TravelPower associated with this course.
    /// </summary>
    /// <value>JetPack</value>
    public override TravelPower TravelPower { get { return TravelPower.JetPack; } }
    /// <summary>
    /// Sets up subscriptions so that the player initiated events are reflected in the script.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        completedLandingsByPlayerSuit = new Dictionary<MobilitySuit, int>();
        completionIndexByLanding = new Dictionary<JetPackSectionLanding, int>();
        // Each row's landings map to the count of landings a player must have completed before
        // landing there counts; the completion row needs 4. A landing listed twice makes Add
        // throw.
        foreach (JetPackSectionLanding landing in firstRowLandings) {
            completionIndexByLanding.Add(landing, 0);
        }
        foreach (JetPackSectionLanding landing in secondRowLandings) {
            completionIndexByLanding.Add(landing, 1);
        }
        foreach (JetPackSectionLanding landing in thirdRowLandings) {
            completionIndexByLanding.Add(landing, 2);
        }
        foreach (JetPackSectionLanding landing in fourthRowLandings) {
            completionIndexByLanding.Add(landing, 3);
        }
        foreach (JetPackSectionLanding landing in completionLandings) {
            completionIndexByLanding.Add(landing, 4);
        }
        foreach (JetPackSectionLanding landing in Landings) {
            landing.PlayerLanded += (sender, e) => {
                // Only landings by players in this section, with an assigned colour, count.
                if (!CurrentPlayers.Contains(e.Suit)) return;
                if (e.Suit.ProgressColor == PowerColor.None) return;
                // Landing on the wrong colour sends the player back, whatever the row.
                if (e.LandingColor != e.Suit.ProgressColor) {
                    RegressPlayer(e.Suit, RegressionSource.ObstacleFailure);
                    return;
                }
                // Re-landing on a row just cleared is ignored, so standing on a platform after
                // clearing it does not regress.
                if (completedLandingsByPlayerSuit[e.Suit] - 1 == completionIndexByLanding[e.Landing]) return;
                // Skipping ahead or going back to an earlier row counts as a failure.
                if (completedLandingsByPlayerSuit[e.Suit] != completionIndexByLanding[e.Landing]) {
                    RegressPlayer(e.Suit, RegressionSource.ObstacleFailure);
                    return;
                }
                completedLandingsByPlayerSuit[e.Suit]++;
                // 5 is the total number of rows, matching the count checked in
                // PlayerClearedObstacles.
                OnPlayerProgressed(new PlayerProgressedEventArgs(e.Suit.Avatar, completedLandingsByPlayerSuit[e.Suit], 5, this));
                // Ensures that the game sends avatars back to default after clearing the section.
                if (PlayerClearedObstacles(e.Suit)) {
                    SetTravelPowerEnabled(e.Suit, false);
                }
            };
        }
    }
    public override void Add(MobilitySuit suit, PowerColor progressColor) {
        base.Add(suit, progressColor);
        // Each added suit starts at zero; adding the same suit twice makes Add throw.
        completedLandingsByPlayerSuit.Add(suit, 0);
    }
    protected override void Remove(MobilitySuit suit) {
        base.Remove(suit);
        completedLandingsByPlayerSuit.Remove(suit);
    }
    protected override void ResetPlayerProgress(MobilitySuit suit) {
        completedLandingsByPlayerSuit[suit] = 0;
        OnPlayerRegressed(new PlayerRegressedEventArgs(suit.Avatar, PlayerRegressionsExceedMercyLimit(suit), 5, this));
    }
    public override void RegressPlayer(MobilitySuit suit, RegressionSource source) {
        base.RegressPlayer(suit, source);
        // Regression also grounds the player on every client by forcing the jetpack off.
        suit.GetComponent<JetPack>().RpcReleaseAtClient();
    }
    public override bool PlayerClearedObstacles(MobilitySuit suit) {
        int completedLandings;
        // A player past the mercy limit counts as cleared, so they are let through even without
        // finishing; an unknown suit counts as not cleared.
        return PlayerRegressionsExceedMercyLimit(suit) || (completedLandingsByPlayerSuit.TryGetValue(suit, out completedLandings) && completedLandings >= 5);
    }
}
