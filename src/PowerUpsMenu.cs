/*
 * Runs a screen where the player buys power-ups with tokens and puts owned ones into a left and a
 * right slot kept on the player profile. Awake wires profile events, slot toggles and buy buttons,
 * then hides the screen; Start, which runs the first time the screen is shown, restores the slot
 * toggles from the profile. Buy clicks queue quantities in rewardsToPurchase and call StartOver on
 * purchaseTimer, whose Stopped event sends the whole batch through RewardsService. Success charges
 * tokens and raises owned counts on the profile; failure requeues the batch and offers a retry.
 * The cached owned counts feed SetTogglesInteractiveState, which decides which slot toggles can be
 * used.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class PowerUpsMenu : MonoBehaviour, IMenu {

	public PersonalizeMenu backMenu;

	[SerializeField]
	private GameObject powerUpPanelGameObject;

	/// <summary>
	/// Every label in this array shows the same token balance, so the balance can appear on several
	/// parts of the screen at once.
	/// </summary>
	[SerializeField]
	private Text[] tokensAvailable;



	[SerializeField]
	private Text boostPadButtonText;
	[SerializeField]
	private Text boostPadsAlreadyOwned;
	[SerializeField]
	private Button boostPadBuyButton;
	/// <summary>
	/// Each power-up has one toggle per slot; the left ones share leftToggleGroup and the right
	/// ones share rightToggleGroup.
	/// </summary>
	[SerializeField]
	private Toggle boostPadLeftSlotToggle;
	[SerializeField]
	private Toggle boostPadRightSlotToggle;

	[SerializeField]
	private Text cloakButtonText;
	[SerializeField]
	private Text cloaksAlreadyOwned;
	[SerializeField]
	private Button cloakBuyButton;
	[SerializeField]
	private Toggle cloakLeftSlotToggle;
	[SerializeField]
	private Toggle cloakRightSlotToggle;

	[SerializeField]
	private Text freezeTrapButtonText;
	[SerializeField]
	private Text freezeTrapsAlreadyOwned;
	[SerializeField]
	private Button freezeTrapBuyButton;
	[SerializeField]
	private Toggle freezeTrapLeftSlotToggle;
	[SerializeField]
	private Toggle freezeTrapRightSlotToggle;

	[SerializeField]
	private Text repelButtonText;
	[SerializeField]
	private Text repelsAlreadyOwned;
	[SerializeField]
	private Button repelBuyButton;
	[SerializeField]
	private Toggle repelLeftSlotToggle;
	[SerializeField]
	private Toggle repelRightSlotToggle;

	[SerializeField]
	private Text shieldButtonText;
	[SerializeField]
	private Text shieldsAlreadyOwned;
	[SerializeField]
	private Button shieldBuyButton;
	[SerializeField]
	private Toggle shieldLeftSlotToggle;
	[SerializeField]
	private Toggle shieldRightSlotToggle;



	[SerializeField]
	private Color boostPadColor;
	[SerializeField]
	private Color cloakColor;
	[SerializeField]
	private Color freezeTrapColor;
	[SerializeField]
	private Color repelColor;
	[SerializeField]
	private Color shieldColor;


	/// <summary>
	/// Unity's ToggleGroup switches off the group's other toggles when one turns on, so each slot
	/// holds at most one power-up, and the ones switched off run their Assign handler's "off"
	/// branch.
	/// </summary>
	[SerializeField]
	private ToggleGroup leftToggleGroup;
	[SerializeField]
	private ToggleGroup rightToggleGroup;

		
	/// <summary>
	/// Shared dialog used to report a failed purchase batch and offer "Cancel" or "Try again".
	/// </summary>
	private ModalPanel modalPanel;
	private TimeProvider time;
	private PlayerProfile playerProfile;
	private RewardsService rewardsService;

	/// <summary>
	/// Pending purchase batch: reward to quantity clicked since the last send, emptied when the
	/// batch is sent or cancelled.
	/// </summary>
	private Dictionary<Reward, int> rewardsToPurchase;
	/// <summary>
	/// Built with the same arguments that TransitionFromMenu uses for seconds, so it is a
	/// one-second wait; its Stopped event sends the pending batch.
	/// </summary>
	private Timer purchaseTimer;

	/// <summary>
	/// Cached owned counts, set only in the OwnedRewardsChanged handler; they start at 0, so every
	/// slot toggle stays disabled until that event reports ownership.
	/// </summary>
	private int boostPadsOwned;
	private int cloaksOwned;
	private int freezeTrapsOwned;
	private int repelsOwned;
	private int shieldsOwned;

	public Texture2D ringColor;
	/// <summary>
	/// Glow colour passed to the error dialog.
	/// </summary>
	public Color glowColor;
	[SerializeField]
	private Sprite cautionIcon;

		

	/// <summary>
	/// Gets its services from the object tagged "Provider", so that object must exist and carry
	/// TimeProvider and PlayerProfile before this menu wakes.
	/// </summary>
	private void Awake () {
		GameObject providers = GameObject.FindWithTag("Provider");
		this.time = providers.GetComponent<TimeProvider>();
		this.playerProfile = providers.GetComponent<PlayerProfile>();
		this.rewardsService = RewardsService.rewardsService;
		this.purchaseTimer = new Timer(this.time, 1, 0);
		this.rewardsToPurchase = new Dictionary<Reward, int>();

		this.modalPanel = ModalPanel.Instance();

		this.purchaseTimer.Stopped += (object sender, EventArgs e) => {
			this.PurchaseRewards();
		};
		// Runs once with the current balance so the buy buttons are correct before any balance
		// change arrives.
		this.UpdatePurchasability(this.playerProfile.TokenBalance);
		this.playerProfile.TokenBalanceChanged += (PlayerProfile profile, int balance) => {
			this.UpdatePurchasability(balance);
		};

		// Reacts to a new owned-rewards list: clears slots whose power-up is no longer listed,
		// refreshes the cached counts and labels, resets the buy labels and recomputes toggle
		// access.
		this.playerProfile.OwnedRewardsChanged += (PlayerProfile profile, IEnumerable<KeyValuePair<int, int>> ownedCountByRewardId) => {

			bool leftSlotAssigned = false;
			bool rightSlotAssigned = false;

			// A slot stays assigned when its power-up's id appears as a key; the count is not
			// checked, so a key with count 0 still keeps the slot. An empty or unknown slot name
			// looks up as 0.
			foreach(KeyValuePair<int, int> pair in ownedCountByRewardId) {
				
				if(LookupPowerUpIdByName(this.playerProfile.PowerUpSlotLeft) == pair.Key) {
					leftSlotAssigned = true;
				}
				if(LookupPowerUpIdByName(this.playerProfile.PowerUpSlotRight) == pair.Key) {
					rightSlotAssigned = true;
				}
			}
			if(!leftSlotAssigned) this.playerProfile.PowerUpSlotLeft = string.Empty;
			if(!rightSlotAssigned) this.playerProfile.PowerUpSlotRight = string.Empty;
			// Flushes PlayerPrefs to disk right after any slot was cleared.
			PlayerPrefs.Save();


			// Only ids present in the list update a count; a power-up missing from it keeps its
			// earlier count and label.
			foreach(KeyValuePair<int, int> pair in ownedCountByRewardId) {
				
				if(3804 == pair.Key) {
					this.shieldsOwned = pair.Value;
					this.shieldsAlreadyOwned.text = this.shieldsOwned.ToString();
				}
				else if(3805 == pair.Key) {
					this.cloaksOwned = pair.Value;
					this.cloaksAlreadyOwned.text = this.cloaksOwned.ToString();
				}
				else if(3806 == pair.Key) {
					this.repelsOwned = pair.Value;
					this.repelsAlreadyOwned.text = this.repelsOwned.ToString();
				}
				else if(3807 == pair.Key) {
					this.freezeTrapsOwned = pair.Value;
					this.freezeTrapsAlreadyOwned.text = this.freezeTrapsOwned.ToString();
				}
				else if(3808 == pair.Key) {
					this.boostPadsOwned = pair.Value;
					this.boostPadsAlreadyOwned.text = this.boostPadsOwned.ToString();
				}
			}
			// Puts back the price text that the Purchase*PowerUp methods swapped for "Buying ...",
			// so a reported ownership change ends the "buying" state shown.
			this.boostPadButtonText.text = "Buy for 10 tokens";
			this.cloakButtonText.text = "Buy for 10 tokens";
			this.freezeTrapButtonText.text = "Buy for 10 tokens";
			this.repelButtonText.text = "Buy for 25 tokens";
			this.shieldButtonText.text = "Buy for 10 tokens";

			// Counts have changed, so which slot toggles may be used has to be recomputed.
			this.SetTogglesInteractiveState();	
			

		};
	
		this.boostPadLeftSlotToggle.group = leftToggleGroup;
		this.boostPadRightSlotToggle.group = rightToggleGroup;
		this.cloakLeftSlotToggle.group = leftToggleGroup;
		this.cloakRightSlotToggle.group = rightToggleGroup;
		this.freezeTrapLeftSlotToggle.group = leftToggleGroup;
		this.freezeTrapRightSlotToggle.group = rightToggleGroup;
		this.repelLeftSlotToggle.group = leftToggleGroup;
		this.repelRightSlotToggle.group = rightToggleGroup;
		this.shieldLeftSlotToggle.group = leftToggleGroup;
		this.shieldRightSlotToggle.group = rightToggleGroup;

		// Listeners are added here in Awake, before Start sets any toggle on, so the saved slots
		// restored in Start also run these handlers.
		this.boostPadLeftSlotToggle.onValueChanged.AddListener(this.AssignBoostPadToLeftSlot);
		this.cloakLeftSlotToggle.onValueChanged.AddListener(this.AssignCloakToLeftSlot);
		this.freezeTrapLeftSlotToggle.onValueChanged.AddListener(this.AssignFreezeTrapToLeftSlot);
		this.repelLeftSlotToggle.onValueChanged.AddListener(this.AssignRepelToLeftSlot);
		this.shieldLeftSlotToggle.onValueChanged.AddListener(this.AssignShieldToLeftSlot);


		this.boostPadRightSlotToggle.onValueChanged.AddListener(this.AssignBoostPadToRightSlot);
		this.cloakRightSlotToggle.onValueChanged.AddListener(this.AssignCloakToRightSlot);
		this.freezeTrapRightSlotToggle.onValueChanged.AddListener(this.AssignFreezeTrapToRightSlot);
		this.repelRightSlotToggle.onValueChanged.AddListener(this.AssignRepelToRightSlot);
		this.shieldRightSlotToggle.onValueChanged.AddListener(this.AssignShieldToRightSlot);


		this.boostPadBuyButton.onClick.AddListener(this.PurchaseBoostPadPowerUp);
		this.cloakBuyButton.onClick.AddListener(this.PurchaseCloakPowerUp);
		this.freezeTrapBuyButton.onClick.AddListener(this.PurchaseFreezeTrapPowerUp);
		this.repelBuyButton.onClick.AddListener(this.PurchaseRepelPowerUp);
		this.shieldBuyButton.onClick.AddListener(this.PurchaseShieldPowerUp);
		// The menu starts hidden; TransitionFromMenu shows it again. Because the object is
		// inactive, Unity defers Start until that first showing.
		this.gameObject.SetActive(false);
		this.powerUpPanelGameObject.SetActive(false);

			
	}


	/// <summary>
	/// A button is enabled when the balance covers the price from CanBuyPowerUp; with 20 tokens the
	/// Repel button (25) is disabled and the four 10-token buttons are enabled.
	/// </summary>
	private void UpdatePurchasability(int tokenBalance) {
		foreach(Text label in this.tokensAvailable) {
			label.text = tokenBalance.ToString();
		}
		
		this.boostPadBuyButton.interactable = this.CanBuyPowerUp("BoostPad");
		this.cloakBuyButton.interactable = this.CanBuyPowerUp("Cloak");
		this.freezeTrapBuyButton.interactable = this.CanBuyPowerUp("FreezeTrap");
		this.repelBuyButton.interactable = this.CanBuyPowerUp("Repel");
		this.shieldBuyButton.interactable = this.CanBuyPowerUp("Shield");
	}

	/// <summary>
	/// Reverse of LookupPowerUpIdByName; an unknown id gives an empty string.
	/// </summary>
	private string LookupPowerUpNameById(int thePowerUpId) {
		switch (thePowerUpId) {
		case 3804:
			return "Shield";
		case 3805:
			return "Cloak";
		case 3806:
			return "Repel";
		case 3807:
			return "FreezeTrap";
		case 3808:
			return "BoostPad";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Maps the slot names stored on the profile to reward ids; any other name, including empty,
	/// gives 0.
	/// </summary>
	private int LookupPowerUpIdByName(string thePowerUpName) {
		if(thePowerUpName == "Shield") return 3804;
		if(thePowerUpName == "Cloak") return 3805;
		if(thePowerUpName == "Repel") return 3806;
		if(thePowerUpName == "FreezeTrap") return 3807;
		if(thePowerUpName == "BoostPad") return 3808;
		return 0;
	}

	/// <summary>
	/// Turns on the toggle matching each saved slot name, which fires its Assign handler and sets
	/// the label and colour; an empty or unknown name turns every toggle of that slot off.
	/// </summary>
	private void Start() {
		switch (this.playerProfile.PowerUpSlotLeft) {
			case "BoostPad":
				this.boostPadLeftSlotToggle.isOn = true;
				break;
			case "Cloak":
				this.cloakLeftSlotToggle.isOn = true;
				break;
			case "FreezeTrap":
				this.freezeTrapLeftSlotToggle.isOn = true;
				break;
			case "Repel":
				this.repelLeftSlotToggle.isOn = true;
				break;
			case "Shield":
				this.shieldLeftSlotToggle.isOn = true;
				break;
			default:
				this.boostPadLeftSlotToggle.isOn = false;
				this.cloakLeftSlotToggle.isOn = false;
				this.freezeTrapLeftSlotToggle.isOn = false;
				this.repelLeftSlotToggle.isOn = false;
				this.shieldLeftSlotToggle.isOn = false;
				break;
		}

		switch (this.playerProfile.PowerUpSlotRight) {
			case "BoostPad":
				this.boostPadRightSlotToggle.isOn = true;
				break;
			case "Cloak":
				this.cloakRightSlotToggle.isOn = true;
				break;
			case "FreezeTrap":
				this.freezeTrapRightSlotToggle.isOn = true;
				break;
			case "Repel":
				this.repelRightSlotToggle.isOn = true;
				break;
			case "Shield":
				this.shieldRightSlotToggle.isOn = true;
				break;
			default:
				this.boostPadRightSlotToggle.isOn = false;
				this.cloakRightSlotToggle.isOn = false;
				this.freezeTrapRightSlotToggle.isOn = false;
				this.repelRightSlotToggle.isOn = false;
				this.shieldRightSlotToggle.isOn = false;
				break;
		}
	}


	/// <summary>
	/// Price check only for enabling buttons: Repel needs 25 tokens, every other name 10. The
	/// amount actually charged comes from Reward.TokenPrice in the purchase callback.
	/// </summary>
	private bool CanBuyPowerUp(string powerUpName) {
		float price = 10f;
		if(powerUpName == "Repel") {
			price = 25f;
		}
		return this.playerProfile.TokenBalance >= price;
	}

	/// <summary>
	/// A slot toggle is usable only when at least one of that power-up is owned and the same
	/// power-up is not already on in the other slot, which stops one power-up filling both slots.
	/// Example: with 2 boost pads and the right boost-pad toggle on, the left one becomes
	/// non-interactive.
	/// </summary>
	private void SetTogglesInteractiveState() {
		this.boostPadLeftSlotToggle.interactable = (this.boostPadsOwned > 0 && !this.boostPadRightSlotToggle.isOn) ? true : false;
		CanvasGroup boostPadLeftGroup = this.boostPadLeftSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(boostPadLeftGroup != null) {
			// The child CanvasGroup's alpha goes to 0 for a non-interactive toggle, hiding that
			// part of it rather than greying it; toggles without a CanvasGroup keep their look.
			boostPadLeftGroup.alpha = this.boostPadLeftSlotToggle.interactable ? 1f : 0f;
		}
		this.boostPadRightSlotToggle.interactable = (this.boostPadsOwned > 0 && !this.boostPadLeftSlotToggle.isOn) ? true : false;
		CanvasGroup boostPadRightGroup = this.boostPadRightSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(boostPadRightGroup != null) {
			boostPadRightGroup.alpha = this.boostPadRightSlotToggle.interactable ? 1f : 0f;
		}

		this.cloakLeftSlotToggle.interactable = (this.cloaksOwned > 0 && !this.cloakRightSlotToggle.isOn) ? true : false;
		CanvasGroup cloakLeftGroup = this.cloakLeftSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(cloakLeftGroup != null) {
			cloakLeftGroup.alpha = this.cloakLeftSlotToggle.interactable ? 1f : 0f;
		}
		this.cloakRightSlotToggle.interactable = (this.cloaksOwned > 0 && !this.cloakLeftSlotToggle.isOn) ? true : false;
		CanvasGroup cloakRightGroup = this.cloakRightSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(cloakRightGroup != null) {
			cloakRightGroup.alpha = this.cloakRightSlotToggle.interactable ? 1f : 0f;
		}

		this.freezeTrapLeftSlotToggle.interactable = (this.freezeTrapsOwned > 0 && !this.freezeTrapRightSlotToggle.isOn) ? true : false;
		CanvasGroup freezeTrapLeftGroup = this.freezeTrapLeftSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(freezeTrapLeftGroup != null) {
			freezeTrapLeftGroup.alpha = this.freezeTrapLeftSlotToggle.interactable ? 1f : 0f;
		}
		this.freezeTrapRightSlotToggle.interactable = (this.freezeTrapsOwned > 0 && !this.freezeTrapLeftSlotToggle.isOn) ? true : false;
		CanvasGroup freezeTrapRightGroup = this.freezeTrapRightSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(freezeTrapRightGroup != null) {
			freezeTrapRightGroup.alpha = this.freezeTrapRightSlotToggle.interactable ? 1f : 0f;
		}

		this.repelLeftSlotToggle.interactable = (this.repelsOwned > 0 && !this.repelRightSlotToggle.isOn) ? true : false;
		CanvasGroup repelLeftGroup = this.repelLeftSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(repelLeftGroup != null) {
			repelLeftGroup.alpha = this.repelLeftSlotToggle.interactable ? 1f : 0f;
		}
		this.repelRightSlotToggle.interactable = (this.repelsOwned > 0 && !this.repelLeftSlotToggle.isOn) ? true : false;
		CanvasGroup repelRightGroup = this.repelRightSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(repelRightGroup != null) {
			repelRightGroup.alpha = this.repelRightSlotToggle.interactable ? 1f : 0f;
		}

		this.shieldLeftSlotToggle.interactable = (this.shieldsOwned > 0 && !this.shieldRightSlotToggle.isOn) ? true : false;
		CanvasGroup shieldLeftGroup = this.shieldLeftSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(shieldLeftGroup != null) {
			shieldLeftGroup.alpha = this.shieldLeftSlotToggle.interactable ? 1f : 0f;
		}
		this.shieldRightSlotToggle.interactable = (this.shieldsOwned > 0 && !this.shieldLeftSlotToggle.isOn) ? true : false;
		CanvasGroup shieldRightGroup = this.shieldRightSlotToggle.GetComponentInChildren<CanvasGroup>();
		if(shieldRightGroup != null) {
			shieldRightGroup.alpha = this.shieldRightSlotToggle.interactable ? 1f : 0f;
		}




	}

	/// <summary>
	/// On "on", records the slot in the profile, marks the label "Assigned" in the power-up's
	/// colour and rechecks access so the other slot's boost-pad toggle locks. On "off" only the
	/// label is reset; the profile slot is left for whichever toggle turns on next.
	/// </summary>
	public void AssignBoostPadToLeftSlot(bool value) {
		Text label = this.boostPadLeftSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			this.playerProfile.PowerUpSlotLeft = "BoostPad";
			label.color = this.boostPadColor;
			label.text = "Assigned";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign left";
		}
	}

	public void AssignBoostPadToRightSlot(bool value) {
		Text label = this.boostPadRightSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			this.playerProfile.PowerUpSlotRight = "BoostPad";
			label.color = this.boostPadColor;
			label.text = "Assigned";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign right";
		}
	}




	public void AssignCloakToLeftSlot (bool value) {
		Text label = this.cloakLeftSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.cloakColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotLeft = "Cloak";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign left";
		}
	}



	public void AssignCloakToRightSlot (bool value) {
		Text label = this.cloakRightSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.cloakColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotRight = "Cloak";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign right";
		}
	}




	public void AssignFreezeTrapToLeftSlot (bool value) {
		Text label = this.freezeTrapLeftSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.freezeTrapColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotLeft = "FreezeTrap";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign left";
		}
	}



	public void AssignFreezeTrapToRightSlot (bool value) {
		Text label = this.freezeTrapRightSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.freezeTrapColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotRight = "FreezeTrap";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign right";
		}
	}




	public void AssignRepelToLeftSlot(bool value) {
		Text label = this.repelLeftSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.repelColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotLeft = "Repel";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign left";
		}
	}



	public void AssignRepelToRightSlot(bool value) {
		Text label = this.repelRightSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.repelColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotRight = "Repel";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign right";
		}
	}



	public void AssignShieldToLeftSlot (bool value) {
		Text label = this.shieldLeftSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.shieldColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotLeft = "Shield";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign left";
		}
	}



	public void AssignShieldToRightSlot (bool value) {
		Text label = this.shieldRightSlotToggle.GetComponentInChildren<Text>();
		if(value) {
			label.color = this.shieldColor;
			label.text = "Assigned";
			this.playerProfile.PowerUpSlotRight = "Shield";
			this.SetTogglesInteractiveState();
		}
		else {
			label.color = Color.white;
			label.text = "Assign right";
		}
	}




	/// <summary>
	/// Changes the label to show a purchase is queued; the price text returns when the
	/// owned-rewards event resets it or the error dialog is cancelled.
	/// </summary>
	public void PurchaseBoostPadPowerUp() {
		this.boostPadButtonText.text = "Buying BoostPad...";
		this.PurchasePowerUp(this.boostPadBuyButton, 3808, 1, 10);
	}

	public void PurchaseCloakPowerUp() {
		this.cloakButtonText.text = "Buying Cloak...";
		this.PurchasePowerUp(this.cloakBuyButton, 3805, 1, 10);
	}

	public void PurchaseFreezeTrapPowerUp() {
		this.freezeTrapButtonText.text = "Buying FreezeTrap...";
		this.PurchasePowerUp(this.freezeTrapBuyButton, 3807, 1, 10);
	}

	public void PurchaseRepelPowerUp() {
		this.repelButtonText.text = "Buying Repel...";
		// Repel is queued at 25, the others at 10; these match the prices used by CanBuyPowerUp
		// and the button labels.
		this.PurchasePowerUp(this.repelBuyButton, 3806, 1, 25);
	}

	public void PurchaseShieldPowerUp() {
		this.shieldButtonText.text = "Buying Shield...";
		this.PurchasePowerUp(this.shieldBuyButton, 3804, 1, 10);
	}

	/// <summary>
	/// Adds to the pending batch instead of buying at once; each click calls StartOver on the batch
	/// timer, so quick clicks go out together. Example: three Repel clicks queue Repel with
	/// quantity 3.
	/// </summary>
	private void PurchasePowerUp(Button buyButton, int PowerUpId, int Quantity, float Price) { 
		this.purchaseTimer.StartOver();
		// The reward object from the service is the dictionary key, and its RewardId and
		// TokenPrice are used once the purchase succeeds.
		Reward reward = this.rewardsService.GetReward(PowerUpId);

		if(this.rewardsToPurchase.ContainsKey(reward)) {
			rewardsToPurchase[reward] += Quantity;
		}
		else {
			rewardsToPurchase.Add(reward, Quantity);
		}
	}

	private void PurchaseRewards() {
		// The batch sent leaves the pending one, so clicks made while it is on its way go out in
		// the next request and are charged by that request's answer.
		Dictionary<Reward, int> purchasingRewards = new Dictionary<Reward, int>(this.rewardsToPurchase);
		this.rewardsToPurchase.Clear();
		this.rewardsService.PurchaseRewards(
			this.playerProfile.GameName,
			purchasingRewards,
			(string response) => {
				// Builds a new owned-rewards dictionary from a copy of the current one, so the
				// profile's value is replaced by assignment below.
				Dictionary<int, int> newlyOwnedRewards = new Dictionary<int, int>(playerProfile.OwnedRewardIds.Count());
				foreach(KeyValuePair<int, int> ownedReward in this.playerProfile.OwnedRewardIds) {
					newlyOwnedRewards[ownedReward.Key] = ownedReward.Value;
				}

				foreach(KeyValuePair<Reward, int> purchasedReward in purchasingRewards) {
					// Charges quantity times the reward's TokenPrice; buying 3 at a TokenPrice of
					// 10 takes 30 tokens.
					this.playerProfile.TokenBalance -= purchasedReward.Value * purchasedReward.Key.TokenPrice;

					int purchasedRewardId = purchasedReward.Key.RewardId;
					int currentQuantity;
					// Adds the bought quantity to any count already owned: owning 2 shields and
					// buying 3 records 5.
					newlyOwnedRewards[purchasedRewardId] = purchasedReward.Value + (newlyOwnedRewards.TryGetValue(purchasedRewardId, out currentQuantity) ? currentQuantity : 0);
				}

				// Assigning the whole dictionary to the profile is what reports the new counts;
				// the OwnedRewardsChanged handler above updates counts, labels and toggles when
				// the profile raises that event.
				this.playerProfile.OwnedRewardIds = newlyOwnedRewards;
			},
			(string error) => {
				// A failed batch goes back into the pending one, so "Try again" resends the same
				// quantities.
				foreach(KeyValuePair<Reward, int> failedReward in purchasingRewards) {
					int pendingQuantity;
					// Merges with anything queued since the send, so clicks made meanwhile are
					// kept alongside the failed quantities.
					this.rewardsToPurchase[failedReward.Key] = failedReward.Value + (this.rewardsToPurchase.TryGetValue(failedReward.Key, out pendingQuantity) ? pendingQuantity : 0);
				}
				Debug.LogError("Purchase Rewards Error: " + error);
				// The dialog's two answers lead to ErrorDialogCancelButtonPressed and
				// ErrorDialogDefaultButtonPressed.
				this.modalPanel.Display(this.glowColor, this.cautionIcon, "Purchase Rewards Error!", "The following error occurred when trying to purchase your PowerUps from the Rewards Store." + error + "  Would you like to try again?", "Cancel", "Try again", this.ErrorDialogCancelButtonPressed, this.ErrorDialogDefaultButtonPressed);
			}
		);
	}

	/// <summary>
	/// Drops the whole pending batch, including the requeued failed quantities, so nothing is
	/// bought or charged.
	/// </summary>
	public void ErrorDialogCancelButtonPressed() {
		this.rewardsToPurchase.Clear();
		this.modalPanel.Dismiss();
		// Nothing is being bought any more: the price labels come back.
		this.boostPadButtonText.text = "Buy for 10 tokens";
		this.cloakButtonText.text = "Buy for 10 tokens";
		this.freezeTrapButtonText.text = "Buy for 10 tokens";
		this.repelButtonText.text = "Buy for 25 tokens";
		this.shieldButtonText.text = "Buy for 10 tokens";
	}

	/// <summary>
	/// Sends the pending batch right away instead of waiting for the timer, then closes the dialog;
	/// a new failure opens the dialog again.
	/// </summary>
	public void ErrorDialogDefaultButtonPressed() {
		PurchaseRewards();
		this.modalPanel.Dismiss();
	}

	/// <summary>
	/// Reads each "reward" element's "id" attribute and the first "quantity" element under it as
	/// integers. A missing attribute or quantity element, a non-integer value, or a repeated id
	/// makes this throw instead of skipping the entry.
	/// </summary>
	public static Dictionary<int, int> ParseRewards(XDocument xml) {
		Dictionary<int, int> ownedRewards = new Dictionary<int, int>();
		foreach(XElement reward in xml.Descendants("reward")) {
			ownedRewards.Add(int.Parse(reward.Attribute("id").Value), int.Parse(reward.Descendants("quantity").First().Value));
		}
		return ownedRewards;
	}

	/// <summary>
	/// Shows the menu once the timer of the given length ends; the returned timer lets the caller
	/// follow the transition.
	/// </summary>
	public Timer TransitionFromMenu(Action<float> transitioner, float seconds, IMenu previousMenu) {
		Timer timer = new Timer(this.time, seconds, 0f);
		timer.Stopped += (object sender, EventArgs e) => {
			RectTransform rt = powerUpPanelGameObject.GetComponent<RectTransform>();
			// Makes the panel fill the screen width minus a strip of height/2.5, in canvas units.
			// Example: on 1920x1080 with scale factor 2, (1920 - 432) / 2 = 744.
			rt.sizeDelta = new Vector2((Screen.width - Screen.height / 2.5f) / powerUpPanelGameObject.GetComponentInParent<Canvas>().scaleFactor, rt.sizeDelta.y);
			this.gameObject.SetActive(true);
			this.powerUpPanelGameObject.SetActive(true);
			// Rechecks toggle access once visible, since ownership or slots may have changed while
			// the menu was hidden.
			this.SetTogglesInteractiveState();
		};
		timer.Start();
		return timer;
	}

	/// <summary>
	/// Raises TransitioningToMenu for the target menu before hiding the panel; the menu's own
	/// GameObject stays active.
	/// </summary>
	public void TransitionTo (IMenu menu, Timer timer) {
		this.OnTransitioningToMenu(new MenuTransitionEventArgs(menu, timer));
		this.powerUpPanelGameObject.SetActive(false);
	}

	public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;
	/// <summary>
	/// The null check lets the event be raised when nobody has subscribed.
	/// </summary>
	private void OnTransitioningToMenu(MenuTransitionEventArgs e) {
		if (this.TransitioningToMenu != null) {
			this.TransitioningToMenu(this, e);
		}
	}
}
