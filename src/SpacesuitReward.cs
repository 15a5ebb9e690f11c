/// <summary>
/// Appearance reward fixed to the Spacesuit category, passing every other constructor argument
/// unchanged to the base class.
/// </summary>
public class SpacesuitReward : AppearanceReward
{
    public SpacesuitReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible)
        : base(id, RewardCategory.Spacesuit, name, description, isPurchasable, price, iconPath, color, isVisible)
    {
    }
}
