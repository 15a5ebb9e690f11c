/// <summary>
/// Appearance reward fixed to the Shirt category; every other argument passes straight to the base
/// constructor.
/// </summary>
public class ShirtReward : AppearanceReward
{
    public ShirtReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible)
        : base(id, RewardCategory.Shirt, name, description, isPurchasable, price, iconPath, color, isVisible)
    {
    }
}
