/*
 * Event data exposing the equipped rewards as a public list field; the constructor stores the
 * given list itself, not a copy.
 */
using System.Collections.Generic;

using System;

public class EquippedRewardsEventArgs : EventArgs {
    public List<Reward> equippedRewards;

    public EquippedRewardsEventArgs (List<Reward> rewardsEquipped) {
        this.equippedRewards = rewardsEquipped;
    }
}
