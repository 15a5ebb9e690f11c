/*
 * Event data holding a count per Reward; the constructor stores the given dictionary itself.
 */
using System;
using System.Collections.Generic;

public class OwnedRewardsEventArgs : EventArgs
{
  public OwnedRewardsEventArgs(Dictionary<Reward, int> rewardsOwned) 
  {
    ownedRewards = rewardsOwned;
  }

  public Dictionary<Reward, int> ownedRewards { get; set; }
}
