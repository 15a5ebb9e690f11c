/*
 * A course section with no travel power whose players finish at a landing. It gets its match
 * through a MatchProvider callback and counts a lap whenever a player transfers onward. On landing
 * it reports progress, and when the landing completes the final lap it records that lap, removes
 * the player and re-enables the jet pack.
 */
using System;
using UnityEngine;

public class LauncherSection : CourseSection {
    [SerializeField] private JetPackSectionLanding completionLanding;

    private VelocityMatch match;

    public override TravelPower TravelPower {
        get { return global::TravelPower.None; }
    }

    protected override void Awake() {
        base.Awake();

        // match stays null until this callback runs, and both the landing handler and
        // TransferToNextSection depend on it.
        FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(
            (providedMatch) => { match = providedMatch; });

        completionLanding.PlayerLanded += (sender, e) => {
            // Landings by players who are not in this section are ignored.
            if (!CurrentPlayers.Contains(e.Suit)) { return; }

            Avatar avatar = e.Suit.Avatar;

            // Progress is 1 of 1 because reaching the landing completes the section.
            OnPlayerProgressed(new PlayerProgressedEventArgs(
                avatar, 1, 1, this));

            // The lap is added here only when it is the last one: with MatchLapCount 3 and 2 laps
            // recorded, 2+1 equals 3, so the third lap is recorded and the player leaves the
            // section.
            if (match.GetLapCount(avatar.GameName) + 1 == match.MatchLapCount) {
                match.AddLap(avatar.GameName);
                Remove(e.Suit);

                e.Suit.SetProgressColor(PowerColor.None);
                e.Suit.SetTravelPowerEnabled(global::TravelPower.JetPack, true);
            }
        };
    }

    public override void TransferToNextSection(MobilitySuit suit, PowerColor progressColor) {
        string gameName = suit.Avatar.GameName;
        match.AddLap(gameName);

        base.TransferToNextSection(suit, progressColor);
    }

    /// <summary>
    /// Only the regression event is raised here, and nothing on the suit is reset.
    /// </summary>
    protected override void ResetPlayerProgress(MobilitySuit suit) {
        OnPlayerRegressed(new PlayerRegressedEventArgs(
            suit.Avatar, 
            PlayerRegressionsExceedMercyLimit(suit), 
            1,
            this));
    }

    /// <summary>
    /// Being in this section counts as having cleared its obstacles.
    /// </summary>
    public override bool PlayerClearedObstacles(MobilitySuit suit) {
        return CurrentPlayers.Contains(suit);
    }
}
