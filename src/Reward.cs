/// <summary>
/// Abstract base for rewards. The constructor copies each argument into a property whose setter is
/// protected, so only subclasses can change it afterward. ToString prints the category followed by
/// "Reward", then the id, name, description, token price and sprite name, leaving out
/// IsPurchasable.
/// </summary>
public abstract class Reward
{
    public Reward(int id, RewardCategory category, string name, string description, bool isPurchasable, int price, string spriteName)
    {
        RewardId = id;
        Category = category;
        Name = name;
        Description = description;
        IsPurchasable = isPurchasable;
        TokenPrice = price;
        SpriteName = spriteName;
    }

    public int RewardId { get; protected set; }
    public RewardCategory Category { get; protected set; }
    public string Description { get; protected set; }
    public string Name { get; protected set; }
    public bool IsPurchasable { get; protected set; }
    public int TokenPrice { get; protected set; }
    public string SpriteName { get; protected set; }

    public override string ToString()
    {
        return $"[{Category}Reward: RewardId={RewardId}, Name={Name}, Description={Description}, TokenPrice={TokenPrice}, SpriteName={SpriteName}]";
    }
}
