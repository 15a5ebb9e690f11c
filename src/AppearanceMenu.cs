/*
 * Runs an avatar editor and a profile editor inside one menu. Selection handlers, wired to pooled
 * toggles, change a set of preview reward fields. DisplayAvatarPortrait or DisplaySpacesuit draw
 * those fields as stacked pooled images, and each redraw ends in UpdateSavedStateUI, which
 * compares the preview with the profile's equipped and owned ids to fill a cart and set the save
 * and buy controls. SaveBuyButtonPressed buys unowned items through the rewards service and then
 * saves the equipped set; when the profile's equipped ids change, its EquippedRewardsChanged event
 * re-syncs the preview from the saved ids. A separate profile form sends name, email and password
 * changes through the game service, and the menu shows or hides itself as menu transitions start
 * and end.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Xml.Linq;

    /// <summary>
    /// Implements IMenu so a menu controller can move between this menu and others. Awake must run
    /// before any public handler, because it builds the pools, the active lists and the service
    /// links that every other method uses.
    /// </summary>
    public class AppearanceMenu : MonoBehaviour, IMenu
    {
        #region Unity Inspector Variables

        public PersonalizeMenu backMenu;

        /// <summary>
        /// Released cart items are parked under this transform; any cart items already under it
        /// when Awake runs are reset and fed into the pool.
        /// </summary>
        [SerializeField]
        private Transform pooledCartItemParent;
        [SerializeField]
        private Transform cartItemParent;
        /// <summary>
        /// The cart panel is only shown or hidden by ShowCart and HideCart; its contents are the
        /// active cart items parented under cartItemParent.
        /// </summary>
        [SerializeField]
        private GameObject cartPanelGameObject;
        /// <summary>
        /// Disabled by UpdateSavedStateUI while the preview differs from the saved set, so
        /// categories cannot be reopened until the change is saved or reverted.
        /// </summary>
        [SerializeField]
        private Button showCategoriesButton;
        [SerializeField]
        private Text toShowCategoriesText;
        /// <summary>
        /// Turned off together with the categories button while there are unsaved changes, so the
        /// back control cannot be used until the preview matches the saved set again.
        /// </summary>
        [SerializeField]
        private SphereCollider backButtonCollider;
        [SerializeField]
        private Button showCartButton;
        /// <summary>
        /// Every Text in this array gets the same total string and the same warning or white
        /// colour. UpdateSavedStateUI also sets the save button's state inside the loop over this
        /// array, so it needs at least one entry for that state to change.
        /// </summary>
        [SerializeField]
        private Text[] cartTotalText;
        /// <summary>
        /// Every entry shows the same token balance line; it turns warningTextColor when the cart
        /// total exceeds the balance.
        /// </summary>
        [SerializeField]
        private Text[] availableTokensText;
        [SerializeField]
        private GameObject cartInfoImageGameObject;
        [SerializeField]
        private GameObject cartItemPrefab;
        [SerializeField]
        private Transform pooledRewardToggleParent;
        [SerializeField]
        private Transform pooledPortraitImageParent;
        [SerializeField]
        private Transform pooledSuitImageParent;
        [SerializeField]
        private GameObject saveRevertButtonPanel;
        [SerializeField]
        private Button saveBuyButton;
        /// <summary>
        /// This label also acts as state: SaveBuyButtonPressed reads it to decide between buying
        /// and only saving, so the strings written by UpdateSavedStateUI and the ones compared
        /// there must stay identical.
        /// </summary>
        [SerializeField]
        private Text saveBuyButtonText;
        /// <summary>
        /// Shown while any preview part is still null and a retry is pending; hidden once a full
        /// portrait has been drawn.
        /// </summary>
        [SerializeField]
        private GameObject loadingAvatarTextGameObject;
        [SerializeField]
        private GameObject avatarPanel;
        [SerializeField]
        private GameObject portraitPanel;
        [SerializeField]
        private GameObject suitPanel;
        [SerializeField]
        private GameObject categoriesPanel;
        [SerializeField]
        private GameObject presetSelectPanel;
        [SerializeField]
        private GameObject presetContentPanel;
        [SerializeField]
        private ToggleGroup presetToggleGroup;
        [SerializeField]
        private GameObject headSelectPanel;
        [SerializeField]
        private GameObject headContentPanel;
        [SerializeField]
        private ToggleGroup headToggleGroup;
        [SerializeField]
        private GameObject hairSelectPanel;
        [SerializeField]
        private GameObject hairContentPanel;
        [SerializeField]
        private ToggleGroup hairToggleGroup;
        [SerializeField]
        private GameObject eyeSelectPanel;
        [SerializeField]
        private GameObject eyeContentPanel;
        [SerializeField]
        private ToggleGroup eyeToggleGroup;
        [SerializeField]
        private GameObject noseSelectPanel;
        [SerializeField]
        private GameObject noseContentPanel;
        [SerializeField]
        private ToggleGroup noseToggleGroup;
        [SerializeField]
        private GameObject mouthSelectPanel;
        [SerializeField]
        private GameObject mouthContentPanel;
        [SerializeField]
        private ToggleGroup mouthToggleGroup;
        [SerializeField]
        private GameObject earSelectPanel;
        [SerializeField]
        private GameObject earContentPanel;
        [SerializeField]
        private ToggleGroup earToggleGroup;
        [SerializeField]
        private GameObject shirtSelectPanel;
        [SerializeField]
        private GameObject shirtContentPanel;
        [SerializeField]
        private ToggleGroup shirtToggleGroup;
        [SerializeField]
        private GameObject patternSelectPanel;
        [SerializeField]
        private GameObject patternContentPanel;
        [SerializeField]
        private ToggleGroup patternToggleGroup;
        [SerializeField]
        private GameObject extraSelectPanel;
        [SerializeField]
        private GameObject extraContentPanel;
        [SerializeField]
        private ToggleGroup extraToggleGroup;
        [SerializeField]
        private GameObject suitSelectPanel;
        [SerializeField]
        private GameObject suitContentPanel;
        [SerializeField]
        private ToggleGroup suitToggleGroup;
        [SerializeField]
        private GameObject eyeColorPickerPanel;
        [SerializeField]
        private GameObject hairColorPickerPanel;
        /// <summary>
        /// TurnOnSelectedSkinColorToggle reads indexes 0 and 1, so this array needs at least two
        /// panels, and every entry is shown or hidden as a group.
        /// </summary>
        [SerializeField]
        private GameObject[] skinColorPickerPanels;
        [SerializeField]
        private GameObject simpleProfilePanel;
        [SerializeField]
        private GameObject editProfilePanel;
        [SerializeField]
        private Text displayGameNameText;
        [SerializeField]
        private InputField gameNameField;
        [SerializeField]
        private InputField emailField;
        [SerializeField]
        private InputField oldPasswordField;
        [SerializeField]
        private InputField newPasswordField;
        [SerializeField]
        private InputField verifyPasswordField;
        [SerializeField]
        private Button editProfileButton;
        [SerializeField]
        private Button profileCancelButton;
        [SerializeField]
        private Button profileSaveButton;
        [SerializeField]
        private GameObject rewardTogglePrefab;
        /// <summary>
        /// The Populate methods read indexes 0 to 3 of this array, so it needs at least four
        /// colours; which index a category uses is fixed in each Populate method.
        /// </summary>
        [SerializeField]
        private Color[] rewardCategoryColors;
        /// <summary>
        /// Used for the balance, total and button text when the cart total is larger than the token
        /// balance.
        /// </summary>
        [SerializeField]
        private Color warningTextColor;
        [SerializeField]
        private Sprite cautionIcon;
        [SerializeField]
        private Sprite noteIcon;
        [SerializeField]
        private Sprite stopIcon;
        #endregion
        #region Unity Editor Menu Variables
        public Texture2D ringColor;
        public Color glowColor;
        /// <summary>
        /// Shared modal dialog, fetched once in Awake and used to show profile save errors.
        /// </summary>
        private ModalPanel modalPanel;
        private TimeProvider time;
        private GameService gameService;
        private RewardsService rewardsService;
        private PlayerProfile playerProfile;
        /// <summary>
        /// Each pool is built in Awake with three delegates: one creates an item, one resets and
        /// parks it, one activates it and records it as active.
        /// </summary>
        private Pool<RewardAssetToggle> rewardTogglePool;
        private Pool<RewardsCartItem> cartItemPool;
        private Pool<Image> portraitImagePool;
        private Pool<Image> suitImagePool;
        /// <summary>
        /// The toggle and cart lists only grow on fetch and are emptied by the Recycle methods,
        /// while the two image lists also shrink on release, which the drain loops in the Display
        /// methods depend on.
        /// </summary>
        private List<RewardAssetToggle> activeRewardToggles;
        private List<RewardsCartItem> activeCartItems;
        private List<Image> activePortraitImages;
        private List<Image> activeSuitImages;
 
        /// <summary>
        /// Set only by PresetToggleSelected; the preview fields are copied out of it, so later part
        /// changes do not alter it.
        /// </summary>
        private PresetReward selectedPreset;
        /// <summary>
        /// Each preview field holds the concrete, coloured reward that is drawn and saved, while
        /// the matching selectedDisplay field holds the DisplayVariant chosen in the panel; colour
        /// pickers pick a new preview from that variant's Variants list.
        /// </summary>
        private HairReward previewHair;
        private AppearanceReward selectedDisplayHair;
        private EyeReward previewEye;
        private AppearanceReward selectedDisplayEye;
        private EarReward previewEar;
        private AppearanceReward selectedDisplayEar;
        private NoseReward previewNose;
        private AppearanceReward selectedDisplayNose;
        private MouthReward previewMouth;
        private AppearanceReward selectedDisplayMouth;
        private HeadReward previewHead;
        private AppearanceReward selectedDisplayHead;
        private ExtraReward previewExtra;
        private ShirtReward previewShirt;
        private BackgroundReward previewBackground;
        private SpacesuitReward previewSpaceSuit;
        /// <summary>
        /// The three colours chosen in the pickers. Hair colour also drives eyebrow colour in eye
        /// variants, and skin colour drives head, ear, nose and mouth variants.
        /// </summary>
        private Color selectedHairColor;
        private Color selectedEyeColor;
        private Color selectedSkinColor;
        #endregion
        #region Unity Callbacks

        /// <summary>
        /// Wires services and pools once; Awake runs before this object's other methods, so every
        /// pool and list used by later handlers exists by then.
        /// </summary>
        private void Awake()
        {
            // Set up external linkages
            GameObject provider = GameObject.FindWithTag("Provider");
            // provider is null when no object carries the Provider tag, and these GetComponent
            // calls would then throw, so that object must be in the scene before this menu wakes.
            time = provider.GetComponent<TimeProvider>();
            // The static service is read once here into the field used by the TurnOnSaved methods
            // and by saving, while most drawing code reads RewardsService.rewardsService again on
            // each call.
            rewardsService = RewardsService.rewardsService;
            gameService = provider.GetComponent<GameService>();
            playerProfile = provider.GetComponent<PlayerProfile>();

            // Starting capacities match the pool sizes of 70 reward toggles, so a full category
            // list does not have to regrow the list.
            activeRewardToggles = new List<RewardAssetToggle>(70);
            activePortraitImages = new List<Image>(16);
            activeSuitImages = new List<Image>(4);

            modalPanel = ModalPanel.Instance(); 
            // ShowCategorySelectPanel replaces this text with a category prompt, and its Cancel
            // branch restores it.
            toShowCategoriesText.text = "Click to modify your avatar.";

            // The release step removes listeners before clearing the group and turning the toggle
            // off, so switching a parked toggle off cannot call the selection handler of the
            // reward it last showed. It does not remove the toggle from activeRewardToggles;
            // RecycleActiveRewardToggles clears that list after releasing.
            rewardTogglePool = new Pool<RewardAssetToggle>(
                delegate { return Instantiate(rewardTogglePrefab).GetComponent<RewardAssetToggle>(); },
                delegate(RewardAssetToggle rewardToggle)
                {
                    Toggle toggle = rewardToggle.GetComponent<Toggle>();
                    toggle.onValueChanged.RemoveAllListeners();
                    // Detaching from the group before isOn is set to false keeps the group from
                    // counting this toggle when it is turned off.
                    toggle.group = null;
                    toggle.isOn = false;
                    // Passing false keeps the toggle's local layout values instead of adjusting
                    // them to keep its world position under the new parent.
                    rewardToggle.transform.SetParent(pooledRewardToggleParent, false);
                    rewardToggle.gameObject.name = "Reward Toggle";
                    // GetComponentInChildren returns the first Image found on the toggle or its
                    // children; clearing it keeps a reused toggle from showing the icon of its
                    // last reward.
                    rewardToggle.GetComponentInChildren<Image>().sprite = null;
                    rewardToggle.gameObject.SetActive(false);
                },
                delegate(RewardAssetToggle rewardToggle)
                {
                    rewardToggle.gameObject.SetActive(true);
                    activeRewardToggles.Add(rewardToggle);

                },
                70
                );

            // Reward toggles already under the pooled parent in the scene are put through the
            // release step here, so they are reset and parked like any other pooled toggle.
            if (pooledRewardToggleParent != null)
            {
                RewardAssetToggle[] children = pooledRewardToggleParent.GetComponentsInChildren<RewardAssetToggle>();

                foreach (RewardAssetToggle child in children)
                {
                    rewardTogglePool.Release(child);
                }
            }

            activeCartItems = new List<RewardsCartItem>(32);
            
            // Cart items reset through ResetCartItem and go back under pooledCartItemParent; like
            // the toggle pool, release leaves activeCartItems alone and RecycleActiveCartItems
            // clears it.
            cartItemPool = new Pool<RewardsCartItem>(
                delegate { return Instantiate(cartItemPrefab).GetComponent<RewardsCartItem>(); },
                delegate(RewardsCartItem cartItem)
                {
                    cartItem.ResetCartItem();
                    cartItem.transform.SetParent(pooledCartItemParent, false);
                    cartItem.gameObject.name = "Cart Item Panel";
                    cartItem.gameObject.SetActive(false);
                },
                delegate(RewardsCartItem cartItem)
                {
                    cartItem.gameObject.SetActive(true);
                    activeCartItems.Add(cartItem);
                },
                64
                );

            if (pooledCartItemParent != null)
            {
                RewardsCartItem[] children = pooledCartItemParent.GetComponentsInChildren<RewardsCartItem>();

                foreach (RewardsCartItem child in children)
                {
                    cartItemPool.Release(child);
                }
            }

            // Captured once for the portrait pool's closures; every portrait image copies this
            // panel's rect so all layers share the same area.
            RectTransform portraitPanelTransform = portraitPanel.GetComponent<RectTransform>();

            // The release step removes the image from activePortraitImages, which
            // DisplayAvatarPortrait relies on: its drain loop releases the first active image
            // until the list is empty and would never end if release left it there.
            portraitImagePool = new Pool<Image>(
                delegate
                {
                    Image portraitImage = new GameObject("Appearance Portrait Image").AddComponent<Image>();
                    portraitImage.rectTransform.SetParent(portraitPanelTransform);
                    portraitImage.rectTransform.anchoredPosition = portraitPanelTransform.anchoredPosition;
                    portraitImage.rectTransform.sizeDelta = portraitPanelTransform.sizeDelta;
                    portraitImage.rectTransform.anchorMin = portraitPanelTransform.anchorMin;
                    portraitImage.rectTransform.anchorMax = portraitPanelTransform.anchorMax;
                    // SetParent without a second argument keeps the world transform, which can
                    // change local scale under a scaled canvas, so the scale is set back to one
                    // after the rect values are copied.
                    portraitImage.rectTransform.localScale = Vector3.one;
                    
                    return portraitImage;
                },
                delegate(Image portraitImage)
                {
                    portraitImage.gameObject.SetActive(false);
                    portraitImage.transform.SetParent(pooledPortraitImageParent);
                    portraitImage.sprite = null;
                    activePortraitImages.Remove(portraitImage);
                },
                delegate(Image portraitImage)
                {
                    // Reparenting an already-parented image moves it to the last sibling, and UI
                    // draws later siblings on top, so fetch order decides stacking order.
                    portraitImage.rectTransform.SetParent(portraitPanelTransform);
                    portraitImage.gameObject.SetActive(true);
                    activePortraitImages.Add(portraitImage);
                },
                64
                );

            RectTransform suitPanelTransform = suitPanel.GetComponent<RectTransform>();

            // Same pattern as the portrait pool, for the suit view; DisplaySpacesuit fetches two
            // images per draw, background then suit.
            suitImagePool = new Pool<Image>(
                delegate
                {
                    Image suitImage = new GameObject("Appearance Suit Image").AddComponent<Image>();
                    suitImage.rectTransform.SetParent(suitPanelTransform);
                    suitImage.rectTransform.anchoredPosition = suitPanelTransform.anchoredPosition;
                    suitImage.rectTransform.sizeDelta = suitPanelTransform.sizeDelta;
                    suitImage.rectTransform.anchorMin = suitPanelTransform.anchorMin;
                    suitImage.rectTransform.anchorMax = suitPanelTransform.anchorMax;
                    suitImage.rectTransform.localScale = Vector3.one;

                    return suitImage;
                },
                delegate(Image suitImage)
                {
                    suitImage.gameObject.SetActive(false);
                    suitImage.transform.SetParent(pooledSuitImageParent);
                    suitImage.sprite = null;
                    activeSuitImages.Remove(suitImage);
                },
                delegate(Image suitImage)
                {
                    suitImage.rectTransform.SetParent(suitPanelTransform);
                    suitImage.gameObject.SetActive(true);
                    activeSuitImages.Add(suitImage);
                },
                64
                );

            // Runs whenever the profile's equipped set changes, including after a successful save:
            // the preview is rebuilt from the saved ids and the open view, suit or portrait, is
            // redrawn.
            playerProfile.EquippedRewardsChanged += delegate(PlayerProfile profile, IEnumerable<int> equippedRewardIds)
            {
                SyncPreviewWithEquippedRewards();

                if (suitSelectPanel.activeSelf)
                    DisplaySpacesuit();
                else
                    DisplayAvatarPortrait();
            };

            // When this menu starts moving to another one, panels are hidden first, which also
            // recycles toggles, and then the avatar panel and this object are deactivated.
            TransitioningToMenu += delegate(object sender, MenuTransitionEventArgs e)
            {
                HidePanels();
                avatarPanel.SetActive(false);
                gameObject.SetActive(false);
            };
        }

        #endregion
        #region Communication API
        /// <summary>
        /// Bound to the save button; the label text set by UpdateSavedStateUI decides whether
        /// unowned preview items are bought first or the set is only saved.
        /// </summary>
        public void SaveBuyButtonPressed()
        {
            // Disabled at once so a second press cannot send another request while this one is
            // pending; UpdateSavedStateUI turns it back on when it recomputes the cart.
            saveBuyButton.interactable = false;

            if (saveBuyButtonText.text == "Buy & Save")
            {
                // Each active cart item adds one entry with quantity 1. Dictionary.Add throws on a
                // repeated key, and cart items come from the ten preview fields, so a repeat would
                // need two fields holding the same reward.
                Dictionary<Reward, int> rewardPurchaseDictionary = new Dictionary<Reward, int>();

                foreach (RewardsCartItem activeItem in activeCartItems)
                {
                    rewardPurchaseDictionary.Add(activeItem.reward, 1);
                }

                saveBuyButtonText.text = "Buying...";

                rewardsService.PurchaseRewards(playerProfile.GameName, rewardPurchaseDictionary, success =>
                {
                    // The equipped set is saved only after a successful purchase. On failure it is
                    // logged, and the button shows the cart's state again for another try.
                    playerProfile.TokenBalance -= rewardPurchaseDictionary.Sum(pair => pair.Value * pair.Key.TokenPrice);
                    // The balance drops by the summed price times quantity, e.g. cart items of 50
                    // and 120 tokens take a balance of 500 to 330. Each bought id joins
                    // OwnedRewardIds with quantity 1, so the next UpdateSavedStateUI no longer
                    // lists it in the cart.
                    playerProfile.OwnedRewardIds = playerProfile.OwnedRewardIds.Concat(rewardPurchaseDictionary.Select(pair => new KeyValuePair<int, int>(pair.Key.RewardId, pair.Value))).ToList();
                    // Only the local profile is updated before this call; the equipped set is sent
                    // to the server as a separate request.
                    SaveEquippedRewards();

                },
                failure =>
                {
                    // Recomputing the UI restores the cart totals and the button label and
                    // re-enables the button when the balance allows it.
                    Debug.Log("PurchaseRewards error: " + failure);
                    UpdateSavedStateUI();
                });
            }
            else
            {
                SaveEquippedRewards();
            }
        }

        /// <summary>
        /// Sends all ten preview rewards as the new equipped set, in the fixed order listed below;
        /// the profile's equipped ids change only in the success callback.
        /// </summary>
        private void SaveEquippedRewards()
        {
            // Every preview field must be non-null here, because the suit name is read below and
            // each reward's RewardId is read on success.
            List<Reward> equippedRewards = new List<Reward>();
            equippedRewards.Add(previewBackground);
            equippedRewards.Add(previewEar);
            equippedRewards.Add(previewExtra);
            equippedRewards.Add(previewEye);
            equippedRewards.Add(previewHair);
            equippedRewards.Add(previewHead);
            equippedRewards.Add(previewMouth);
            equippedRewards.Add(previewNose);
            equippedRewards.Add(previewShirt);
            equippedRewards.Add(previewSpaceSuit);

            // The suit name becomes an identifier by prefixing it and turning spaces into
            // underscores. Example: "Female Sporty" gives "Spacesuit_Female_Sporty".
            // previewSpaceSuit must be set.
            string suit = "Spacesuit_" + previewSpaceSuit.Name.Replace(" ", "_");
            // The button stays disabled while saving; after success the re-sync finds no unsaved
            // items and UpdateSavedStateUI hides the save and revert panel.
            saveBuyButtonText.text = "Saving...";

            rewardsService.SaveEquippedRewards(playerProfile.GameName, equippedRewards,
                success =>
                {
                    // The profile's suit and equipped ids change only after the server accepts the
                    // save. That raises EquippedRewardsChanged, which re-syncs the preview and
                    // redraws.
                    playerProfile.Suit = suit;
                    playerProfile.EquippedRewardIds = equippedRewards.Select(reward => reward.RewardId);
                },
                failure =>
                {
                    // On failure the profile is unchanged, so UpdateSavedStateUI still sees the
                    // unsaved preview and offers Save or Buy & Save again.
                    Debug.Log("SaveEquippedRewards error: " + failure);
                    UpdateSavedStateUI();
                });
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Rebuilds the preview from the saved equipped ids. A null id list leaves every preview
        /// field as it is; an empty one picks and saves a default look; otherwise each category is
        /// read from the saved set.
        /// </summary>
        public void SyncPreviewWithEquippedRewards()
        {
            if (playerProfile.EquippedRewardIds != null)
            {
                // An empty equipped list means nothing has been saved yet for this player, so a
                // default preset and suit are chosen and saved right away.
                if (playerProfile.EquippedRewardIds.Count() == 0)
                {
                    // Each preset id in this list is paired with one of two suit ids by the branch
                    // below.
                    int[] defaultPresets = {3434, 3435, 3842, 3843};
                    // The integer overload of Random.Range excludes its upper bound, so any of the
                    // four presets can be picked.
                    int defaultPresetId = defaultPresets[UnityEngine.Random.Range(0, defaultPresets.Length)];
                    int defaultSpaceSuitId = 0;

                    // Presets 3434 and 3842 get suit 3760; the other two get 3756.
                    if (defaultPresetId == 3434 || defaultPresetId == 3842)
                        defaultSpaceSuitId = 3760; // Default dark space suit
                    else
                        defaultSpaceSuitId = 3756; // Default bright space suit

                    // Passing true runs the handlers as if the user had turned the toggles on; the
                    // preset handler sets every part except the suit, and the suit handler sets
                    // the suit and draws it.
                    PresetToggleSelected(rewardsService.GetReward(defaultPresetId), true);
                    SpacesuitToggleSelected(rewardsService.GetReward(defaultSpaceSuitId), true);
                    // The preset and suit selection handlers redraw and may open panels. Hiding
                    // the panels here returns the menu to its resting layout before the save: an
                    // open menu shows the portrait and the profile again.
                    HidePanels();
                    if (avatarPanel.activeSelf)
                    {
                        portraitPanel.SetActive(true);
                        simpleProfilePanel.SetActive(true);
                    }
                    // Once the save succeeds, EquippedRewardIds becomes non-empty and the change
                    // event calls this method again, so the else branch below fills the preview
                    // from the saved set.
                    SaveEquippedRewards();
                }
                else
                {
                    // The query is deferred, so each First below runs GetReward over the ids
                    // again. First throws InvalidOperationException when no saved reward has the
                    // category, and the casts throw InvalidCastException if a reward of that
                    // category has another type.
                    IEnumerable<Reward> equippedRewards = playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id));
                    previewHair = (HairReward)equippedRewards.First(r => r.Category == RewardCategory.Hair);
                    // Display variants and colours are taken from the saved parts too, so colour
                    // pickers and variant lookups start from the saved look rather than the last
                    // preview.
                    selectedDisplayHair = previewHair.DisplayVariant;
                    selectedHairColor = previewHair.Color.Color;
                    previewEye = (EyeReward)equippedRewards.First(r => r.Category == RewardCategory.Eye);
                    selectedDisplayEye = previewEye.DisplayVariant;
                    selectedEyeColor = previewEye.Iris.Color.Color;
                    previewEar = (EarReward)equippedRewards.First(r => r.Category == RewardCategory.Ear);
                    selectedDisplayEar = previewEar.DisplayVariant;
                    previewNose = (NoseReward)equippedRewards.First(r => r.Category == RewardCategory.Nose);
                    selectedDisplayNose = previewNose.DisplayVariant;
                    previewMouth = (MouthReward)equippedRewards.First(r => r.Category == RewardCategory.Mouth);
                    selectedDisplayMouth = previewMouth.DisplayVariant;
                    previewHead = (HeadReward)equippedRewards.First(r => r.Category == RewardCategory.Head);
                    selectedDisplayHead = previewHead.DisplayVariant;
                    selectedSkinColor = previewHead.Color.Color;
                    previewExtra = (ExtraReward)equippedRewards.First(r => r.Category == RewardCategory.Extras);
                    previewShirt = (ShirtReward)equippedRewards.First(r => r.Category == RewardCategory.Shirt);
                    previewBackground = (BackgroundReward)equippedRewards.First(r => r.Category == RewardCategory.Background);
                    previewSpaceSuit = (SpacesuitReward)equippedRewards.First(r => r.Category == RewardCategory.Spacesuit);
                }
            }
        }

        /// <summary>
        /// Waits two seconds, re-reads the saved set, then tries to draw again; if parts are still
        /// missing, DisplayAvatarPortrait starts another of these, so retries repeat every two
        /// seconds until all parts are set.
        /// </summary>
        private IEnumerator TryToDisplayAvatarPortraitAgain()
        {
            yield return new WaitForSeconds(2f);
            SyncPreviewWithEquippedRewards();
            DisplayAvatarPortrait();
        }

        /// <summary>
        /// Builds an Appearance from the ten preview parts and stacks its sprites as pooled images
        /// in the portrait panel, then refreshes the cart and save controls.
        /// </summary>
        private void DisplayAvatarPortrait()
        {
            // Each call made while a part is missing starts its own retry coroutine and shows the
            // loading text; nothing is drawn on such a call.
            if (previewHair == null || previewEye == null || previewEar == null ||
                previewNose == null || previewMouth == null || previewHead == null ||
                previewExtra == null || previewShirt == null || previewBackground == null ||
                previewSpaceSuit == null)
            {
                loadingAvatarTextGameObject.SetActive(true);
                StartCoroutine(TryToDisplayAvatarPortraitAgain());
            }
            
            if (previewHair != null && previewEye != null && previewEar != null &&
                previewNose != null && previewMouth != null && previewHead != null &&
                previewExtra != null && previewShirt != null && previewBackground != null &&
                previewSpaceSuit != null)
            {
                // GetRewardSprite is passed as a method group, so Appearance looks up each sprite
                // through the rewards service.
                Appearance appearance = new Appearance(previewHair, previewEye, previewEar,
                    previewNose, previewMouth, previewHead, previewExtra,
                    previewShirt, previewBackground, previewSpaceSuit, RewardsService.rewardsService.GetRewardSprite);
                loadingAvatarTextGameObject.SetActive(false);
                
                if (portraitPanel != null)
                {
                    // background
                    while (activePortraitImages.Count > 0)
                        portraitImagePool.Release(activePortraitImages.First());

                    // The background is fetched first so it is the lowest sibling and every layer
                    // fetched after it draws over it.
                    Image portraitImage = portraitImagePool.Fetch();
                    portraitImage.sprite = appearance.BackgroundTexture;

                    // layered portrait textures
                    foreach (Sprite portraitTex in appearance.LayeredPortraitTextures)
                    {
                        // Layers are fetched in the order Appearance lists them, so later textures
                        // in that sequence cover earlier ones.
                        Image layerImage = portraitImagePool.Fetch();
                        layerImage.sprite = portraitTex;
                    }
                }

                // Called only after a full draw, so UpdateSavedStateUI never meets a null preview
                // part on this path.
                UpdateSavedStateUI();
            }
        }

        /// <summary>
        /// Redraws the suit view as two pooled images, background under suit; unlike the portrait
        /// it does not check for null parts, so both fields must be set first.
        /// </summary>
        private void DisplaySpacesuit()
        {
            if (suitPanel != null)
            {
                while (activeSuitImages.Count > 0)
                    suitImagePool.Release(activeSuitImages.First());

                // background
                Image backgroundImage = suitImagePool.Fetch();
                // The background reward's own sprite is used here, not the composited portrait
                // from Appearance.
                backgroundImage.sprite = RewardsService.rewardsService.GetRewardSprite(previewBackground);
                
                // spacesuit
                Image suitImage = suitImagePool.Fetch();
                suitImage.sprite = RewardsService.rewardsService.GetRewardSprite(previewSpaceSuit);

                // UpdateSavedStateUI reads all ten preview fields, so all of them must be set here
                // even though only two are drawn.
                UpdateSavedStateUI();
            }
        }

        /// <summary>
        /// Rebuilds the cart from scratch on every call and sets the save and revert controls. A
        /// preview part counts as unsaved when its id is not among the equipped ids; it is added to
        /// the cart only if it is also not owned.
        /// </summary>
        private void UpdateSavedStateUI()
        {
            bool hasSelectedNonSavedItem = false;
            // Sum of TokenPrice over unowned preview parts; each part is counted once since the
            // preview holds one reward per category.
            int cartTotal = 0;

            // Check for the selected item not being purchased & equipped, if so, update Cart Buy/Save text and show Cart Buttons.
            RecycleActiveCartItems();

            // Both checks below read profile collections, so EquippedRewardIds and OwnedRewardIds
            // must be non-null and every preview field set.
            foreach (var previewReward in GetPreviewRewardEnumerator())
            {
                // Check if the equipped rewards Id are the same as the preview ids
                if (!playerProfile.EquippedRewardIds.Any(equippedRewardId => equippedRewardId == previewReward.RewardId))
                {
                    // Then check if the reward is owned
                    if (!playerProfile.OwnedRewardIds.Any(ownedReward => ownedReward.Key == previewReward.RewardId))
                    {
                        // The cart item is reparented from the pool area under the visible cart
                        // list; keeping local values with false keeps its layout.
                        RewardsCartItem newCartItem = cartItemPool.Fetch();
                        newCartItem.InitializeRewardsCartItem(previewReward, RewardsService.rewardsService.GetRewardSprite);
                        newCartItem.transform.SetParent(cartItemParent, false);
                        cartTotal += previewReward.TokenPrice;
                    }
                    // Set for owned but unequipped parts as well, e.g. switching to an already
                    // owned hair variant gives a cart total of 0 and a plain Save button.
                    hasSelectedNonSavedItem = true;
                }
            }

            // While anything is unsaved the categories button, its prompt and the back collider
            // are disabled, so the user must save or revert before leaving this view.
            if (hasSelectedNonSavedItem)
            {
                saveRevertButtonPanel.SetActive(true);
                showCategoriesButton.interactable = false;
                toShowCategoriesText.gameObject.SetActive(false);
                backButtonCollider.enabled = false;
                
                if (cartTotal > 0)
                {
                    foreach (Text availableText in availableTokensText)
                    {
                        availableText.text = string.Format("Tokens available: {0}", playerProfile.TokenBalance);

                        // Example: a total of 40 against a balance of 30 turns the balance lines
                        // to warningTextColor; a total of 30 against 30 leaves them white, since
                        // only a larger total warns.
                        if (cartTotal > playerProfile.TokenBalance)
                            availableText.color = warningTextColor;
                        else
                            availableText.color = Color.white;
                    }

                    foreach (Text totalText in cartTotalText)
                    {
                        totalText.text = string.Format("Total: {0} tokens", cartTotal);

                        // The same comparison disables the button and shows "Insufficient tokens"
                        // when the total exceeds the balance, and otherwise enables it as "Buy &
                        // Save", the label SaveBuyButtonPressed checks.
                        if (cartTotal > playerProfile.TokenBalance)
                        {
                            totalText.color = warningTextColor;
                            saveBuyButton.interactable = false;
                            saveBuyButtonText.color = warningTextColor;
                            saveBuyButtonText.text = "Insufficient tokens";
                        }
                        else
                        {
                            totalText.color = Color.white;
                            saveBuyButton.interactable = true;
                            saveBuyButtonText.color = Color.white;
                            saveBuyButtonText.text = "Buy & Save";
                        }
                    }

                    // The cart can be opened only while it has priced items; the info image marks
                    // that the cart is non-empty.
                    showCartButton.interactable = true;
                    cartInfoImageGameObject.SetActive(true);
                    
                }
                else
                {
                    // With unsaved but owned parts only, the cart stays closed and the token lines
                    // are blanked, leaving no stale totals from an earlier call.
                    cartInfoImageGameObject.SetActive(false);
                    showCartButton.interactable = false;

                    foreach (Text availableText in availableTokensText)
                    {
                        availableText.text = string.Empty;
                    }
                    foreach (Text totalText in cartTotalText)
                    {
                        totalText.text = string.Empty;
                    }

                    // "Save" sends SaveBuyButtonPressed to its else branch, which saves without
                    // buying.
                    saveBuyButton.interactable = true;
                    saveBuyButtonText.color = Color.white;
                    saveBuyButtonText.text = "Save";
                }
            }
            else
            {
                // With nothing unsaved, the save and revert panel is hidden and navigation is
                // restored; the button label is left as it was.
                saveRevertButtonPanel.SetActive(false);
                showCategoriesButton.interactable = true;
                toShowCategoriesText.gameObject.SetActive(true);
                backButtonCollider.enabled = true;
            }
        }

        /// <summary>
        /// Yields the ten preview fields in a fixed order, which is also the order cart items are
        /// added; a null field is yielded as null.
        /// </summary>
        private IEnumerable<AppearanceReward> GetPreviewRewardEnumerator()
        {
            yield return previewHair;
            yield return previewEye;
            yield return previewEar;
            yield return previewNose;
            yield return previewMouth;
            yield return previewHead;
            yield return previewExtra;
            yield return previewShirt;
            yield return previewBackground;
            yield return previewSpaceSuit;
        }

        /// <summary>
        /// Release leaves the toggle in activeRewardToggles, so the list is cleared after the loop;
        /// releasing inside the loop therefore does not change the list being iterated.
        /// </summary>
        private void RecycleActiveRewardToggles()
        {
            foreach (RewardAssetToggle rewardToggle in activeRewardToggles)
                rewardTogglePool.Release(rewardToggle);
            activeRewardToggles.Clear();
        }

        /// <summary>
        /// Same pattern as the toggle recycle: each cart item is released, then the list is emptied
        /// in one step.
        /// </summary>
        private void RecycleActiveCartItems()
        {
            foreach (RewardsCartItem cartItem in activeCartItems)
                cartItemPool.Release(cartItem);
            activeCartItems.Clear();
        }

        /// <summary>
        /// Fills the preset panel with one grouped toggle per preset reward; no toggle is
        /// pre-selected, because no preview field holds a whole preset.
        /// </summary>
        private void PopulatePresetToggles()
        {
            IEnumerable<Reward> presets = RewardsService.rewardsService.GetRewards(RewardCategory.Preset);

            // Declaring the loop variable as PresetReward makes foreach cast each Reward, which
            // throws InvalidCastException for any other type.
            foreach (PresetReward preset in presets)
            {
                RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                rewardToggle.InitializeRewardToggle(preset, rewardCategoryColors[0], false, 36, RewardsService.rewardsService.GetRewardSprite);
                rewardToggle.transform.SetParent(presetContentPanel.transform, false);

                Toggle toggle = rewardToggle.GetComponent<Toggle>();
                toggle.group = presetToggleGroup;

                // A per-iteration copy gives each listener its own reward; compilers before C# 5
                // shared one foreach variable across iterations, so every listener would otherwise
                // see the last reward.
                PresetReward pReward = preset;
                toggle.onValueChanged.AddListener(
                    delegate(bool status)
                    {
                        PresetToggleSelected(pReward, status);
                    }
                );
            }
        }

        /// <summary>
        /// Shows one toggle per hair reward whose IsPurchasable is false and highlights the one
        /// equal to the current preview's DisplayVariant; colour is then chosen separately through
        /// the hair colour picker.
        /// </summary>
        private void PopulateHairToggles()
        {
            IEnumerable<HairReward> hairs = RewardsService.rewardsService.GetRewards(RewardCategory.Hair).Cast<HairReward>();

            foreach (HairReward hair in hairs)
            {
                if (!hair.IsPurchasable)
                {
                    RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                    rewardToggle.InitializeRewardToggle(hair, rewardCategoryColors[0], false, 36, RewardsService.rewardsService.GetRewardSprite);
                    rewardToggle.transform.SetParent(hairContentPanel.transform, false);

                    Toggle toggle = rewardToggle.GetComponent<Toggle>();
                    toggle.group = hairToggleGroup;

                    HairReward hReward = hair;
                    
                    // isOn is set before the listener is attached, so highlighting the current
                    // choice does not call HairToggleSelected; toggles added earlier that the
                    // group turns off get false, which the handlers ignore.
                    if (previewHair.DisplayVariant == hReward)
                    {
                        toggle.isOn = true;
                        ScrollRectSnapper snapper = hairSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                        // Centering is deferred through AfterFrames with a count of one; the
                        // sibling index is read when the callback runs, after the remaining
                        // toggles have been parented.
                        this.AfterFrames(1, () =>
                        {
                            snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                        });
                    }

                    toggle.onValueChanged.AddListener(
                        delegate(bool status)
                        {
                            HairToggleSelected(hReward, status);
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Turns on the toggle for the saved hair's DisplayVariant, which runs HairToggleSelected
        /// if that toggle was off; First throws if the saved set or the panel lacks a match.
        /// </summary>
        private void TurnOnSavedHairToggle()
        {
            AppearanceReward savedDisplayHair = 
                ((AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Hair)).DisplayVariant;
            // GetComponentsInChildren skips inactive objects by default, so the hair panel must be
            // open and populated, which RevertAvatarButtonPressed checks before calling.
            RewardAssetToggle savedToggle = hairSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayHair.RewardId);
            // Setting isOn to the value it already has sends no change event, so an already
            // highlighted saved toggle calls no handler.
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Same shape as the hair list, using colour slot 1 and the eye DisplayVariant; the iris
        /// and eyebrow colours come from the two colour pickers opened beside it.
        /// </summary>
        private void PopulateEyeToggles()
        {
            IEnumerable<EyeReward> eyes = RewardsService.rewardsService.GetRewards(RewardCategory.Eye).Cast<EyeReward>();

            foreach (EyeReward eye in eyes)
            {
                if (!eye.IsPurchasable)
                {
                    RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                    rewardToggle.InitializeRewardToggle(eye, rewardCategoryColors[1], false, 36, RewardsService.rewardsService.GetRewardSprite);
                    rewardToggle.transform.SetParent(eyeContentPanel.transform, false);

                    Toggle toggle = rewardToggle.GetComponent<Toggle>();
                    toggle.group = eyeToggleGroup;

                    EyeReward eReward = eye;
                    
                    // The preview eye must be set, as its DisplayVariant is read on every pass
                    // through the loop.
                    if (previewEye.DisplayVariant == eReward)
                    {
                        toggle.isOn = true;
                        ScrollRectSnapper snapper = eyeSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                        this.AfterFrames(1, () =>
                        {
                            snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                        });                        
                    }
                    toggle.onValueChanged.AddListener(
                        delegate(bool status)
                        {
                            EyeToggleSelected(eReward, status);
                         }
                     );
                }
            }
        }

        /// <summary>
        /// Eye counterpart of TurnOnSavedHairToggle; turning the toggle on runs EyeToggleSelected,
        /// which re-picks the variant from the current eye and hair colours.
        /// </summary>
        private void TurnOnSavedEyeToggle()
        {
            AppearanceReward savedDisplayEye =
                ((AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Eye)).DisplayVariant;
            RewardAssetToggle savedToggle = eyeSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayEye.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Ear list, using colour slot 2; the skin colour pickers shown beside it choose the ear's
        /// coloured variant.
        /// </summary>
        private void PopulateEarToggles()
        {
            IEnumerable<EarReward> ears = RewardsService.rewardsService.GetRewards(RewardCategory.Ear).Cast<EarReward>();

            foreach (EarReward ear in ears)
            {
                if (!ear.IsPurchasable)
                {
                    RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                    rewardToggle.InitializeRewardToggle(ear, rewardCategoryColors[2], false, 36, RewardsService.rewardsService.GetRewardSprite);
                    rewardToggle.transform.SetParent(earContentPanel.transform, false);

                    Toggle toggle = rewardToggle.GetComponent<Toggle>();
                    toggle.group = earToggleGroup;

                    EarReward eReward = ear;

                    if (previewEar.DisplayVariant == eReward)
                    {
                        toggle.isOn = true;
                        ScrollRectSnapper snapper = earSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                        this.AfterFrames(1, () =>
                        {
                            snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                        });
                    }
                    toggle.onValueChanged.AddListener(
                        delegate(bool status)
                        {
                            EarToggleSelected(eReward, status);
                         }
                     );
                }
            }
        }

        /// <summary>
        /// Ear counterpart of TurnOnSavedHairToggle; the eye panel must be closed and the ear panel
        /// open for the search to find toggles.
        /// </summary>
        private void TurnOnSavedEarToggle()
        {
            AppearanceReward savedDisplayEar =
                ((AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Ear)).DisplayVariant;
            RewardAssetToggle savedToggle = earSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayEar.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Nose list, sharing colour slot 2 with ears; the variant colour follows the skin colour
        /// picker.
        /// </summary>
        private void PopulateNoseToggles()
        {
            IEnumerable<NoseReward> noses = RewardsService.rewardsService.GetRewards(RewardCategory.Nose).Cast<NoseReward>();
            
            foreach (NoseReward nose in noses)
            {
                if (!nose.IsPurchasable)
                {
                    RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                    rewardToggle.InitializeRewardToggle(nose, rewardCategoryColors[2], false, 36, RewardsService.rewardsService.GetRewardSprite);
                    rewardToggle.transform.SetParent(noseContentPanel.transform, false);

                    Toggle toggle = rewardToggle.GetComponent<Toggle>();
                    toggle.group = noseToggleGroup;

                    NoseReward nReward = nose;

                    if (previewNose.DisplayVariant == nReward)
                    {
                        toggle.isOn = true;
                        ScrollRectSnapper snapper = noseSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                        this.AfterFrames(1, () =>
                        {
                            snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                        });
                    }
                    toggle.onValueChanged.AddListener(
                        delegate(bool status)
                        {
                            NoseToggleSelected(nReward, status);
                         }
                     );
                }
            }
        }

        /// <summary>
        /// Turning on the saved nose toggle runs NoseToggleSelected, which picks the variant
        /// matching the current skin colour.
        /// </summary>
        private void TurnOnSavedNoseToggle()
        {
            AppearanceReward savedDisplayNose =
                ((AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Nose)).DisplayVariant;
            RewardAssetToggle savedToggle = noseSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayNose.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Mouth list, sharing colour slot 1 with eyes and shirts; its coloured variant follows the
        /// skin colour.
        /// </summary>
        private void PopulateMouthToggles()
        {
            IEnumerable<MouthReward> mouths = RewardsService.rewardsService.GetRewards(RewardCategory.Mouth).Cast<MouthReward>();

            foreach (MouthReward mouth in mouths)
            {
                if (!mouth.IsPurchasable)
                {
                    RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                    rewardToggle.InitializeRewardToggle(mouth, rewardCategoryColors[1], false, 36, RewardsService.rewardsService.GetRewardSprite);
                    rewardToggle.transform.SetParent(mouthContentPanel.transform, false);

                    Toggle toggle = rewardToggle.GetComponent<Toggle>();
                    toggle.group = mouthToggleGroup;

                    MouthReward mReward = mouth;
                    
                    if (previewMouth.DisplayVariant == mReward)
                    {
                        toggle.isOn = true;
                        ScrollRectSnapper snapper = mouthSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                        this.AfterFrames(1, () =>
                        {
                            snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                        });
                    }
                    toggle.onValueChanged.AddListener(
                        delegate(bool status)
                        {
                            MouthToggleSelected(mReward, status);
                         }
                     );
                }
            }
        }

        /// <summary>
        /// Mouth counterpart of the saved-toggle search; First throws if no toggle in the open
        /// mouth panel has the saved DisplayVariant's id.
        /// </summary>
        private void TurnOnSavedMouthToggle()
        {
            AppearanceReward savedDisplayMouth =
                ((AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Mouth)).DisplayVariant;
            RewardAssetToggle savedToggle = mouthSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayMouth.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Head list, using colour slot 3; heads, ears, noses and mouths all change variant when
        /// the skin colour changes.
        /// </summary>
        private void PopulateHeadToggles()
        {
            IEnumerable<HeadReward> heads = RewardsService.rewardsService.GetRewards(RewardCategory.Head).Cast<HeadReward>();
            
            // populate head
            foreach (HeadReward head in heads)
            {
                if (!head.IsPurchasable)
                {
                    RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                    rewardToggle.InitializeRewardToggle(head, rewardCategoryColors[3], false, 36, RewardsService.rewardsService.GetRewardSprite);
                    rewardToggle.transform.SetParent(headContentPanel.transform, false);

                    Toggle toggle = rewardToggle.GetComponent<Toggle>();
                    toggle.group = headToggleGroup;

                    HeadReward hReward = head;

                    if (previewHead.DisplayVariant == hReward)
                    {
                        toggle.isOn = true;
                        ScrollRectSnapper snapper = headSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                        this.AfterFrames(1, () =>
                        {
                            snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                        });
                    }
                    toggle.onValueChanged.AddListener(
                        delegate(bool status)
                        {
                            HeadToggleSelected(hReward, status);
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Turning on the saved head toggle runs HeadToggleSelected, which re-picks the head
        /// variant for the current skin colour.
        /// </summary>
        private void TurnOnSavedHeadToggle()
        {
            AppearanceReward savedDisplayHead =
                ((AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Head)).DisplayVariant;
            RewardAssetToggle savedToggle = headSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayHead.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Extras are listed without the IsPurchasable filter and compared with the preview itself
        /// rather than a DisplayVariant, so each toggle maps straight to the reward that is drawn
        /// and saved.
        /// </summary>
        private void PopulateExtraToggles()
        {
            IEnumerable<ExtraReward> extras = RewardsService.rewardsService.GetRewards(RewardCategory.Extras).Cast<ExtraReward>();

            foreach (ExtraReward extra in extras)
            {
                RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                rewardToggle.InitializeRewardToggle(extra, rewardCategoryColors[3], false, 36, RewardsService.rewardsService.GetRewardSprite);
                rewardToggle.transform.SetParent(extraContentPanel.transform, false);

                Toggle toggle = rewardToggle.GetComponent<Toggle>();
                toggle.group = extraToggleGroup;

                ExtraReward eReward = extra;

                if (previewExtra == eReward)
                {
                    toggle.isOn = true;
                    ScrollRectSnapper snapper = extraSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                    this.AfterFrames(1, () =>
                    {
                        snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                    });
                }
                toggle.onValueChanged.AddListener(
                    delegate(bool status)
                    {
                        ExtraToggleSelected(eReward, status);
                    }
                );
            }
        }

        /// <summary>
        /// The saved extra itself is matched by id, since extras have no separate display variant
        /// in this menu.
        /// </summary>
        private void TurnOnSavedExtraToggle()
        {
            AppearanceReward savedDisplayExtra = (AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Extras);
            RewardAssetToggle savedToggle = extraSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayExtra.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Shirts follow the extras pattern with colour slot 1: every shirt gets a toggle and the
        /// preview shirt is highlighted directly.
        /// </summary>
        private void PopulateShirtToggles()
        {
            IEnumerable<ShirtReward> shirts = RewardsService.rewardsService.GetRewards(RewardCategory.Shirt).Cast<ShirtReward>();

            foreach (ShirtReward shirt in shirts)
            {
                RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                rewardToggle.InitializeRewardToggle(shirt, rewardCategoryColors[1], false, 36, RewardsService.rewardsService.GetRewardSprite);
                rewardToggle.transform.SetParent(shirtContentPanel.transform, false);

                Toggle toggle = rewardToggle.GetComponent<Toggle>();
                toggle.group = shirtToggleGroup;

                ShirtReward sReward = shirt;

                if (previewShirt == sReward)
                {
                    toggle.isOn = true;
                    ScrollRectSnapper snapper = shirtSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                    this.AfterFrames(1, () =>
                    {
                        snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                    });
                }
                toggle.onValueChanged.AddListener(
                    delegate(bool status)
                    {
                        ShirtToggleSelected(sReward, status);
                     }
                 );
            }
        }
        
        /// <summary>
        /// Shirt counterpart of TurnOnSavedExtraToggle, searching the open shirt panel by the saved
        /// shirt's id.
        /// </summary>
        private void TurnOnSavedShirtToggle()
        {
            AppearanceReward savedDisplayShirt = (AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Shirt);
            RewardAssetToggle savedToggle = shirtSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayShirt.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Backgrounds use the pattern panel and toggle group; the chosen background is drawn under
        /// both the portrait and the suit.
        /// </summary>
        private void PopulateBackgroundToggles()
        {
            IEnumerable<BackgroundReward> backgrounds = RewardsService.rewardsService.GetRewards(RewardCategory.Background).Cast<BackgroundReward>();

            foreach (BackgroundReward background in backgrounds)
            {
                RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                rewardToggle.InitializeRewardToggle(background, rewardCategoryColors[2], false, 36, RewardsService.rewardsService.GetRewardSprite);
                rewardToggle.transform.SetParent(patternContentPanel.transform, false);

                Toggle toggle = rewardToggle.GetComponent<Toggle>();
                toggle.group = patternToggleGroup;

                BackgroundReward bReward = background;

                if (previewBackground == bReward)
                {
                    toggle.isOn = true;
                    ScrollRectSnapper snapper = patternSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                    this.AfterFrames(1, () =>
                    {
                        snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                    });
                }
                toggle.onValueChanged.AddListener(
                    delegate(bool status)
                    {
                        BackgroundToggleSelected(bReward, status);
                     }
                 );
            }
        }
        
        /// <summary>
        /// Searches the pattern panel, which holds the background toggles, for the saved
        /// background's id.
        /// </summary>
        private void TurnOnSavedBackgroundToggle()
        {
            AppearanceReward savedDisplayBackground = (AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Background);
            RewardAssetToggle savedToggle = patternSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplayBackground.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }
        
        /// <summary>
        /// Suit toggles select previewSpaceSuit; ShowCategorySelectPanel draws the suit view before
        /// calling this.
        /// </summary>
        private void PopulateSpacesuitToggles()
        {
            IEnumerable<SpacesuitReward> spacesuits = RewardsService.rewardsService.GetRewards(RewardCategory.Spacesuit).Cast<SpacesuitReward>();

            foreach (SpacesuitReward spacesuit in spacesuits)
            {
                RewardAssetToggle rewardToggle = rewardTogglePool.Fetch();
                rewardToggle.InitializeRewardToggle(spacesuit, rewardCategoryColors[0], false, 36, RewardsService.rewardsService.GetRewardSprite);
                rewardToggle.transform.SetParent(suitContentPanel.transform, false);

                Toggle toggle = rewardToggle.GetComponent<Toggle>();
                toggle.group = suitToggleGroup;

                SpacesuitReward sReward = spacesuit;

                if (previewSpaceSuit == sReward)
                {
                    toggle.isOn = true;
                    ScrollRectSnapper snapper = suitSelectPanel.GetComponentInChildren<ScrollRectSnapper>();

                    this.AfterFrames(1, () =>
                    {
                        snapper.CenterOnChild(rewardToggle.transform.GetSiblingIndex());
                    });
                }
                toggle.onValueChanged.AddListener(
                    delegate(bool status)
                    {
                        SpacesuitToggleSelected(sReward, status);
                     }
                 );
            }
        }
        
        /// <summary>
        /// Turning on the saved suit toggle runs SpacesuitToggleSelected, which redraws the suit
        /// view.
        /// </summary>
        private void TurnOnSavedSpaceSuitToggle()
        {
            AppearanceReward savedDisplaySpaceSuit = (AppearanceReward)playerProfile.EquippedRewardIds.Select(id => rewardsService.GetReward(id))
                .First(r => r.Category == RewardCategory.Spacesuit);
            RewardAssetToggle savedToggle = suitSelectPanel.GetComponentsInChildren<RewardAssetToggle>()
                .First(toggle => toggle.Reward.RewardId == savedDisplaySpaceSuit.RewardId);
            savedToggle.GetComponent<Toggle>().isOn = true;
        }

        /// <summary>
        /// Finds the picker swatch whose colour equals the selected eye colour and turns on its
        /// toggle, which runs the eye colour handler if it was off; with no match nothing changes.
        /// </summary>
        private void TurnOnSelectedEyeColorToggle()
        {
            Image[] toggleImages = eyeColorPickerPanel.GetComponentsInChildren<Image>();
            foreach (Image image in toggleImages)
            {
                // Only Image objects named exactly "Image" are treated as swatches, so renaming a
                // swatch object removes it from this search.
                if (image.gameObject.name == "Image")
                {
                    if (image.color == selectedEyeColor)
                    {
                        Toggle toggle = image.GetComponentInParent<Toggle>();
                        toggle.isOn = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same search as the eye colour picker over the hair picker; turning on a swatch runs the
        /// hair colour handler, which also re-picks eyebrow colour.
        /// </summary>
        private void TurnOnSelectedHairColorToggle()
        {
            Image[] toggleImages = hairColorPickerPanel.GetComponentsInChildren<Image>();
            foreach (Image image in toggleImages)
            {
                if (image.gameObject.name == "Image")
                {
                    if (image.color == selectedHairColor)
                    {
                        Toggle toggle = image.GetComponentInParent<Toggle>();
                        toggle.isOn = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Searches both skin picker panels as one array, first panel before second, and stops at
        /// the first swatch whose colour matches.
        /// </summary>
        private void TurnOnSelectedSkinColorToggle()
        {
            Image[] toggleImages = skinColorPickerPanels[0].GetComponentsInChildren<Image>().Concat(skinColorPickerPanels[1].GetComponentsInChildren<Image>()).ToArray();
            foreach (Image image in toggleImages)
            {
                if (image.gameObject.name == "Image")
                {
                    if (image.color == selectedSkinColor)
                    {
                        Toggle toggle = image.GetComponentInParent<Toggle>();
                        toggle.isOn = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies every part of a preset except the suit into the preview, with display variants
        /// and colours taken from those parts so later pickers start from the preset's look.
        /// </summary>
        public void PresetToggleSelected(Reward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                // The reward must be a PresetReward; the cast throws InvalidCastException
                // otherwise.
                selectedPreset = (PresetReward)selectedReward;
                previewBackground = selectedPreset.Background;
                previewEar = selectedPreset.Ear;
                selectedDisplayEar = previewEar.DisplayVariant;
                previewExtra = selectedPreset.Extra;
                previewEye = selectedPreset.Eye;
                selectedDisplayEye = previewEye.DisplayVariant;
                selectedEyeColor = previewEye.Iris.Color.Color;
                previewHair = selectedPreset.Hair;
                selectedDisplayHair = previewHair.DisplayVariant;
                selectedHairColor = previewHair.Color.Color;
                previewHead = selectedPreset.Head;
                selectedDisplayHead = previewHead.DisplayVariant;
                selectedSkinColor = previewHead.Color.Color;
                previewMouth = selectedPreset.Mouth;
                selectedDisplayMouth = previewMouth.DisplayVariant;
                previewNose = selectedPreset.Nose;
                selectedDisplayNose = previewNose.DisplayVariant;
                previewShirt = selectedPreset.Shirt;
                // previewSpaceSuit is not touched, so the preview is complete only once a suit has
                // been set too; otherwise the draw is deferred to the retry coroutine.
                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Handlers run on both on and off changes; only the toggle being turned on acts, so a
        /// group switching from A to B updates the preview once.
        /// </summary>
        public void SpacesuitToggleSelected(Reward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                previewSpaceSuit = (SpacesuitReward)selectedReward;
                DisplaySpacesuit();
            }
        }

        public void BackgroundToggleSelected(Reward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                previewBackground = (BackgroundReward)selectedReward;
                DisplayAvatarPortrait();
            }
        }

        public void ShirtToggleSelected(Reward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                previewShirt = (ShirtReward)selectedReward;
                DisplayAvatarPortrait();
            }
        }

        public void ExtraToggleSelected(Reward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                previewExtra = (ExtraReward)selectedReward;
                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Stores the chosen display head, then picks its variant: the one matching the skin
        /// colour, else the one whose colour is named "NoColor", else the first; First throws if
        /// Variants is empty.
        /// </summary>
        public void HeadToggleSelected(AppearanceReward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedDisplayHead = selectedReward;

                IEnumerable<HeadReward> v = selectedReward.Variants.Cast<HeadReward>();
                HeadReward head = v.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                HeadReward noColor = v.FirstOrDefault(h => "NoColor" == h.Color.Name);
                // Example: with a dark skin colour selected and variants light, medium and
                // NoColor, no colour matches, so the NoColor head is shown.
                previewHead = head ?? noColor ?? v.First();

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Mouth variant picked by the same skin colour, then "NoColor", then first rule as the
        /// head.
        /// </summary>
        public void MouthToggleSelected(AppearanceReward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedDisplayMouth = selectedReward;

                IEnumerable<MouthReward> v = selectedReward.Variants.Cast<MouthReward>();
                MouthReward mouth = v.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                MouthReward noColor = v.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewMouth = mouth ?? noColor ?? v.First();

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Nose variant picked by the same skin colour, then "NoColor", then first rule.
        /// </summary>
        public void NoseToggleSelected(AppearanceReward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedDisplayNose = selectedReward;

                IEnumerable<NoseReward> v = selectedReward.Variants.Cast<NoseReward>();
                NoseReward nose = v.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                NoseReward noColor = v.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewNose = nose ?? noColor ?? v.First();

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Ear variant picked by the same skin colour, then "NoColor", then first rule.
        /// </summary>
        public void EarToggleSelected(AppearanceReward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedDisplayEar = selectedReward;

                IEnumerable<EarReward> v = selectedReward.Variants.Cast<EarReward>();
                EarReward ear = v.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                EarReward noColor = v.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewEar = ear ?? noColor ?? v.First();

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Picks the eye variant by two colours, iris against the eye colour and eyebrow against
        /// the hair colour, trying four combinations in order before falling back to the first
        /// variant.
        /// </summary>
        public void EyeToggleSelected(AppearanceReward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedDisplayEye = selectedReward;

                IEnumerable<EyeReward> v = selectedReward.Variants.Cast<EyeReward>();
                EyeReward color = v.FirstOrDefault(h => 
                    selectedEyeColor == h.Iris.Color.Color && selectedHairColor == h.Eyebrow.Color.Color);
                EyeReward color_nocolor = v.FirstOrDefault(h =>
                    selectedEyeColor == h.Iris.Color.Color && "NoColor" == h.Eyebrow.Color.Name);
                EyeReward nocolor_color = v.FirstOrDefault(h =>
                    "NoColor" == h.Iris.Color.Name && selectedHairColor == h.Eyebrow.Color.Color);
                EyeReward nocolor_nocolor = v.FirstOrDefault(h =>
                    "NoColor" == h.Iris.Color.Name && "NoColor" == h.Eyebrow.Color.Name);
                // Example: with a blue iris and a brown hair colour selected and variants (blue
                // iris, NoColor brow) and (NoColor iris, brown brow), the first combination fails
                // and (blue, NoColor) is chosen.
                previewEye = color ?? color_nocolor ?? nocolor_color ?? nocolor_nocolor ?? v.First();

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Records the eye colour and, when some variant of the current display eye has that iris
        /// colour, switches to the one whose eyebrows match the hair colour, else a "NoColor" brow,
        /// else the first.
        /// </summary>
        public void EyeColorToggleSelected(Color color, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedEyeColor = color;
                IEnumerable<EyeReward> v = selectedDisplayEye.Variants.Cast<EyeReward>().Where(eye => eye.Iris.Color.Color == color);

                // With no variant in the new iris colour the preview eye stays as it was, but
                // selectedEyeColor still changes and is used by later eye selections.
                if (v.Count() > 0)
                {
                    EyeReward colorMatch = v.FirstOrDefault(eye => eye.Eyebrow.Color.Color == selectedHairColor);
                    EyeReward noColor = v.FirstOrDefault(eye => eye.Eyebrow.Color.Name == "NoColor");
                    previewEye = colorMatch ?? noColor ?? v.First();
                }

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Hair variant picked by the selected hair colour, then "NoColor", then the first variant.
        /// </summary>
        public void HairToggleSelected(AppearanceReward selectedReward, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedDisplayHair = selectedReward;

                IEnumerable<HairReward> v = selectedReward.Variants.Cast<HairReward>();
                HairReward hairColor = v.FirstOrDefault(h => selectedHairColor == h.Color.Color);
                HairReward noColor = v.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewHair = hairColor ?? noColor ?? v.First();

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Records the hair colour and updates both hair and eyebrows, since eye variants carry an
        /// eyebrow colour that follows the hair colour.
        /// </summary>
        public void HairColorToggleSelected(Color color, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedHairColor = color;

                // Only an exact colour match replaces the hair; if the display hair has no variant
                // in this colour, the previous hair stays.
                HairReward v = selectedDisplayHair.Variants.Cast<HairReward>().FirstOrDefault(hair => hair.Color.Color == color);
                if (v != null)
                    previewHair = v;

                // Eyebrows are re-picked among variants in the new colour, preferring the current
                // iris colour, then a "NoColor" iris, then the first such variant.
                IEnumerable<EyeReward> eyesWithMatchingEyebrowColor = selectedDisplayEye.Variants.Cast<EyeReward>().Where(eye => eye.Eyebrow.Color.Color == color);

                if (eyesWithMatchingEyebrowColor.Count() > 0)
                {
                    EyeReward colorMatch = eyesWithMatchingEyebrowColor.FirstOrDefault(eye => eye.Iris.Color.Color == selectedEyeColor);
                    EyeReward noColor = eyesWithMatchingEyebrowColor.FirstOrDefault(eye => eye.Iris.Color.Name == "NoColor");
                    previewEye = colorMatch ?? noColor ?? eyesWithMatchingEyebrowColor.First();
                }

                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Records the skin colour and re-picks ear, nose, mouth and head from their display
        /// variants with the colour, then "NoColor", then first rule, redrawing once at the end.
        /// </summary>
        public void SkinColorToggleSelected(Color color, bool toggleStatus)
        {
            if (toggleStatus == true)
            {
                selectedSkinColor = color;

                IEnumerable<EarReward> earVariants = selectedDisplayEar.Variants.Cast<EarReward>();
                EarReward earColor = earVariants.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                EarReward noColorEar = earVariants.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewEar = earColor ?? noColorEar ?? earVariants.First();
                
                IEnumerable<NoseReward> noseVariants = selectedDisplayNose.Variants.Cast<NoseReward>();
                NoseReward noseColor = noseVariants.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                NoseReward noColorNose = noseVariants.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewNose = noseColor ?? noColorNose ?? noseVariants.First();

                IEnumerable<MouthReward> mouthVariants = selectedDisplayMouth.Variants.Cast<MouthReward>();
                MouthReward mouthColor = mouthVariants.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                MouthReward noColorMouth = mouthVariants.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewMouth = mouthColor ?? noColorMouth ?? mouthVariants.First();

                IEnumerable<HeadReward> headVariants = selectedDisplayHead.Variants.Cast<HeadReward>();
                HeadReward headColor = headVariants.FirstOrDefault(h => selectedSkinColor == h.Color.Color);
                HeadReward noColorHead = headVariants.FirstOrDefault(h => "NoColor" == h.Color.Name);
                previewHead = headColor ?? noColorHead ?? headVariants.First();
                DisplayAvatarPortrait();
            }
        }

        /// <summary>
        /// Drops the preview and reloads it from the saved set, then updates the open category
        /// panel's toggles and pickers so they show the saved choices.
        /// </summary>
        public void RevertAvatarButtonPressed()
        {
            // Preview fields and colours must be reset before the toggles below are turned on,
            // since their handlers pick variants using the selected colours.
            SyncPreviewWithEquippedRewards();

            // Reset pane displaying to show which is toggled
            if (hairSelectPanel.activeSelf == true)
            {
                // Only the first open panel in this chain is updated; each TurnOn call searches
                // that panel's active children, so the panel checked must be the one open.
                TurnOnSavedHairToggle();
                TurnOnSelectedHairColorToggle();
            }
            else if (eyeSelectPanel.activeSelf == true)
            {
                TurnOnSavedEyeToggle();
                TurnOnSelectedEyeColorToggle();
                TurnOnSelectedHairColorToggle();
            }
            else if (earSelectPanel.activeSelf == true)
            {
                TurnOnSavedEarToggle();
                TurnOnSelectedSkinColorToggle();
            }
            else if (noseSelectPanel.activeSelf == true)
            {
                TurnOnSavedNoseToggle();
                TurnOnSelectedSkinColorToggle();
            }
            else if (mouthSelectPanel.activeSelf == true)
            {
                TurnOnSavedMouthToggle();
                TurnOnSelectedSkinColorToggle();
            }
            else if (headSelectPanel.activeSelf == true)
            {
                TurnOnSavedHeadToggle();
                TurnOnSelectedSkinColorToggle();
            }
            else if (extraSelectPanel.activeSelf == true)
            {
                TurnOnSavedExtraToggle();
            }
            else if (shirtSelectPanel.activeSelf == true)
            {
                TurnOnSavedShirtToggle();
            }
            else if (patternSelectPanel.activeSelf == true)
            {
                TurnOnSavedBackgroundToggle();
            }
            else if (suitSelectPanel.activeSelf)
            {
                TurnOnSavedSpaceSuitToggle();
            }

            // Toggles that were already on send no change event, so this explicit redraw makes
            // sure the view reflects the reverted preview either way.
            if (suitSelectPanel.activeSelf)
                DisplaySpacesuit();
            else
                DisplayAvatarPortrait();

        }

        /// <summary>
        /// Swaps the summary for the edit form and pre-fills name and email from the profile; the
        /// password fields are left as they are.
        /// </summary>
        public void EditProfileButtonPressed()
        {
            simpleProfilePanel.SetActive(false);
            editProfilePanel.SetActive(true);
            gameNameField.text = playerProfile.GameName;
            emailField.text = playerProfile.EmailAddress;
        }

        /// <summary>
        /// Enables save only when name, email and old password are filled, the old password equals
        /// the last authenticated one, and both new password fields agree.
        /// </summary>
        public void SetSaveProfileState()
        {
            bool enableSaveButton = true;

            if (gameNameField.text == string.Empty)
                enableSaveButton = false;
            if (emailField.text == string.Empty)
                enableSaveButton = false;
            if (oldPasswordField.text == string.Empty)
                enableSaveButton = false;
            if (oldPasswordField.text != playerProfile.LastAuthenticatedPassword)
                enableSaveButton = false;
            // Example: new and verify both empty pass this check, so the form can be saved with
            // only a name or email change.
            if (newPasswordField.text != verifyPasswordField.text)
                enableSaveButton = false;

            profileSaveButton.interactable = enableSaveButton;
        }

        /// <summary>
        /// Sends the edited profile when the old password matches; unchanged values are sent as the
        /// current ones, and the profile is only updated after a success reply.
        /// </summary>
        public void SaveProfileButtonPressed()
        {
            // Local copies start as the current values and are replaced only by edited fields, so
            // the request always carries a full set.
            string localPassword = playerProfile.LastAuthenticatedPassword;
            string localEmailAddress = playerProfile.EmailAddress;
            string localGameName = playerProfile.GameName;

            // With a wrong old password nothing is sent and the form stays as it is.
            if (oldPasswordField.text == localPassword)
            {
                // The new password is taken only when at least one field is filled and both are
                // equal, e.g. "abc" and "abc" sets it, while two empty fields keep the old one.
                if ((newPasswordField.text != string.Empty || verifyPasswordField.text != string.Empty) &&
                    newPasswordField.text == verifyPasswordField.text)
                    localPassword = newPasswordField.text;

                if (emailField.text != localEmailAddress)
                    localEmailAddress = emailField.text;

                if (gameNameField.text != localGameName)
                    localGameName = gameNameField.text;

                // Disabled while the request is pending; a success reply closes the form, and
                // otherwise it stays disabled until SetSaveProfileState runs again.
                profileSaveButton.interactable = false;

                gameService.SendUpdatedPlayerProfile("DimensionU", "Windows", playerProfile.ProfileId, playerProfile.LastAuthenticatedUserName,
                    localPassword, localEmailAddress,
                    playerProfile.FirstName, playerProfile.LastName, localGameName, playerProfile.Gender,
                    playerProfile.Grade.ToString(),
                    success =>
                    {
                        // A reply starting with "o=@" is treated as accepted: the profile takes
                        // the new values, the form is cleared and closed, and the summary shows
                        // the new name.
                        if (success.StartsWith("o=@"))
                        {
                            playerProfile.LastAuthenticatedPassword = localPassword;
                            playerProfile.EmailAddress = localEmailAddress;
                            playerProfile.GameName = localGameName;

                            gameNameField.text = string.Empty;
                            emailField.text = string.Empty;
                            oldPasswordField.text = string.Empty;
                            newPasswordField.text = string.Empty;
                            verifyPasswordField.text = string.Empty;

                            displayGameNameText.text = playerProfile.GameName;

                            simpleProfilePanel.SetActive(true);
                            editProfilePanel.SetActive(false);
                        }
                        else if (success.StartsWith("o=$"))
                        {
                            // Error response format: o=$|code|message
                            string[] parts = success.Split('|');

                            // Reads the second '|'-separated field as the error code; a reply with
                            // no '|' would throw IndexOutOfRangeException here.
                            string errorCode = parts[1];
                            string title = string.Empty;
                            string message = string.Empty;

                            // Codes 300 and 1001 get fixed titles and messages; any other code
                            // shows the code in the title and the third field as the message.
                            switch (errorCode)
                            {
                                case "300":
                                    title = "GameName too short!";
                                    message = "The GameName you are trying to use is too short.  Please try a GameName with at least 5 characters.";
                                    break;
                                case "1001":
                                    title = "GameName already in use!";
                                    message = "The GameName you are trying to use is already in use by another account.  Please try a different GameName.";
                                    break;
                                default:
                                    title = "Error: " + success.Split('|')[1];
                                    message = success.Split('|')[2];
                                    break;
                            }

                            // The dialog's button calls EditProfileSaveErrorDialogButtonPressed,
                            // which dismisses it and resets the form fields.
                            modalPanel.Display(glowColor, cautionIcon, title, message, "Okay", EditProfileSaveErrorDialogButtonPressed);
                        }
                    },
                    error =>
                    {
                        // On a request error the form is cleared and closed without changing the
                        // profile, and the error is only logged.
                        gameNameField.text = string.Empty;
                        emailField.text = string.Empty;
                        oldPasswordField.text = string.Empty;
                        newPasswordField.text = string.Empty;
                        verifyPasswordField.text = string.Empty;

                        displayGameNameText.text = playerProfile.GameName;

                        simpleProfilePanel.SetActive(true);
                        editProfilePanel.SetActive(false);

                        Debug.Log("Update profile error: " + error);
                    });
            }
        }

        /// <summary>
        /// Dismisses the error dialog and refills name and email from the profile, which the failed
        /// save did not change; the old password is cleared so it must be entered again.
        /// </summary>
        private void EditProfileSaveErrorDialogButtonPressed()
        {
            modalPanel.Dismiss();
            gameNameField.text = playerProfile.GameName;
            emailField.text = playerProfile.EmailAddress;
            oldPasswordField.text = string.Empty;
        }

        /// <summary>
        /// Discards every form field and returns to the summary, showing the profile's current game
        /// name.
        /// </summary>
        public void CancelProfileButtonPressed()
        {
            gameNameField.text = string.Empty;
            emailField.text = string.Empty;
            oldPasswordField.text = string.Empty;
            newPasswordField.text = string.Empty;
            verifyPasswordField.text = string.Empty;

            displayGameNameText.text = playerProfile.GameName;

            simpleProfilePanel.SetActive(true);
            editProfilePanel.SetActive(false);
        }

        /// <summary>
        /// HidePanels also hides the portrait, suit view and profile summary, leaving only the
        /// category buttons.
        /// </summary>
        public void ShowCategoriesButtonPressed()
        {
            HidePanels();
            toShowCategoriesText.gameObject.SetActive(false);
            categoriesPanel.SetActive(true);
        }

        /// <summary>
        /// The button's GameObject name selects the category, so renaming a button in the scene
        /// changes which branch of ShowCategorySelectPanel runs.
        /// </summary>
        public void CategoryButtonPressed(GameObject buttonObject)
        {
            string buttonName = buttonObject.name;
            HidePanels();
            ShowCategorySelectPanel(buttonName);
        }

        /// <summary>
        /// Recycles all reward toggles and hides every select panel, picker, the profile summary
        /// and both avatar views, leaving the menu ready for one category to be opened.
        /// </summary>
        private void HidePanels()
        {
            // Toggles are recycled first; their release removes listeners before switching them
            // off, so hiding never calls a selection handler.
            RecycleActiveRewardToggles();

            if (presetSelectPanel.activeSelf == true)
                presetSelectPanel.SetActive(false);
            if (headSelectPanel.activeSelf == true)
                headSelectPanel.SetActive(false);
            if (hairSelectPanel.activeSelf == true)
                hairSelectPanel.SetActive(false);
            if (eyeSelectPanel.activeSelf == true)
                eyeSelectPanel.SetActive(false);
            if (noseSelectPanel.activeSelf == true)
                noseSelectPanel.SetActive(false);
            if (mouthSelectPanel.activeSelf == true)
                mouthSelectPanel.SetActive(false);
            if (earSelectPanel.activeSelf == true)
                earSelectPanel.SetActive(false);
            if (headSelectPanel.activeSelf == true)
                headSelectPanel.SetActive(false);
            if (shirtSelectPanel.activeSelf == true)
                shirtSelectPanel.SetActive(false);
            if (patternSelectPanel.activeSelf == true)
                patternSelectPanel.SetActive(false);
            if (extraSelectPanel.activeSelf == true)
                extraSelectPanel.SetActive(false);
            if (suitSelectPanel.activeSelf)
                suitSelectPanel.SetActive(false);
            if (categoriesPanel.activeSelf == true)
                categoriesPanel.SetActive(false);
            // The profile summary is hidden too; the Cancel branch of ShowCategorySelectPanel and
            // the transition-in timer show it again.
            if (simpleProfilePanel.activeSelf == true)
                simpleProfilePanel.SetActive(false);
            eyeColorPickerPanel.SetActive(false);
            hairColorPickerPanel.SetActive(false);
            foreach (GameObject skinPickerPanel in skinColorPickerPanels)
            {
                skinPickerPanel.SetActive(false);
            }
            if (portraitPanel.activeSelf)
                portraitPanel.SetActive(false);
            if (suitPanel.activeSelf)
                suitPanel.SetActive(false);
        }

        /// <summary>
        /// Only toggles the cart panel; its items are kept up to date by UpdateSavedStateUI.
        /// </summary>
        public void ShowCart()
        {
            cartPanelGameObject.SetActive(true);
        }

        public void HideCart()
        {
            cartPanelGameObject.SetActive(false);
        }

        /// <summary>
        /// Opens the avatar view and the select panel for the pressed button's name and fills its
        /// toggles; "Cancel Button" instead returns to the summary and a fresh portrait.
        /// </summary>
        private void ShowCategorySelectPanel(string pressedButtonName)
        {
            toShowCategoriesText.text = "Click to select avatar asset category.";
            toShowCategoriesText.gameObject.SetActive(true);

            // Only the suit category uses the suit view; every other name, Cancel included, shows
            // the portrait.
            if (pressedButtonName == "Suit Button")
                suitPanel.SetActive(true);
            else
                portraitPanel.SetActive(true);

            if (pressedButtonName == "Preset Button")
            {
                presetSelectPanel.SetActive(true);
                PopulatePresetToggles();
            }
            else if (pressedButtonName == "Head Button")
            {
                headSelectPanel.SetActive(true);
                PopulateHeadToggles();
                foreach (GameObject skinPickerPanel in skinColorPickerPanels)
                {
                    skinPickerPanel.SetActive(true);
                }
                // The pickers are shown before this search, since GetComponentsInChildren skips
                // inactive swatches; turning a swatch on runs SkinColorToggleSelected, which
                // re-picks variants for the current skin colour.
                TurnOnSelectedSkinColorToggle();
            }
            else if (pressedButtonName == "Hair Button")
            {
                hairSelectPanel.SetActive(true);
                PopulateHairToggles();
                hairColorPickerPanel.SetActive(true);
                // The hair colour swatch is turned on after the hair toggles exist; its handler
                // re-picks hair and eyebrow variants.
                TurnOnSelectedHairColorToggle();
            }
            else if (pressedButtonName == "Eyes Button")
            {
                eyeSelectPanel.SetActive(true);
                PopulateEyeToggles();
                eyeColorPickerPanel.SetActive(true);
                // Eyes show both the eye and the hair colour pickers, because eye variants combine
                // iris colour with an eyebrow colour that follows the hair colour.
                TurnOnSelectedEyeColorToggle();
                hairColorPickerPanel.SetActive(true);
                TurnOnSelectedHairColorToggle();
            }
            else if (pressedButtonName == "Nose Button")
            {
                noseSelectPanel.SetActive(true);
                PopulateNoseToggles();
                foreach (GameObject skinPickerPanel in skinColorPickerPanels)
                {
                    skinPickerPanel.SetActive(true);
                }
                TurnOnSelectedSkinColorToggle();
            }
            else if (pressedButtonName == "Mouth Button")
            {
                mouthSelectPanel.SetActive(true);
                PopulateMouthToggles();
                foreach (GameObject skinPickerPanel in skinColorPickerPanels)
                {
                    skinPickerPanel.SetActive(true);
                }
                TurnOnSelectedSkinColorToggle();
            }
            else if (pressedButtonName == "Ears Button")
            {
                earSelectPanel.SetActive(true);
                PopulateEarToggles();
                foreach (GameObject skinPickerPanel in skinColorPickerPanels)
                {
                    skinPickerPanel.SetActive(true);
                }
                TurnOnSelectedSkinColorToggle();
            }
            else if (pressedButtonName == "Shirt Button")
            {
                shirtSelectPanel.SetActive(true);
                PopulateShirtToggles();
            }
            else if (pressedButtonName == "Pattern Button")
            {
                patternSelectPanel.SetActive(true);
                PopulateBackgroundToggles();
            }
            else if (pressedButtonName == "Extras Button")
            {
                extraSelectPanel.SetActive(true);
                PopulateExtraToggles();
            }
            else if (pressedButtonName == "Suit Button")
            {
                suitSelectPanel.SetActive(true);
                // The suit is drawn before its toggles are built, so the view appears even if no
                // toggle matches the preview suit.
                DisplaySpacesuit();
                PopulateSpacesuitToggles();
            }
            else if (pressedButtonName == "Cancel Button")
            {
                // Restores the summary and prompt and redraws the portrait, which also refreshes
                // the save controls.
                displayGameNameText.text = playerProfile.GameName;
                simpleProfilePanel.SetActive(true);
                DisplayAvatarPortrait();
                toShowCategoriesText.text = "Click to modify your avatar.";
            }
        }

        #endregion
        #region IMenu

        /// <summary>
        /// Starts a timer and, when it stops, shows the portrait, this object, the avatar panel and
        /// the profile summary; the portrait is drawn before the objects are activated.
        /// </summary>
        public Timer TransitionFromMenu(System.Action<float> transitioner, float seconds, IMenu previousMenu)
        {
            // The timer uses the TimeProvider found in Awake; the transitioner delegate and
            // previous menu are not used by this menu.
            var timer = new Timer(time, seconds);
            timer.Stopped += delegate(object sender, System.EventArgs e)
            {
                portraitPanel.SetActive(true);
                DisplayAvatarPortrait();

                gameObject.SetActive(true);
                avatarPanel.SetActive(true);
                displayGameNameText.text = playerProfile.GameName;
                simpleProfilePanel.SetActive(true);
            };

            timer.Start();
            return timer;
        }

        /// <summary>
        /// Raises TransitioningToMenu with the target menu and timer; this menu's own handler from
        /// Awake hides it.
        /// </summary>
        public void TransitionTo(IMenu menu, Timer timer)
        {
            OnTransitioningToMenu(new MenuTransitionEventArgs(menu, timer));
        }

        public event System.EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

        /// <summary>
        /// The null check covers the case of no subscribers, where raising the event would throw.
        /// </summary>
        private void OnTransitioningToMenu(MenuTransitionEventArgs e)
        {
            if (TransitioningToMenu != null)
                TransitioningToMenu(this, e);
        }
        #endregion
    }
