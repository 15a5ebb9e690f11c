/*
 * Holds one avatar's chosen appearance rewards and builds the sprites that draw them. The
 * constructor stores the ten parts, then asks the caller's rewardSpriteGetter for a sprite for
 * each part: a stack of portrait layers from LoadPortraitLayers, plus separate suit and background
 * sprites. GetRewardIds flattens the parts into a fixed-order id array.
 */
using UnityEngine;
public class Appearance
{
    public Appearance(HairReward hair, 
                    EyeReward eye,
                    EarReward ear,
                    NoseReward nose,
                    MouthReward mouth,
                    HeadReward head,
                    ExtraReward extra,
                    ShirtReward shirt,
                    BackgroundReward background,
                    SpacesuitReward spacesuit,
                    System.Func<AppearanceReward, Sprite> rewardSpriteGetter)
    {
        Hair = hair;
        Eye = eye;
        Ear = ear;
        Nose = nose;
        Mouth = mouth;
        Head = head;
        Extra = extra;
        Shirt = shirt;
        Background = background;
        Spacesuit = spacesuit;

        // A failure while building layers, such as a null Hair, Head or Extra part being
        // dereferenced, is logged and replaced with an empty layer array so the rest of the
        // appearance still loads.
        try
        {
            LayeredPortraitTextures = LoadPortraitLayers(rewardSpriteGetter);
        }
        catch (System.Exception exception)
        {
            Debug.LogError(string.Format("Portrait layer loading failed; ignoring portrait layers.\n{0}", exception));
            LayeredPortraitTextures = new Sprite[0];
        }

        // Suit and background are optional: a missing part leaves its sprite null instead of
        // calling the getter.
        SuitTexture = (Spacesuit != null) ? rewardSpriteGetter(Spacesuit) : null;
        BackgroundTexture = (Background != null) ? rewardSpriteGetter(Background) : null;
    }

    public Sprite[] LayeredPortraitTextures { get; protected set; }
    public Sprite SuitTexture { get; protected set; }
    public Sprite BackgroundTexture { get; protected set; }

    public HairReward Hair { get; protected set; }
    public EyeReward Eye { get; protected set; }
    public EarReward Ear { get; protected set; }
    public NoseReward Nose { get; protected set; }
    public MouthReward Mouth { get; protected set; }
    public HeadReward Head { get; protected set; }
    public ExtraReward Extra { get; protected set; }
    public ShirtReward Shirt { get; protected set; }
    public BackgroundReward Background { get; protected set; }
    public SpacesuitReward Spacesuit { get; protected set; }

    /// <summary>
    /// Returns ten ids in slot order hair, eye, ear, nose, mouth, head, extra, shirt, background,
    /// spacesuit, with -1 for an empty slot; for example, no extra and no spacesuit gives -1 at
    /// indexes 6 and 9.
    /// </summary>
    public int[] GetRewardIds()
    {
        return new int[]
        {
            (Hair != null) ? Hair.RewardId : -1,
            (Eye != null) ? Eye.RewardId : -1,
            (Ear != null) ? Ear.RewardId : -1,
            (Nose != null) ? Nose.RewardId : -1,
            (Mouth != null) ? Mouth.RewardId : -1,
            (Head != null) ? Head.RewardId : -1,
            (Extra != null) ? Extra.RewardId : -1,
            (Shirt != null) ? Shirt.RewardId : -1,
            (Background != null) ? Background.RewardId : -1,
            (Spacesuit != null) ? Spacesuit.RewardId : -1,
        };
    }

    /// <summary>
    /// Lists the layers in stacking order: optional hair back, shirt, neck, ear, head, mouth, nose,
    /// eye, then hair, with Extra placed just before or just after the hair according to
    /// IsAboveHair, giving nine or ten sprites.
    /// </summary>
    private Sprite[] LoadPortraitLayers(System.Func<AppearanceReward, Sprite> rewardSpriteGetter)
    {
        var layers = new System.Collections.Generic.List<Sprite>(10);

        if (Hair.HairBack != null)
        {
            layers.Add(rewardSpriteGetter(Hair.HairBack));
        }

        layers.Add(rewardSpriteGetter(Shirt));
        layers.Add(rewardSpriteGetter(Head.Neck));
        layers.Add(rewardSpriteGetter(Ear));
        layers.Add(rewardSpriteGetter(Head));
        layers.Add(rewardSpriteGetter(Mouth));
        layers.Add(rewardSpriteGetter(Nose));
        layers.Add(rewardSpriteGetter(Eye));
        
        if (!Extra.IsAboveHair)
        {
            layers.Add(rewardSpriteGetter(Extra));
        }

        layers.Add(rewardSpriteGetter(Hair));

        if (Extra.IsAboveHair)
        {
            layers.Add(rewardSpriteGetter(Extra));
        }

        return layers.ToArray();
    }
}
