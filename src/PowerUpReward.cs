/*
 * A Reward fixed to the PowerUp category that adds nothing else to the base.
 */
using UnityEngine;

public class PowerUpReward : Reward {
	public PowerUpReward (int id, string name, string description, bool isPurchasable, int price, string iconPath) : base(id, RewardCategory.PowerUp, name, description, isPurchasable, price, iconPath) {}
}
