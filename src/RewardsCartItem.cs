/*
 * Fills one cart row's image and text fields from an appearance reward, and clears them again so
 * the row can be reused. InitializeRewardsCartItem stores the reward, then builds the color label
 * in a different way for each category. ResetCartItem clears every field that initialization sets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RewardsCartItem : MonoBehaviour
{
    [SerializeField]
    private Image rewardImage;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text categoryColorText;
    [SerializeField]
    private Text priceText;

    public AppearanceReward reward { get; protected set; }

    public void InitializeRewardsCartItem(AppearanceReward appearanceReward, Func<Reward, Sprite> rewardSpriteGetter)
    {
        reward = appearanceReward;
        // The sprite comes from the getter the caller passes in, so the sprite lookup is decided
        // outside this row.
        rewardImage.sprite = rewardSpriteGetter(reward);
        nameText.text = reward.Name;

        if (reward.Category == RewardCategory.Eye)
        {
            if (((EyeReward)reward).Iris.Color.Name == "NoColor")
            {
                // Use white instead of Color.clear for eyes because
                // eye iris color doesn't matter and we don't want eye iris color
                // to make the reward egg invisible.
                categoryColorText.color = Color.white;
            }
            else
            {
                categoryColorText.color = ((EyeReward)reward).Iris.Color.Color;
            }
            // For eyes the label uses the iris color, and "NoColor" is replaced by "Eyes", so an
            // eye reward with a colorless iris reads "Eyes".
            categoryColorText.text = $"{((EyeReward)reward).Iris.Color.Name.Replace("NoColor", "Eyes")}";
        }
        else if (reward.Category == RewardCategory.Hair)
        {
            // Hair shows its color name and its color as they are, without the "NoColor" handling
            // used for the other categories.
            categoryColorText.color = reward.Color.Color;
            categoryColorText.text = $"{reward.Color.Name}";
        }
        else
        {
            if (reward.Color.Name == "NoColor")
            {
                categoryColorText.color = Color.white;
            }
            else
            {
                categoryColorText.color = reward.Color.Color;
            }
            // For example, color "Red" with category Shirt gives "Red Shirt", while "NoColor" with
            // Shirt gives just "Shirt".
            categoryColorText.text = $"{reward.Color.Name} {reward.Category}".Replace("NoColor ", string.Empty);
        }

        priceText.text = $"{reward.TokenPrice} tokens";
    }

    public void ResetCartItem()
    {
        reward = null;
        rewardImage.sprite = null;
        nameText.text = string.Empty;
        categoryColorText.color = Color.white;
        categoryColorText.text = string.Empty;
        priceText.text = string.Empty;
    }
}
