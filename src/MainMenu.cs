using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The MainMenu class manages the main menu interface. The MainMenu
/// scene holds this component which is attached to the MainMenu (the
/// parent of all top-level items on the main menu). The MainMenu menu
/// serves as the hub menu which leads to parts of the system as well
/// as other menus.
/// </summary>
public class MainMenu : MonoBehaviour, IMenu {

    /// <summary>
    /// Events.
    /// </summary>
    public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

    /// <summary>
    /// The play button - this is required for the MainMenu
    /// to function normally.
    /// </summary>
    public ColliderButton playButton;

    /// <summary>
    /// The play menu is the next destination after pressing play.
    /// </summary>
    public PlayMenu playMenu;

    /// <summary>
    /// The curriculum button - the default progression destination in the hub.
    /// </summary>
    public StarButton curriculumButton;

    /// <summary>
    /// The curriculum menu is the default next destination (far right) in the hub.
    /// </summary>
    public CurriculumMenu curriculumMenu;

    /// <summary>
    /// The personalize button.
    /// </summary>
    public StarButton personalizeButton;

    /// <summary>
    /// The personalize menu.
    /// </summary>
    public PersonalizeMenu personalizeMenu;

    /// <summary>
    /// The review button.
    /// </summary>
    public StarButton reviewButton;

    /// <summary>
    /// The review menu.
    /// </summary>
    public ReviewMenu reviewMenu;

    /// <summary>
    /// The center of the hub menu.
    /// </summary>
    public Texture2D ringColor;
    /// <summary>
    /// Glow tint paired with ringColor; handed to the ring stack when a child menu slides back to
    /// the hub center.
    /// </summary>
    public Color glowColor;

    /// <summary>
    /// The sign out button.
    /// </summary>
    [SerializeField]
    private GameObject signOutButtonGameObject;

    /// <summary>
    /// Displays a welcome message with the player's
    /// name in the top left of the screen by the game's logo.
    /// </summary>
    public Text gameNameText;

    /// <summary>
    /// Bits that aren't directly managed by the inspector and don't
    /// need to be visible on the inspector, but might be changed
    /// by scene scripts in the inspector context.
    /// </summary>
    private PlayerProfile playerProfile;
    private GameService gameService;
    private RewardsService rewardsService;
    private TimeProvider time;
    private MenuRingStack ringStack;
    private FullScreenManager fullScreenManager;

    /// <summary>
    /// An event handler that marks progression to the
    /// default next destination - the curriculum menu.
    /// </summary>
    private EventHandler curriculumProgression;

    /// <summary>
    /// A handler that handles regression to the previous
    /// hub position.
    /// </summary>
    private EventHandler curriculumRegression;

    /// <summary>
    /// An event handler that marks progression to the
    /// review menu from the default position.
    /// </summary>
    private EventHandler reviewProgression;

    /// <summary>
    /// A handler that handles regression to the previous
    /// hub position.
    /// </summary>
    private EventHandler reviewRegression;

    /// <summary>
    /// Provider and ring-animation objects must exist in the scene with those tags, or these
    /// lookups throw before any handler is wired.
    /// </summary>
    void Awake()
    {
        time = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
        rewardsService = RewardsService.rewardsService;
        ringStack = GameObject.FindWithTag("RingAnimation").GetComponent<MenuRingStack>();
        fullScreenManager = time.GetComponent<FullScreenManager>();
        
        // Handler to disable menu display area.
        TransitioningToMenu += (sender, e) =>
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        };
                
        if (playButton != null && playMenu != null)
        {
            playButton.Released += (sender, e) =>
            {

                // A valid curriculum selection sends play straight to the play menu; otherwise the
                // player is routed through curriculum selection first.
                if (curriculumMenu.ValidateCurriculumSelection())
                {
                    // Transition to play shortcut menu.
                    ringStack.ZoomRing(true); // Zoom middle ring for shortcut.
                    // The play menu is given this menu as its previous menu so its own back
                    // navigation can return here.
                    Timer timer = playMenu.TransitionFromMenu(null, 
                        0.1f, this);
                    // Raising the event hides this menu's children through the handler registered
                    // above; the play menu shows its own on timer stop.
                    OnTransitioningToMenu(new MenuTransitionEventArgs(
                        playMenu, timer));
                } else
                {
                    // Transition to curriculum selection.
                    Timer timer = curriculumMenu.TransitionFromMenu(null,
                        0.1f, this);
                    OnTransitioningToMenu(new MenuTransitionEventArgs(
                        curriculumMenu, timer));
                    // Wait until after the browsing menu has been set up.
                    curriculumButton.gameObject.SetActive(true);
                    ringStack.SlideLeft(curriculumMenu.ringColor, curriculumMenu.glowColor, curriculumButton);
                    // Swap the curriculum button from progression to regression, so its next press
                    // returns to the hub instead of reopening curriculum.
                    curriculumButton.Pressed -= curriculumProgression;
                    curriculumButton.Pressed += curriculumRegression;
                    fullScreenManager.AllowAspectRatioChange = false; // This isn't needed, but done for symmetry with play menu.
                    gameNameText.gameObject.SetActive(false);
                }
            };
        } else
        {
            // Play stays unwired here; the curriculum and other sections below are still set up
            // independently.
            Debug.LogWarning(string.Format("The play button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        if (curriculumButton != null && curriculumMenu != null)
        {

            // Progression and regression are stored in fields so each can unsubscribe itself and
            // subscribe its opposite; an anonymous lambda could not be removed.
            curriculumProgression = (sender, e) =>
            {
                Timer timer = curriculumMenu.TransitionFromMenu(null, 0.1f, this);
                OnTransitioningToMenu(new MenuTransitionEventArgs(curriculumMenu,
                    timer));
                curriculumButton.gameObject.SetActive(true);
                ringStack.SlideLeft(curriculumMenu.ringColor, curriculumMenu.glowColor, curriculumButton);
                // Removing before adding keeps exactly one handler on the button; adding twice
                // would fire both directions on one press.
                curriculumButton.Pressed -= curriculumProgression;
                curriculumButton.Pressed += curriculumRegression;
                fullScreenManager.AllowAspectRatioChange = false;
                gameNameText.gameObject.SetActive(false);
            };

            curriculumRegression = (sender, e) =>
            {
                // Regression reverses roles: this menu fades in with curriculum as previous, and
                // the curriculum menu is told to leave on the same timer.
                Timer timer = this.TransitionFromMenu(null, 0.1f, curriculumMenu);
                curriculumMenu.TransitionTo(curriculumMenu, timer);
                ringStack.SlideCenter(ringColor, glowColor);
                curriculumButton.Pressed -= curriculumRegression;
                curriculumButton.Pressed += curriculumProgression;
                // Aspect ratio changes are allowed only while the hub itself is showing, and
                // blocked inside slid-in child menus.
                fullScreenManager.AllowAspectRatioChange = true;
                gameNameText.gameObject.SetActive(true);
            };

            curriculumButton.Pressed += curriculumProgression;
        } else
        {
            Debug.LogWarning(string.Format("The curriculum button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        if (personalizeButton != null && personalizeMenu != null)
        {
            personalizeButton.Pressed += (sender, e) =>
            {
                Timer timer = personalizeMenu.TransitionFromMenu(
                    null, 0.1f, this);
                OnTransitioningToMenu(new MenuTransitionEventArgs(
                    personalizeMenu, timer));
                // Personalize stacks a new ring rather than sliding, so it has no paired
                // regression handler; its own back button unstacks it.
                ringStack.StackRing(personalizeMenu.ringColor, personalizeMenu.glowColor);
            };
        } else
        {
            Debug.LogWarning(string.Format("The personalize button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        if (reviewButton != null && reviewMenu != null)
        {
            reviewProgression = (sender, e) =>
            {
                Timer timer = reviewMenu.TransitionFromMenu(null, 0.1f, this);
                OnTransitioningToMenu(new MenuTransitionEventArgs(reviewMenu,
                    timer));
                reviewButton.gameObject.SetActive(true);
                ringStack.SlideLeft(reviewMenu.ringColor, reviewMenu.glowColor, reviewButton);
                reviewButton.Pressed -= reviewProgression;
                reviewButton.Pressed += reviewRegression;
                fullScreenManager.AllowAspectRatioChange = false;
                gameNameText.gameObject.SetActive(false);
            };

            // Same swap pattern as curriculum; review and curriculum each track their own state,
            // so both pairs must stay symmetric.
            reviewRegression = (sender, e) =>
            {
                Timer timer = this.TransitionFromMenu(null, 0.1f, reviewMenu);
                reviewMenu.TransitionTo(reviewMenu, timer);
                ringStack.SlideCenter(ringColor, glowColor);
                reviewButton.Pressed -= reviewRegression;
                reviewButton.Pressed += reviewProgression;
                fullScreenManager.AllowAspectRatioChange = true;
                gameNameText.gameObject.SetActive(true);
            };

            reviewButton.Pressed += reviewProgression;
        } else
        {
            Debug.LogWarning(string.Format("The review button and/or menu are unassigned in the MainMenu component of {0}",
                name));
        }

        // The menu needs a free visible cursor, presumably left locked or hidden by gameplay
        // scenes.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Disable all children on load, restore on transition.
        foreach (Transform child in transform)
        {
            // Children start hidden; they are shown only when a transition timer into this menu
            // stops.
            child.gameObject.SetActive(false);
        }
    }

    void Start() {
        // Sleep is disabled on entering the menu so the device stays awake while here.
        Screen.sleepTimeout = SleepTimeout.NeverSleep; // Don't sleep while at menu.
        fullScreenManager.AllowAspectRatioChange = true;
        gameNameText.gameObject.SetActive(true);

        // Services
        GameObject providers = GameObject.FindWithTag("Provider");
        gameService = providers.GetComponent<GameService>();
        playerProfile = providers.GetComponent<PlayerProfile>();

        // Retry sending offline GameReports.
        List<string> unsentReports = (PlayerPrefsX.GetStringArray("VL_UnsentGameReports", "|")).ToList();
        foreach (string reportString in unsentReports)
        {
            GameReport gameReport;
            try
            {
                // An unparsable entry is dropped through the review menu and skipped, so one bad
                // entry cannot block the rest from resending.
                gameReport = GameReport.Parse(reportString);
            }
            catch (ArgumentException exception)
            {
                Debug.LogWarning(string.Format("MainMenu - Skipping invalid unsent game report.\n{0}\n{1}", reportString, exception));
                reviewMenu.RemoveCorruptReport(reportString);
                continue;
            }
            gameService.SendGameReport(gameReport, Mission.Velocity,
            (response) =>
            {
                // Entries leave the stored list only after a successful send; failures stay queued
                // for the next menu start.
                ConfirmReportSent(response, gameReport);
            },
             (error) =>
             {
                 Debug.Log("SendGameReport Error: " + error);
             }
             );
        }

        string powerUpKey = "VL_UnconsumedPowerUps";
        // Each entry is "name, id, count", for example "Ada, 12, 2": power-up 12 used twice while
        // offline.
        string[] unconsumedRewards = PlayerPrefsX.GetStringArray(powerUpKey);
        foreach (string reward in unconsumedRewards)
        {
            try {
                string[] rewardInfo = reward.Split(new string[] { ", " });
                string gameName = rewardInfo[0];
                int powerUpId = int.Parse(rewardInfo[1]);
                int consumptionCount = int.Parse(rewardInfo[2]);
                // Consumption is reported to the server first; local counts and the queue change
                // only in the success callback.
                rewardsService.ConsumeRewards(gameName, new Dictionary<Reward, int>() { { rewardsService.GetReward(powerUpId), consumptionCount } }, (response) =>
                {
                    // A missing id yields the default pair, value 0, so no local count is adjusted
                    // for rewards not owned.
                    int amountOwned = playerProfile.OwnedRewardIds.FirstOrDefault((pair) => pair.Key == powerUpId).Value;
                    if (amountOwned > 0)
                    {
                        Dictionary<int, int> ownedRewards = playerProfile.OwnedRewardIds.ToDictionary((pair) => pair.Key, (pair) => pair.Value);
                        // With 5 owned and 2 consumed, the stored count becomes 3; the value is
                        // not clamped at zero.
                        ownedRewards[powerUpId] = amountOwned - consumptionCount;
                        playerProfile.OwnedRewardIds = ownedRewards;
                    }
                    // The queue is reread from prefs inside the callback because other callbacks
                    // may already have removed their own entries.
                    List<string> stillUnconsumedRewards = PlayerPrefsX.GetStringArray(powerUpKey).ToList();
                    // The entry is rebuilt from parsed parts, so it matches only when the original
                    // text used the same ", " spacing and number format.
                    stillUnconsumedRewards.Remove(string.Format("{0}, {1}, {2}", gameName, powerUpId, consumptionCount));
                    PlayerPrefsX.SetStringArray(powerUpKey, stillUnconsumedRewards.ToArray());
                }, (error) =>
                {
                    Debug.LogErrorFormat("Power-up consumption error for {0}, {1}, {2}:\n{3}",
                        gameName, powerUpId, consumptionCount, error);
                });
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("Power-up consumption exception for {0}:\n{1}", reward,
                    exception);
            }
        }
        // This writes back the array read at the start, which can restore entries that a callback,
        // if already finished, had just removed.
        PlayerPrefsX.SetStringArray(powerUpKey, unconsumedRewards.ToArray());
    }

    /// <summary>
    /// Signs the player out and reloads the main menu scene.
    /// </summary>
    public void SignOutButtonPressed()
    {
        Button button = signOutButtonGameObject.GetComponent<Button>();
        Text text = signOutButtonGameObject.GetComponentInChildren<Text>();
        button.interactable = false;
        // Disabling the button first keeps repeated presses from starting the sign-out twice
        // before the scene reloads.
        text.text = "Signing out...";
        

        // clear any authentication
        StateStore.Remove("Bypass Authentication Menu");
        // Prefs are flushed before reloading so the removed authentication bypass persists.
        PlayerPrefs.Save();

        SceneManager.LoadScene("Main Menu");
    }

    /// <summary>
    /// Checks whether the user has a guest account; no stat is set.
    /// </summary>
    public void SetPlayOrUpsellStat()
    {
        if (playerProfile.IsGuestAccount)
        {
        }
    }

    /// <summary>
    /// Confirms that a report was sent by removing the report from the list
    /// of unsent reports.
    /// </summary>
    /// <param name="response">Response.</param>
    /// <param name="report">Report.</param>
    private void ConfirmReportSent(string response, GameReport report)
    {
        List<string> unsentReports = (PlayerPrefsX.GetStringArray("VL_UnsentGameReports", "|")).ToList();
        // Removal matches by the report's string form, so ToString must reproduce the stored text
        // exactly.
        unsentReports.Remove(report.ToString());
        PlayerPrefsX.SetStringArray("VL_UnsentGameReports", unsentReports.ToArray(), "|");
        PlayerPrefs.Save();
    }

    public Timer TransitionFromMenu(Action<float> transitioner, float seconds,
        IMenu previousMenu)
    {
        // On stop, this menu's children reappear, authentication bypass is cleared, music volume
        // restored, and the welcome text set.
        Timer timer = new Timer(this.time, seconds);
        timer.Stopped += (sender, e) =>
        {
            foreach (Transform child in this.transform)
            {
                child.gameObject.SetActive(true);
            }
            StateStore.Remove("Bypass Authentication Menu");
            time.GetComponent<AudioSource>().volume = playerProfile.MusicVolume; // Restore music volume.

            // Refresh profile rewards if needed.
            if (playerProfile.OwnedRewardIds.Count() == 0 ||
                playerProfile.EquippedRewardIds.Count() == 0)
            {
                personalizeMenu.RefreshProfileRewards();
            }

            // Set the welcome message on enter.
            gameNameText.text = string.Format("Welcome {0}!", playerProfile.GameName);
        };
        timer.Start();
        return timer;
    }

    private void OnTransitioningToMenu(MenuTransitionEventArgs e)
    {
        // Copy-free null check; with no subscribers raising the event would throw.
        if (TransitioningToMenu != null)
        {
            TransitioningToMenu(this, e);
        }
    }
}
