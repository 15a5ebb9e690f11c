using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The PersonalizeMenu class manages the personalize menu. The personalize
/// menu is used by the player to personalize their experience with
/// additional features such as appearance, controls and power-ups.
/// </summary>
public class PersonalizeMenu : MonoBehaviour, IMenu
{
    /// <summary>
    /// Events.
    /// </summary>
    public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

    /// <summary>
    /// Back button that goes back to the hub.
    /// </summary>
    public ColliderButton backButton;

    /// <summary>
    /// The main menu is the back menu in this case.
    /// </summary>
    public MainMenu backMenu;

    /// <summary>
    /// Menu progression destination (right).
    /// </summary>
    public StarButton appearanceButton;

    /// <summary>
    /// The appearance menu is the default next destination (right or new) in
    /// the personalize hub.
    /// </summary>
    public AppearanceMenu appearanceMenu;

    /// <summary>
    /// Position (right) button.
    /// </summary>
    public StarButton controlsButton;

    /// <summary>
    /// Controls menu.
    /// </summary>
    public ControlsMenu controlsMenu;

    /// <summary>
    /// Personalize hub position (left) button.
    /// </summary>
    public StarButton powerUpsButton;

    /// <summary>
    /// Power ups menu.
    /// </summary>
    public PowerUpsMenu powerUpsMenu;

    /// <summary>
    /// The center of the hub menu.
    /// </summary>
    public Texture2D ringColor;
    public Color glowColor;

    /// <summary>
    /// Bits that aren't directly managed by the inspector and don't
    /// need to be visible on the inspector, but might be changed
    /// by scene scripts in the inspector context.
    /// </summary>
    private TimeProvider time;
    private RewardsService rewardsService;
    private PlayerProfile playerProfile;
    private MenuRingStack ringStack;
    private FullScreenManager fullScreenManager;

    /// <summary>
    /// An event handler that marks progression to the
    /// controls menu.
    /// </summary>
    private EventHandler controlsProgression;

    /// <summary>
    /// A handler that handles regression to the previous
    /// hub position.
    /// </summary>
    private EventHandler controlsRegression;

    /// <summary>
    /// The appearance progression in the hub.
    /// </summary>
    private EventHandler appearanceProgression;

    /// <summary>
    /// A handler that handles regression to the previous
    /// hub position.
    /// </summary>
    private EventHandler appearanceRegression;

    /// <summary>
    /// The powerups position.
    /// </summary>
    private EventHandler powerUpsProgression;

    /// <summary>
    /// A handler that handles regression to the previous
    /// hub position.
    /// </summary>
    private EventHandler powerUpsRegression;


    /// <summary>
    /// Same tagged-object lookups as the main menu; the handlers below use the stored references.
    /// </summary>
    void Awake()
    {
        time = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
        ringStack = GameObject.FindWithTag("RingAnimation").GetComponent<MenuRingStack>();
        fullScreenManager = time.GetComponent<FullScreenManager>();
        rewardsService = RewardsService.rewardsService;
        
        // Handler to disable menu display area.
        TransitioningToMenu += (sender, e) =>
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        };

        if (backButton != null && backMenu != null)
        {
            backButton.Released += (sender, e) =>
            {
                // The back button returns to the main menu, whose timer restores the hub display
                // and welcome text.
                Timer timer = backMenu.TransitionFromMenu(null, 0.1f, this);
                OnTransitioningToMenu(new MenuTransitionEventArgs(backMenu, timer));
                // Undoes the StackRing done when the main menu opened this menu.
                ringStack.UnstackRing(backMenu.ringColor, backMenu.glowColor);
            };
        } else
        {
            // Warning text names MainMenu though it comes from this component.
            Debug.LogWarning(string.Format("The back button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        if (appearanceButton != null && appearanceMenu != null)
        {
            appearanceProgression = (sender, e) =>
            {
                Timer timer = appearanceMenu.TransitionFromMenu(null, 0.1f, this);
                OnTransitioningToMenu(new MenuTransitionEventArgs(appearanceMenu,
                    timer));
                appearanceButton.gameObject.SetActive(true);
                ringStack.SlideLeft(appearanceMenu.ringColor, appearanceMenu.glowColor, appearanceButton);
                // Remove then add keeps one handler per button, flipping the next press to
                // regression.
                appearanceButton.Pressed -= appearanceProgression;
                appearanceButton.Pressed += appearanceRegression;
                fullScreenManager.AllowAspectRatioChange = false;
                // The title text belongs to the main menu and is hidden while a personalize child
                // menu is slid in.
                backMenu.gameNameText.gameObject.SetActive(false);
            };

            appearanceRegression = (sender, e) =>
            {
                // Regression brings this menu back in with the appearance menu as previous, while
                // that menu leaves on the same timer.
                Timer timer = this.TransitionFromMenu(null, 0.1f, appearanceMenu);
                appearanceMenu.TransitionTo(appearanceMenu, timer);
                ringStack.SlideCenter(ringColor, glowColor);
                appearanceButton.Pressed -= appearanceRegression;
                appearanceButton.Pressed += appearanceProgression;
                // Aspect changes are allowed again only once back at this menu's center position.
                fullScreenManager.AllowAspectRatioChange = true;
                backMenu.gameNameText.gameObject.SetActive(true);
            };

            appearanceButton.Pressed += appearanceProgression;
        } else
        {
            Debug.LogWarning(string.Format("The appearance button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        if (controlsButton != null && controlsMenu != null)
        {

            controlsProgression = (sender, e) =>
            {
                Timer timer = controlsMenu.TransitionFromMenu(null, 0.1f, this);
                OnTransitioningToMenu(new MenuTransitionEventArgs(controlsMenu,
                    timer));
                controlsButton.gameObject.SetActive(true);
                ringStack.SlideLeft(controlsMenu.ringColor, controlsMenu.glowColor, controlsButton);
                controlsButton.Pressed -= controlsProgression;
                // Controls follows the same swap; its state is independent of the appearance and
                // power-up pairs.
                controlsButton.Pressed += controlsRegression;
                fullScreenManager.AllowAspectRatioChange = false;
                backMenu.gameNameText.gameObject.SetActive(false);
            };

            controlsRegression = (sender, e) =>
            {
                Timer timer = this.TransitionFromMenu(null, 0.1f, controlsMenu);
                controlsMenu.TransitionTo(controlsMenu, timer);
                ringStack.SlideCenter(ringColor, glowColor);
                controlsButton.Pressed -= controlsRegression;
                controlsButton.Pressed += controlsProgression;
                fullScreenManager.AllowAspectRatioChange = true;
                backMenu.gameNameText.gameObject.SetActive(true);
            };

            controlsButton.Pressed += controlsProgression;
        } else
        {
            Debug.LogWarning(string.Format("The controls button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        if (powerUpsButton != null && powerUpsMenu != null)
        {
            powerUpsProgression = (sender, e) =>
            {
                Timer timer = powerUpsMenu.TransitionFromMenu(null, 0.1f, this);
                OnTransitioningToMenu(new MenuTransitionEventArgs(powerUpsMenu,
                    timer));
                powerUpsButton.gameObject.SetActive(true);
                ringStack.SlideLeft(powerUpsMenu.ringColor, powerUpsMenu.glowColor, powerUpsButton);
                powerUpsButton.Pressed -= powerUpsProgression;
                // Each child pair tracks its own state, so opening one child does not reset
                // another button's handler.
                powerUpsButton.Pressed += powerUpsRegression;
                fullScreenManager.AllowAspectRatioChange = false;
                backMenu.gameNameText.gameObject.SetActive(false);
            };

            powerUpsRegression = (sender, e) =>
            {
                Timer timer = this.TransitionFromMenu(null, 0.1f, powerUpsMenu);
                powerUpsMenu.TransitionTo(powerUpsMenu, timer);
                ringStack.SlideCenter(ringColor, glowColor);
                powerUpsButton.Pressed -= powerUpsRegression;
                powerUpsButton.Pressed += powerUpsProgression;
                fullScreenManager.AllowAspectRatioChange = true;
                backMenu.gameNameText.gameObject.SetActive(true);
            };

            powerUpsButton.Pressed += powerUpsProgression;
        } else
        {
            Debug.LogWarning(string.Format("The power-ups button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        // Disable all children on load, restore on transition.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void RefreshProfileRewards()
    {
        // The profile is located by type here instead of through the Provider lookup used
        // elsewhere.
        PlayerProfile playerProfile = FindObjectOfType<PlayerProfile>();
        // The three requests run independently; each callback updates only its own profile field,
        // in whatever order replies arrive.
        rewardsService.RequestTokenBalance(playerProfile.GameName, (tokenCount) => 
        {
            playerProfile.TokenBalance = tokenCount;
        }, (error) => {
            Debug.LogError("RequestTokenBalance Error: " + error);
        });
        rewardsService.RequestOwnedRewards(playerProfile.GameName, (ownedRewards) =>
        {
            // Owned rewards are kept as id-to-count pairs, with the reward objects reduced to
            // their ids.
            playerProfile.OwnedRewardIds = ownedRewards.Select((pair) => new KeyValuePair<int, int>(pair.Key.RewardId, pair.Value));
        }, (error) => {
            Debug.LogError("RequestOwnedRewards Error: " + error);
        });
        rewardsService.RequestEquippedRewards(playerProfile.GameName, (equippedRewards) =>
        {
            // Equipped ids are set from the server first, then replaced again if defaults are
            // saved.
            playerProfile.EquippedRewardIds = equippedRewards.Select((reward) => reward.RewardId);
            // Any category without an equipped reward gets the base kit's
            // reward for that category.
            PresetReward baseKit = (PresetReward)rewardsService.GetReward(3434);
            // Categories without an equipped reward are filled from the base kit.
            var missingOptions = new List<Reward>(10);

            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Background))
                missingOptions.Add(baseKit.Background);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Ear))
                missingOptions.Add(baseKit.Ear);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Extras))
                missingOptions.Add(baseKit.Extra);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Eye))
                missingOptions.Add(baseKit.Eye);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Hair))
                missingOptions.Add(baseKit.Hair);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Head))
                missingOptions.Add(baseKit.Head);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Mouth))
                missingOptions.Add(baseKit.Mouth);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Nose))
                missingOptions.Add(baseKit.Nose);
            if (!equippedRewards.Any((r) => r.Category == RewardCategory.Shirt))
                missingOptions.Add(baseKit.Shirt);

            // The first equipped spacesuit's name, spaces turned to underscores, forms the suit
            // key: "Female Sporty" becomes "Spacesuit_Female_Sporty" (model, then skin).
            string suitCode = equippedRewards.Where((r) => r.Category == RewardCategory.Spacesuit).Select((r) => r.Name).FirstOrDefault();
            if (!string.IsNullOrEmpty(suitCode))
            {
                playerProfile.Suit = "Spacesuit_" + suitCode.Replace( " ", "_" );
            } else
            {
                // There is no space suit - grant it/them, too.
                SpacesuitReward baseSpaceSuit = (SpacesuitReward)rewardsService.GetReward(3760);
                // With no suit equipped, a default is saved and becomes the profile's suit.
                playerProfile.Suit = "Spacesuit_" + baseSpaceSuit.Name.Replace(" ", "_");
                missingOptions.Add(baseSpaceSuit);
            }

            // A save happens only when something was missing, so a fully equipped profile causes
            // no write.
            if (missingOptions.Count > 0)
            {
                // Union drops duplicates, so a default already present is not listed twice.
                var updatedEquippedRewards = equippedRewards.Union(missingOptions);
                rewardsService.SaveEquippedRewards(playerProfile.GameName, updatedEquippedRewards, (success) =>
                {
                    // The profile shows the defaults only after the server accepts them; on
                    // failure it keeps the server's original list.
                    playerProfile.EquippedRewardIds = updatedEquippedRewards.Select((reward) => reward.RewardId);
                }, (failure) =>
                {
                    Debug.Log("SaveEquippedRewards error: " + failure);
                });


            }
        } , (error) =>
        {
            Debug.LogError("RequestEquippedRewards Error: " + error);
        });
    }

    public Timer TransitionFromMenu(Action<float> transitioner, float seconds, IMenu previousMenu)
    {
        // Children reappear only when the timer stops, after the previous menu has hidden its own.
        Timer timer = new Timer(this.time, seconds);
        timer.Stopped += (sender, e) =>
        {
            foreach (Transform child in this.transform)
            {
                child.gameObject.SetActive(true);
            }
        };
        timer.Start();
        return timer;
    }

    private void OnTransitioningToMenu(MenuTransitionEventArgs e)
    {
        if (TransitioningToMenu != null)
        {
            TransitioningToMenu(this, e);
        }
    }

}
