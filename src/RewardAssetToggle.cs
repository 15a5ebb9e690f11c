/*
 * Sets up one toggle in a reward picker. InitializeRewardToggle stores the reward, fills the
 * thumbnail and label, sizes and tints the label panel, and pins it to the top or bottom edge.
 * SnapToSelf asks a parent ScrollRectSnapper to scroll to this toggle while it is on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RewardAssetToggle : MonoBehaviour {

	[SerializeField]
	private Image thumbnail;
	[SerializeField]
	private RectTransform panelRectTransform;
	private Toggle toggle;

	public AppearanceReward Reward { get; protected set; }

	void Awake () {
		// The Toggle is cached here, so SnapToSelf needs a Toggle on this same object.
		toggle = GetComponent<Toggle>();
	}

	public void InitializeRewardToggle (
		Reward theReward, 
		Color panelColor, 
		bool labelOnTop, 
		float labelHeight,
		Func<Reward, Sprite> rewardSpriteGetter
	) { 
		
		// The cast throws InvalidCastException if the reward is not an AppearanceReward.
		Reward = (AppearanceReward)theReward;
		panelRectTransform.sizeDelta = new Vector2(panelRectTransform.sizeDelta.x, labelHeight);
		thumbnail.sprite = rewardSpriteGetter(Reward);

		if (labelOnTop) {
			panelRectTransform.anchorMin = new Vector2(0, 1);
			panelRectTransform.anchorMax = new Vector2(1, 1);
			panelRectTransform.pivot = new Vector2 (.5f, 1f);
		}
		else  {
			panelRectTransform.anchorMin = new Vector2(0, 0);
			panelRectTransform.anchorMax = new Vector2(1, 0);
			panelRectTransform.pivot = new Vector2 (.5f, 0f);
		}

		// The object is named after the reward's ID, so each toggle in the list can be told apart
		// by name.
		gameObject.name = Reward.RewardId.ToString();

		Image img = panelRectTransform.GetComponent<Image>();
		img.color = panelColor;


		Text label = panelRectTransform.GetComponentInChildren<Text>();
		label.text = Reward.Name;
	}

	public void SnapToSelf() {
		if (toggle.isOn) {
			ScrollRectSnapper scrollRectSnapper = GetComponentInParent<ScrollRectSnapper>();
			if (scrollRectSnapper != null) {
				scrollRectSnapper.SnapToChild(transform.GetSiblingIndex());
			}
		}
	}
}
