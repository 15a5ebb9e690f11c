using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RoomResultsMenu : MonoBehaviour, IMenu
{
    public Texture2D ringColor;
    public Color glowColor;
    public GameObject gameroomsPanelGameObject;
    public GameObject noInternetConnectionText;
    public Button createNewGameRoomButton;
    public Sprite cautionIcon;
    public Sprite noteIcon;
    public Sprite stopIcon;

    [SerializeField]
    private GameObject gameroomResultsPanelGameObject;
    [SerializeField]
    private InputField filterInputField;
    [SerializeField]
    private Text resultsLabelText;
    [SerializeField]
    private GameObject gameroomButtonPrefab;
    [SerializeField]
    private GameObject joinServerDialogPanelGameObject;
    [SerializeField]
    private Text directConnectHeadingText;
    [SerializeField]
    private InputField ipAddressField;
    [SerializeField]
    private InputField portField;
    [SerializeField]
    private Text serverPasswordHeadlineLabel;
    [SerializeField]
    private Text serverPasswordExplanationLabel;
    [SerializeField]
    private InputField serverPasswordField;
    [SerializeField]
    private GameObject serverTeamPickerPanel;
    [SerializeField]
    private Text serverTeamHeadlineLabel;
    [SerializeField]
    private Text serverTeamExplanationLabel;
    [SerializeField]
    private Button joinServerConnectButton;
    [SerializeField]
    private Button joinServerCancelButton;
    [SerializeField]
    private SphereCollider backButtonCollider;
    [SerializeField]
    private GameObject[] gameObjectsToDeactivateOnLoad;
    
    private ModalPanel modalPanel;

    private int preferredTeamColor;
    private TimeProvider time;
    private GameService gameService;
    private FullScreenManager fullScreenManager;

    private Timer pollTimer;
    private Timer progressUITimer;

    private List<GameRoom> gameRoomResults;
    private int serverCount;
    private bool resultsIn = true;
    private float offscreenVerticalPosition;

    private Dictionary<GameRoom, GameroomButton> buttonsByGameRoom;
    private PlayerProfile playerProfile;

    private bool selectedRoomIsPasswordProtected;
    private bool selectedRoomIsTeamGame = true;
    private bool directConnectingToSelectedRoom;
    private bool watchKeyStrokes;

    private bool ipAddressFieldFocused;
    private bool portFieldFocused;
    private bool serverPasswordFieldFocused;

    [HideInInspector]
    public static bool requestRooms = true;
    
    private static readonly string[] TeamColors = new[] { "Blue", "Red", "Green", "Yellow" };

  public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;

    void Awake()
    {
        modalPanel = ModalPanel.Instance();
        GameObject provider = GameObject.FindWithTag("Provider");
        playerProfile = provider.GetComponent<PlayerProfile>();
        time = provider.GetComponent<TimeProvider>();
        pollTimer = new Timer(time, 1);
        pollTimer.Stopped += (sender, e) =>
        {
            if (requestRooms)
            {
                RequestGameServerList();
                // Start the timer again immediately.
                pollTimer.StartOver();
            }
        };
        progressUITimer = new Timer(time, 0.5f);
        progressUITimer.Stopped += (sender, e) =>
        {
            if (!resultsIn)
            {
                resultsLabelText.text = resultsLabelText.text + ".";
                progressUITimer.StartOver();
            }
        };
        fullScreenManager = time.GetComponent<FullScreenManager>();
        gameService = provider.GetComponent<GameService>();
        gameroomsPanelGameObject.SetActive(true);
        gameRoomResults = new List<GameRoom>();
        buttonsByGameRoom = new Dictionary<GameRoom, GameroomButton>();
        // Hide all of this menu until it's asked to show.
        gameObject.SetActive(false);
        gameroomsPanelGameObject.SetActive(false);
        time.StartCoroutine(CheckInternetConnection());

#if !UNITY_TVOS
    if (Application.platform == RuntimePlatform.IPhonePlayer)
    {
      portField.keyboardType = TouchScreenKeyboardType.NumbersAndPunctuation;
    }
    else
    {
      portField.keyboardType = TouchScreenKeyboardType.NumbersAndPunctuation;
    }
#endif
    }

    private IEnumerator CheckInternetConnection()
    {
        yield return new WaitForSeconds(0.5f);
        gameService.TestConnection(isConnected =>
        {
            if (!isConnected)
            {
                if (createNewGameRoomButton.interactable)
                {
                    createNewGameRoomButton.interactable = false;
                }
                noInternetConnectionText.SetActive(true);
                // Start up another co-routine to check the internet connection every second.
                time.StartCoroutine(CheckInternetConnection());
            }
            else
            {
                if (!createNewGameRoomButton.interactable)
                {
                    createNewGameRoomButton.interactable = true;
                }
                noInternetConnectionText.SetActive(false);
                // Stop checking the internet connection.
            }
        });
    }

    void Start()
    {
        // At point resolution the VLS should send the IP address needed to direct connect.
        // Set the below variable to make the GUI for direct connecting visible.
        if (playerProfile.ProfileTypeId == 3)
        {
            playerProfile.EnableDirectConnect = true;
        }
        else
        {
            playerProfile.EnableDirectConnect = false;
        }
        playerProfile.EnableDirectConnect = true;
        RequestGameServerList();
    }
    
    void Update()
    {
        if (watchKeyStrokes)
        {
            if (Input.GetKeyUp(KeyCode.Tab) && ipAddressField != null && portField != null && serverPasswordField != null)
            {
                if (ipAddressFieldFocused && portField.IsInteractable())
                {
                    portField.Select();
                    ipAddressFieldFocused = false;
                    portFieldFocused = true;
                }
                else if (portFieldFocused && serverPasswordField.IsInteractable())
                {
                    serverPasswordField.Select();
                    portFieldFocused = false;
                    serverPasswordFieldFocused = true;
                }
                else if (serverPasswordFieldFocused && ipAddressField.IsInteractable())
                {
                    ipAddressField.Select();
                    serverPasswordFieldFocused = false;
                    ipAddressFieldFocused = true;
                }
                else if (ipAddressField.IsInteractable())
                {
                    ipAddressField.Select();
                    ipAddressFieldFocused = true;
                }
                else if (serverPasswordField.IsInteractable())
                {
                    serverPasswordField.Select();
                    serverPasswordFieldFocused = true;
                }
                else
                {
                    filterInputField.Select();
                }
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                joinServerConnectButton.onClick.Invoke();
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                joinServerCancelButton.onClick.Invoke();
            }
        }
    }
    
    private void RequestGameServerList()
    {
        resultsIn = false;
        gameService.RequestGameServers(playerProfile.GameName, VelocityClient.Version, (matchCount, matches) =>
        {
            if (requestRooms)
            {
                resultsIn = true;
                resultsLabelText.text = string.Empty;
                ReprocessGameServerList(new List<GameRoom>(matches));
            }
        }, errorMessage =>
        {
            Debug.LogErrorFormat("Failed to retrieve game servers for player {0}.\n[Error] {1}",
                playerProfile.GameName, errorMessage);
        });
    }

    private void ReprocessGameServerList(List<GameRoom> newResults)
    {
        // Filter results so we only see results that match our filter string.
        newResults = FilterResults(newResults);
        if (gameRoomResults.Count > 0 || newResults.Count > 0)
        {
            // Determine what each room's status is (expired/new/updated)
            var statusedIDs = new Dictionary<int, GameRoomResultStatus>();
            foreach (var result in gameRoomResults)
            {
                statusedIDs.Add(result.gameRoomId, newResults.FindAll(room => result.gameRoomId == room.gameRoomId).Count > 0 ? GameRoomResultStatus.Extant : GameRoomResultStatus.Expired);
            }
            foreach (var room in newResults)
            {
                if (!statusedIDs.ContainsKey(room.gameRoomId))
                {
                    statusedIDs.Add(room.gameRoomId, GameRoomResultStatus.New);
                }
            }

            // Now that we know the status of the room, add new rooms that are visible, update extant rooms, remove expired rooms.

            foreach (var statusedID in statusedIDs)
            {
                switch (statusedID.Value)
                {
                    case GameRoomResultStatus.New:
                        var newRoom = newResults.Find(r => r.gameRoomId == statusedID.Key);
                        var newGameroomButtonGameObject = Instantiate(gameroomButtonPrefab);
                        newGameroomButtonGameObject.transform.SetParent(gameroomResultsPanelGameObject.transform, false);
                        var newGameroomButtonComponent = newGameroomButtonGameObject.GetComponent<GameroomButton>();
                        newGameroomButtonComponent.gameRoom = newRoom;
                        newGameroomButtonComponent.roomNameText.text = newRoom.roomName;
                        
                        if(newRoom.clientNames != string.Empty)
                        {
                            newGameroomButtonComponent.playerListPanelGameObject.SetActive(true);
                        }
                        
                        newGameroomButtonComponent.playerListText.text = newRoom.clientNames;
                        newGameroomButtonComponent.SetProtectedState(newRoom.passwordProtected);
                        newGameroomButtonGameObject.SetActive(true);
                        buttonsByGameRoom.Add(newRoom, newGameroomButtonComponent);
                        break;
                    case GameRoomResultStatus.Extant:
                        // Update the data for a game room button which is already on the list.
                        var extantRoom = gameRoomResults.Find(r => r.gameRoomId == statusedID.Key);
                        var existingGameroomButtonComponent = buttonsByGameRoom[extantRoom];
                        buttonsByGameRoom.Remove(extantRoom);

                        var updatedRoom = newResults.Find(r => r.gameRoomId == statusedID.Key);
                        existingGameroomButtonComponent.gameRoom = updatedRoom;
                        existingGameroomButtonComponent.playerListPanelGameObject.SetActive(updatedRoom.clientNames != string.Empty);
                        existingGameroomButtonComponent.playerListText.text = updatedRoom.clientNames;
                        existingGameroomButtonComponent.SetProtectedState(updatedRoom.passwordProtected);
                        existingGameroomButtonComponent.GetComponent<Button>().interactable = true;
                        buttonsByGameRoom.Add(updatedRoom, existingGameroomButtonComponent);
                        break;
                    case GameRoomResultStatus.Expired:
                        var expiredRoom = gameRoomResults.Find(r => r.gameRoomId == statusedID.Key);
                        var gameroomButtonToDestroy = buttonsByGameRoom[expiredRoom];
                        buttonsByGameRoom.Remove(expiredRoom);
                        Destroy(gameroomButtonToDestroy.gameObject);
                        break;
                    default:
                        break;
                }
            }
            // Set current game room results.
            gameRoomResults = newResults;
        }

        if (gameRoomResults.Count == 0)
        {
            resultsLabelText.text = "No rooms available.";
        }
        else if (gameRoomResults.Count == 1)
        {
            resultsLabelText.text = "1 room available.";
        }
        else
        {
            resultsLabelText.text = string.Format("{0} rooms available.", gameRoomResults.Count);
        }
    }

    public void FilterResults()
    {
        ReprocessGameServerList(gameRoomResults);
    }

    private List<GameRoom> FilterResults(List<GameRoom> results)
    {
        var filterStr = filterInputField.text;
        var filteredResults = new Dictionary<GameRoom, int>();
        
        foreach (var gameRoom in results)
        {
            if (filteredResults.ContainsKey(gameRoom))
            {
                // this shouldn't happen, but we have an ID type collision of some sort
                continue;
            }
            
            var isFull = gameRoom.playerCount == gameRoom.maxPlayers || gameRoom.status == GameRoomStatus.InProgress;
            if(isFull && !gameRoom.clientNames.Contains(playerProfile.GameName))
            {
                // Bail, because this room is full and the player isn't already in it.
            }
            else if (string.IsNullOrEmpty(filterStr))
            {
                filteredResults.Add(gameRoom, 1);
            }
            else
            {
                var compare = 0;
                foreach (var filter in filterStr.Split(StringSplitOptions.RemoveEmptyEntries))
                {
                    // Does the room name or any of the player names contain any of the filter words?
                    if (gameRoom.roomName.IndexOf(filter,  StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        compare++;
                    }

                    if (gameRoom.clientNames.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        compare++;
                    }
                }

                filteredResults.Add(gameRoom, compare);
            }
        }

        var convertedResults = new List<GameRoom>(filteredResults.Where(pair => pair.Value > 0).Select(pair => pair.Key));
        return convertedResults;
    }

    public void DismissJoinServerDialogPanel()
    {
        // A cancelled direct connect leaves no direct connect for the next room joined.
        directConnectingToSelectedRoom = false;
        watchKeyStrokes = false;
        joinServerDialogPanelGameObject.SetActive(false);
        directConnectHeadingText.gameObject.SetActive(false);
        ipAddressField.gameObject.SetActive(false);
        portField.gameObject.SetActive(false);
        serverPasswordHeadlineLabel.gameObject.SetActive(false);
        serverPasswordExplanationLabel.gameObject.SetActive(false);
        serverPasswordField.gameObject.SetActive(false);
        serverTeamHeadlineLabel.gameObject.SetActive(false);
        serverTeamExplanationLabel.gameObject.SetActive(false);
        serverTeamPickerPanel.SetActive(false);
        backButtonCollider.enabled = true;
        requestRooms = true;
        RequestGameServerList();
        pollTimer.Start();
    }

    public void ErrorDialogDefaultButtonPressed()
    {
        backButtonCollider.enabled = true;
        if (modalPanel.defaultButtonCaptionText.text == "Update")
        {
            modalPanel.Dismiss();
            Application.OpenURL(gameService.StoreUrl);
        }
        else if (modalPanel.defaultButtonCaptionText.text == "Re-enter password")
        {
            modalPanel.Dismiss();
            DisplayJoinServerDialog(false, true, selectedRoomIsTeamGame);
        }
        else
        {
            modalPanel.Dismiss();
        }
    }

    public void ErrorDialogCancelButtonPressed()
    {
        modalPanel.Dismiss();
        backButtonCollider.enabled = true;
    }

    public void DisplayDirectConnectDialog()
    {
        if (playerProfile.EnableDirectConnect)
        {
            DisplayJoinServerDialog(true, true, true);
        }
    }

    public void PasswordFieldValueChanged()
    {
        joinServerConnectButton.interactable = selectedRoomIsPasswordProtected && serverPasswordField.text == string.Empty ? false : true;
    }

    public void DisplayJoinServerDialog(bool directConnect, bool passwordProtected, bool teamGame)
    {
        // Store password protectedness for join server connect button's intermittent action needs.
        selectedRoomIsPasswordProtected = passwordProtected;
        selectedRoomIsTeamGame = teamGame;
        directConnectingToSelectedRoom = directConnect;
        requestRooms = false;

        backButtonCollider.enabled = false;
        if (directConnect)
        {
            directConnectHeadingText.gameObject.SetActive(true);
            ipAddressField.text = StateStore.Get("Join Host", "127.0.0.1");
            ipAddressField.gameObject.SetActive(true);
            ipAddressField.interactable = true;
            portField.text = StateStore.Get("Join Port", 28005).ToString();
            portField.gameObject.SetActive(true);
            portField.interactable = true;
            StartCoroutine(SelectInputField(ipAddressField));
            ipAddressFieldFocused = true;

        }
        else
        {
            directConnectHeadingText.gameObject.SetActive(false);
            ipAddressField.text = string.Empty;
            ipAddressField.gameObject.SetActive(false);
            ipAddressField.interactable = false;
            portField.text = string.Empty;
            portField.gameObject.SetActive(false);
            portField.interactable = false;
        }
        if (passwordProtected)
        {
            if (directConnect)
            {
                serverPasswordHeadlineLabel.gameObject.SetActive(false);
                serverPasswordExplanationLabel.text = "If this gameroom is password protected, enter its password below.";
                serverPasswordExplanationLabel.gameObject.SetActive(true);
            }
            else
            {
                serverPasswordHeadlineLabel.text = "Gameroom is password protected.";
                serverPasswordHeadlineLabel.gameObject.SetActive(true);
                serverPasswordExplanationLabel.text = "If you know this gameroom's password, enter it below.";
                serverPasswordExplanationLabel.gameObject.SetActive(true);
            }
            serverPasswordField.enabled = true;
            serverPasswordField.gameObject.SetActive(true);
            if (!ipAddressFieldFocused)
            {
                StartCoroutine(SelectInputField(serverPasswordField));
                serverPasswordFieldFocused = true;
            }
        }
        else
        {
            serverPasswordHeadlineLabel.gameObject.SetActive(false);
            serverPasswordExplanationLabel.gameObject.SetActive(false);
            serverPasswordField.gameObject.SetActive(false);
        }

        if (teamGame)
        {
            if (directConnect)
            {
                serverTeamHeadlineLabel.gameObject.SetActive(false);
                serverTeamExplanationLabel.text = "Select your team color preference below."; 
                serverTeamExplanationLabel.gameObject.SetActive(true);
            }
            else
            {
                serverTeamHeadlineLabel.text = "This is a team game.";
                serverTeamExplanationLabel.text = "Please select your preferred team color.";
                serverTeamHeadlineLabel.gameObject.SetActive(true);
                serverTeamExplanationLabel.gameObject.SetActive(true);
            }
            serverTeamPickerPanel.SetActive(true);
        }
        else
        {
            serverTeamHeadlineLabel.gameObject.SetActive(false);
            serverTeamExplanationLabel.gameObject.SetActive(false);
            serverTeamPickerPanel.SetActive(false);
        }

        joinServerCancelButton.interactable = true;
        joinServerConnectButton.interactable = true;
        joinServerDialogPanelGameObject.SetActive(true);
        watchKeyStrokes = true;
    }

    public void JoinSelectedRoom()
    {
        if (directConnectingToSelectedRoom)
        {
            joinServerCancelButton.interactable = false;
            joinServerConnectButton.interactable = false;
            serverPasswordHeadlineLabel.gameObject.SetActive(false);
            serverPasswordExplanationLabel.text = "If this gameroom is password protected, enter its password below."; 
            serverPasswordExplanationLabel.gameObject.SetActive(true);
            serverTeamHeadlineLabel.gameObject.SetActive(false);
            serverTeamExplanationLabel.text = "Select your team color preference below."; 
            serverTeamExplanationLabel.gameObject.SetActive(true);

            if (ipAddressField.text != StateStore.Get("Join Host", string.Empty))
            {
                StateStore.Set("Join Host", ipAddressField.text);
            }

            int port;
            if (!int.TryParse(portField.text, out port))
            {
                // No port to join: the dialog stays open for the player to correct it.
                joinServerCancelButton.interactable = true;
                joinServerConnectButton.interactable = true;
                return;
            }
            if (port != StateStore.Get("Join Port", 28005))
            {
                StateStore.Set("Join Port", port);
            }

            if (selectedRoomIsTeamGame)
            {
                var toggles = serverTeamPickerPanel.GetComponentsInChildren<Toggle>();
                foreach (var toggle in toggles)
                {
                    if (toggle.isOn)
                    {
                        preferredTeamColor = int.Parse(toggle.gameObject.name);
                        StateStore.Set("Join Team", preferredTeamColor == 0 ? string.Empty : TeamColors[preferredTeamColor - 1]);
                    }
                }
            }

            joinServerConnectButton.GetComponentInChildren<Text>().text = string.Format("Joining {0}",  StateStore.Get("Join Host", string.Empty));
        }
        else
        {
            if (selectedRoomIsPasswordProtected)
            {
                serverPasswordHeadlineLabel.text = "Joining gameroom, please wait...";
                serverPasswordExplanationLabel.text = string.Empty; 
                serverPasswordField.enabled = false;
                joinServerCancelButton.interactable = false;
                joinServerConnectButton.interactable = false;
                StateStore.Set("Join Password", serverPasswordField.text);
            }
            else
            {
                StateStore.Remove("Join Password");
            }

            if (selectedRoomIsTeamGame)
            {
                var toggles = serverTeamPickerPanel.GetComponentsInChildren<Toggle>();
                foreach (var toggle in toggles)
                {
                    if (toggle.isOn)
                    {
                        preferredTeamColor = int.Parse(toggle.gameObject.name);
                        StateStore.Set("Join Team", preferredTeamColor == 0 ? string.Empty : TeamColors[preferredTeamColor - 1]);
                    }
                }

                serverTeamHeadlineLabel.gameObject.SetActive(true);
                serverTeamExplanationLabel.gameObject.SetActive(true);
                serverTeamPickerPanel.SetActive(true);
                if (selectedRoomIsPasswordProtected)
                {
                    serverTeamHeadlineLabel.text = "This is a team game.";
                    serverTeamExplanationLabel.text = "Please select your preferred team color.";
                }
                else
                {
                    serverTeamHeadlineLabel.text = "Joining gameroom, please wait...";
                    serverTeamExplanationLabel.text = string.Empty;
                    joinServerCancelButton.interactable = false;
                    joinServerConnectButton.interactable = false;
                }
            }
            else
            {
                serverTeamHeadlineLabel.text = "This is a team game.";
                serverTeamExplanationLabel.text = "Please select your preferred team color.";
                serverTeamHeadlineLabel.gameObject.SetActive(false);
                serverTeamExplanationLabel.gameObject.SetActive(false);
                serverTeamPickerPanel.SetActive(false);
            }
        }
        
        if (serverPasswordField.text == string.Empty)
        {
            StateStore.Remove("Join Password");
        }
        else
        {
            StateStore.Set("Join Password", serverPasswordField.text);
        }

        var suit = playerProfile.Suit.Split(new[] { '_' });

        PlayerPrefs.SetString("VL_ConnectWithModelName", suit[1]);
        PlayerPrefs.SetString("VL_ConnectWithSkinName", suit[2]);
        PlayerPrefs.SetString("VL_ConnectWithPortraitName", playerProfile.Portrait);
        PlayerPrefs.SetString("VL_ConnectWithGameName", playerProfile.GameName);

        backButtonCollider.enabled = true;
        StartCoroutine(LoadSceneAsync("Space Arena Client"));
    }

  private IEnumerator SelectInputField(InputField inputField)
  {
        yield return null;
        if (inputField.IsInteractable())
        {
            inputField.Select();
        }
    }

    private IEnumerator LoadSceneAsync(string sceneName)
    {
        requestRooms = false;
        foreach (var gameObject in gameObjectsToDeactivateOnLoad)
        {
            gameObject.SetActive(false);
        }
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
        yield return async;
    }

    public void JoinSelectedRoom(bool passwordProtected, bool teamGame)
    {
        selectedRoomIsPasswordProtected = passwordProtected;
        selectedRoomIsTeamGame = teamGame;
        JoinSelectedRoom();
    }

    public Timer TransitionFromMenu(Action<float> transitioner, float seconds, IMenu previousMenu)
    {
        var timer = new Timer(time, seconds);
        timer.Stopped += (sender, e) =>
        {
            // Let's make the gameroomsPanel pretty.
            var gameroomsPanelRectTransform =
                gameroomsPanelGameObject.GetComponent<RectTransform>();

            gameroomsPanelRectTransform.sizeDelta = new Vector2((Screen.width - (Screen.height/2.5f)) / gameroomsPanelGameObject.GetComponentInParent<Canvas>().scaleFactor, gameroomsPanelRectTransform.sizeDelta.y);

            // Show the full UI foor room results now that the transition is totally complete.
            gameObject.SetActive(true);
            gameroomsPanelGameObject.SetActive(true);
            time.StartCoroutine(CheckInternetConnection());

            requestRooms = true;
            RequestGameServerList();
            pollTimer.Start();

            fullScreenManager.AllowAspectRatioChange = false;
        };
        timer.Start();
        return timer;
    }

    public void TransitionTo(IMenu menu, Timer timer)
    {
        OnTransitioningToMenu(new MenuTransitionEventArgs(menu, timer));

        // Deactivate all UI for room results when transitioning away.
        requestRooms = false;
        gameObject.SetActive(false);
        gameroomsPanelGameObject.SetActive(false);
        fullScreenManager.AllowAspectRatioChange = true;
    }

  private void OnTransitioningToMenu(MenuTransitionEventArgs e)
  {
    if (TransitioningToMenu != null)
    {
      TransitioningToMenu(this, e);
    }
  }

    enum GameRoomResultStatus
    {
        New = 0,
        Extant,
        Expired
    }
}
