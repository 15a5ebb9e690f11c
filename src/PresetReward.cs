/// <summary>
/// A preset groups the parts it needs; each part property may be unset, and setting them never
/// affects this preset's own price or category.
/// </summary>
public class PresetReward : AppearanceReward
{
    /// <summary>
    /// Category is always Preset; the remaining arguments pass straight to AppearanceReward.
    /// </summary>
    public PresetReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible)
        : base(id, RewardCategory.Preset, name, description, isPurchasable, price, iconPath, color, isVisible)
    {
    }

    // Make it easy to query what rewards need to be unlocked to obtain
    // this preset.

    // Hair
    public HairReward Hair { get; set; }
    // Eye
    public EyeReward Eye { get; set; }
    // Ear
    public EarReward Ear { get; set; }
    // Nose
    public NoseReward Nose { get; set; }
    // Mouth
    public MouthReward Mouth { get; set; }
    // Head
    public HeadReward Head { get; set; }
    // Extra
    public ExtraReward Extra { get; set; }
    // Shirt
    public ShirtReward Shirt { get; set; }

    // Background
    public BackgroundReward Background { get; set; }
}
