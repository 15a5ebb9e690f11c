using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The AuthenticationMenu class manages the sign-in screen. The introduction
/// sequence opens it once the branding has faded out. The player signs in
/// with a username and password checked by the game service, which answers
/// with the player's profile; the profile is stored in the PlayerProfile and
/// the main menu follows. A player who forgot the password can ask the game
/// service for a reminder e-mail.
/// </summary>
public class AuthenticationMenu : MonoBehaviour, IMenu {

    /// <summary>
    /// Events.
    /// </summary>
    public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

    /// <summary>
    /// The main menu is the next destination after signing in.
    /// </summary>
    public MainMenu mainMenu;

    /// <summary>
    /// The username typed by the player.
    /// </summary>
    [SerializeField]
    private InputField userNameField;

    /// <summary>
    /// The password typed by the player.
    /// </summary>
    [SerializeField]
    private InputField passwordField;

    /// <summary>
    /// Whether the profile and the credentials are kept on this device after
    /// quitting, to fill in this screen on the next start.
    /// </summary>
    [SerializeField]
    private Toggle rememberMeToggle;

    /// <summary>
    /// The sign in button; it calls SignInButtonPressed.
    /// </summary>
    [SerializeField]
    private Button signInButton;

    /// <summary>
    /// The password reminder button; it calls PasswordReminderButtonPressed.
    /// </summary>
    [SerializeField]
    private Button passwordReminderButton;

    /// <summary>
    /// Shows why signing in failed, or the game service's answer to a
    /// password reminder request.
    /// </summary>
    [SerializeField]
    private Text messageText;

    /// <summary>
    /// Bits that aren't directly managed by the inspector.
    /// </summary>
    private TimeProvider time;
    private GameService gameService;
    private PlayerProfile playerProfile;
    private MenuRingStack ringStack;

    /// <summary>
    /// Provider and ring-animation objects must exist in the scene with those tags, as for the
    /// other menus.
    /// </summary>
    void Awake()
    {
        GameObject provider = GameObject.FindWithTag("Provider");
        time = provider.GetComponent<TimeProvider>();
        gameService = provider.GetComponent<GameService>();
        playerProfile = provider.GetComponent<PlayerProfile>();
        ringStack = GameObject.FindWithTag("RingAnimation").GetComponent<MenuRingStack>();

        // Handler to disable menu display area.
        TransitioningToMenu += (sender, e) =>
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        };

        // Disable all children on load, restore on transition.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the sign-in screen after the usual 0.1 s transition, with no previous menu: the
    /// introduction sequence opens it when its animation ends.
    /// </summary>
    public Timer TransitionFromMenu()
    {
        return TransitionFromMenu(null, 0.1f, null);
    }

    public Timer TransitionFromMenu(Action<float> transitioner, float seconds,
        IMenu previousMenu)
    {
        // On stop, this menu's children reappear with an empty message and, when the player chose
        // to be remembered on this device, the form filled in with the stored credentials.
        Timer timer = new Timer(this.time, seconds);
        timer.Stopped += (sender, e) =>
        {
            foreach (Transform child in this.transform)
            {
                child.gameObject.SetActive(true);
            }
            messageText.text = string.Empty;
            signInButton.interactable = true;
            passwordReminderButton.interactable = true;

            rememberMeToggle.isOn = playerProfile.RememberMeOnThisDevice;
            if (rememberMeToggle.isOn)
            {
                userNameField.text = playerProfile.LastAuthenticatedUserName;
                passwordField.text = playerProfile.LastAuthenticatedPassword;
            }
        };
        timer.Start();
        return timer;
    }

    /// <summary>
    /// Asks the game service to check the typed credentials. On success the profile is stored and
    /// the main menu opens; on failure the service's reason is shown and the form stays.
    /// </summary>
    public void SignInButtonPressed()
    {
        string userName = userNameField.text;
        string password = passwordField.text;
        if (userName == string.Empty || password == string.Empty)
        {
            messageText.text = "Please enter your username and password.";
            return;
        }

        // Disabling the buttons keeps repeated presses from sending the request twice.
        signInButton.interactable = false;
        passwordReminderButton.interactable = false;
        messageText.text = "Signing in...";

        gameService.RequestUserAuthentication(userName, password, true,
            (response) =>
            {
                SignIn(response, userName, password);
            },
            (error) =>
            {
                // Only the service's reason is shown and logged: the full error holds the request,
                // password included.
                messageText.text = ServiceMessage(error);
                Debug.LogWarning("Sign in failed: " + messageText.text);
                signInButton.interactable = true;
                passwordReminderButton.interactable = true;
            });
    }

    /// <summary>
    /// Asks the game service to e-mail a password reminder to the player of the typed username,
    /// and shows its answer.
    /// </summary>
    public void PasswordReminderButtonPressed()
    {
        string userName = userNameField.text;
        if (userName == string.Empty)
        {
            messageText.text = "Please enter your username to be sent a password reminder.";
            return;
        }

        passwordReminderButton.interactable = false;
        messageText.text = "Sending a password reminder...";

        gameService.RequestPasswordReminderEmail(userName,
            (response) =>
            {
                messageText.text = ServiceMessage(response);
                passwordReminderButton.interactable = true;
            },
            (error) =>
            {
                messageText.text = ServiceMessage(error);
                Debug.LogWarning("Password reminder failed: " + messageText.text);
                passwordReminderButton.interactable = true;
            });
    }

    /// <summary>
    /// Stores the profile of a successful sign-in, e.g.
    /// "o=@|ProfileId|1001|ProfileTypeId|2|UserName|ada|FirstName|Ada|...|TokenBalance|500",
    /// then moves on to the main menu, which welcomes the player by game name.
    /// </summary>
    private void SignIn(string response, string userName, string password)
    {
        Dictionary<string, string> profile = ParseProfile(response);
        int profileId;
        if (!profile.ContainsKey("ProfileId") || !int.TryParse(profile["ProfileId"], out profileId))
        {
            messageText.text = "The game service sent no profile. Please try again.";
            Debug.LogWarning("Sign in answer without a profile: " + response);
            signInButton.interactable = true;
            passwordReminderButton.interactable = true;
            return;
        }

        // The id goes first: every per-profile key written below is suffixed with it.
        playerProfile.AuthenticatedProfileId = profileId;
        playerProfile.ProfileId = profileId;
        playerProfile.ProfileTypeId = IntField(profile, "ProfileTypeId");
        playerProfile.FirstName = StringField(profile, "FirstName");
        playerProfile.LastName = StringField(profile, "LastName");
        playerProfile.EmailAddress = StringField(profile, "EmailAddress");
        playerProfile.GameName = StringField(profile, "GameName");
        playerProfile.Gender = StringField(profile, "Gender");
        playerProfile.Grade = IntField(profile, "Grade");
        playerProfile.TokenBalance = IntField(profile, "TokenBalance");

        // The credentials are kept for the session (the profile editor checks the old password
        // against them); quitting deletes them unless the player is remembered on this device.
        playerProfile.RememberMeOnThisDevice = rememberMeToggle.isOn;
        playerProfile.LastAuthenticatedUserName = profile.ContainsKey("UserName") ? profile["UserName"] : userName;
        playerProfile.LastAuthenticatedPassword = password;
        PlayerPrefs.Save();

        passwordField.text = string.Empty;
        Timer timer = mainMenu.TransitionFromMenu(null, 0.1f, this);
        OnTransitioningToMenu(new MenuTransitionEventArgs(mainMenu, timer));
        ringStack.StackRing(mainMenu.ringColor, mainMenu.glowColor);
    }

    /// <summary>
    /// Reads the key/value pairs that follow "o=@" in the game service's answer.
    /// </summary>
    private static Dictionary<string, string> ParseProfile(string response)
    {
        Dictionary<string, string> profile = new Dictionary<string, string>();
        string[] parts = response.Trim().Split('|');
        for (int i = 1; i + 1 < parts.Length; i += 2)
        {
            profile[parts[i]] = parts[i + 1];
        }
        return profile;
    }

    private static string StringField(Dictionary<string, string> profile, string key)
    {
        string value;
        return profile.TryGetValue(key, out value) ? value : string.Empty;
    }

    private static int IntField(Dictionary<string, string> profile, string key)
    {
        int value;
        return int.TryParse(StringField(profile, key), out value) ? value : 0;
    }

    /// <summary>
    /// The words meant for the player in a game service answer: the message of an error
    /// ("o=$|code|message", which the GameService error text ends with as its response), the
    /// fields of a success ("o=@|..."), or else the first line of a transport error.
    /// </summary>
    private static string ServiceMessage(string text)
    {
        const string responseLabel = "[Response] ";
        int responseIndex = text.LastIndexOf(responseLabel, StringComparison.Ordinal);
        if (responseIndex >= 0)
        {
            text = text.Substring(responseIndex + responseLabel.Length);
        }
        string[] parts = text.Trim().Split('|');
        if (parts[0] == "o=$" && parts.Length >= 3)
        {
            return parts[2];
        }
        if (parts[0] == "o=@")
        {
            return string.Join(" ", parts, 1, parts.Length - 1);
        }
        return text.Trim().Split('\n')[0];
    }

    private void OnTransitioningToMenu(MenuTransitionEventArgs e)
    {
        if (TransitioningToMenu != null)
        {
            TransitioningToMenu(this, e);
        }
    }
}
