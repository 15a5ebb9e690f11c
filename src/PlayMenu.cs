using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayMenu : MonoBehaviour, IMenu {

	#region Public Variables

	public ColliderButton backButton;
	public MainMenu backMenu;
	public StarButton searchButton;
	public RoomResultsMenu searchMenu;
	public Texture2D ringColor;
	public Color glowColor;
	public GameObject playPanel;

	#endregion  // Public Variables



	#region Private Serialized Variables

	[SerializeField] private Button playNowButton;
    [SerializeField] private Text playNowButtonText;
    [SerializeField] private Text roomResultsMenuCreateNewGameRoomButtonText;

	[SerializeField] private GameObject[] gameObjectsToDeactivateOnLoad;

	#endregion  // Private Serialized Variables



	#region Private Variables

	private TimeProvider time;
	private GameService gameService;
	private MenuRingStack ringStack;

	private EventHandler searchProgression;
	private EventHandler searchRegression;

    private PlayerProfile playerProfile;

    private bool instanceNotAvailableReturned = false;
    private bool joinRoomWhenInstanceReady = false;

	#endregion  // Private Variables

	public event EventHandler<MenuTransitionEventArgs> TransitioningToMenu;



	#region MonoBehaviour Messages

	private void Awake () {
		GameObject provider = GameObject.FindWithTag("Provider");
		time = provider.GetComponent<TimeProvider>();
		gameService = provider.GetComponent<GameService>();
        playerProfile = provider.GetComponent<PlayerProfile>();

		ringStack = GameObject.FindWithTag("RingAnimation").GetComponent<MenuRingStack>();

        // Hide all the children of this Menu automatically when the menu starts to transition to another one.
        TransitioningToMenu += (object sender, MenuTransitionEventArgs e) =>
        {
            // This hides the children for every transition, including moves to the back menu and
            // the search menu. TransitionFromMenu shows them again when this menu comes back.
            foreach (Transform child in this.transform)
            {
                child.gameObject.SetActive(false);
            }
            // Also, hide playPanel too because it is not a child of this Menu.
            playPanel.SetActive(false);
        };

		if (backButton != null && backMenu != null) {
			// Transition to main menu when back button is pressed.
			backButton.Released += (object sender, EventArgs e) => {
                joinRoomWhenInstanceReady = false;

                // Any pending create or retry is cancelled before leaving, so a late server reply
                // cannot load a scene from the main menu.
                ringStack.ZoomRing(false);

				Timer t = backMenu.TransitionFromMenu(null, 0.1f, this);
				OnTransitioningToMenu(new MenuTransitionEventArgs(backMenu, t));
			};
		} else {
			Debug.LogWarning(string.Format(
				"The {0} and/or menu are unassigned in the {1} component of {2}", "back button", "MainMenu", this.name
			));
		}

		if (searchButton != null && searchMenu != null) {
			// Create the event handlers, and then assign one.
			searchProgression = (object sender, EventArgs e) => {
				// Ask for the next menu in the game progression to transition to this one and give it the transition options.
				Timer t = searchMenu.TransitionFromMenu(null, 0.1f, this);
				OnTransitioningToMenu(new MenuTransitionEventArgs(searchMenu, t));

                searchButton.gameObject.SetActive(true);

                ringStack.ZoomRing(false);
                ringStack.SlideLeft(searchMenu.ringColor, searchMenu.glowColor, searchButton);

				// The search button switches between its two handlers. Exactly one is subscribed
				// at a time, so each press alternates between going to the search menu and coming
				// back.
				searchButton.Pressed -= searchProgression;
				searchButton.Pressed += searchRegression;

                joinRoomWhenInstanceReady = false;
            };

			// Create the event handlers, and then assign one.
			searchRegression = (object sender, EventArgs e) => {
				// Ask the previous menu in the game progression to transition foward to this menu and give it the transition options.
				Timer t = TransitionFromMenu(null, 0.1f, searchMenu);
				// The search menu is told to move to itself, with the timer from this menu's own
				// transition back in.
				searchMenu.TransitionTo(searchMenu, t);

                ringStack.ZoomRing(true);
                ringStack.SlideCenter(ringColor, glowColor);

				searchButton.Pressed -= searchRegression;
				searchButton.Pressed += searchProgression;

                joinRoomWhenInstanceReady = false;
            };

			searchButton.Pressed += searchProgression;
		} else {
			Debug.LogWarning(string.Format(
				"The {0} and/or menu are unassigned in the {1} component of {2}", "search button", "MainMenu", this.name
			));
		}

        // The anticipated load starts as "Light" and stays that way until a creation attempt hits
        // heavy demand.
        PlayerPrefs.SetString("VL_LoadAnticipated", "Light");

        // Avoid visiblility odditiies in the scene hierarchy.
        foreach (Transform child in this.transform)
        {
            child.gameObject.SetActive(false);
        }
	}

	#endregion  // MonoBehaviour Messages



    public void PlayNow()
    {
        RequestGameServerList();
        // The button is disabled until a transition into this menu turns it back on. A failed list
        // request leaves it disabled and only logs the error.
        playNowButton.interactable = false;
    }

    private void RequestGameServerList()
    {
        playNowButtonText.text = "Getting available gamerooms...";

        // Try to find an open game room to join.
        gameService.RequestGameServers(playerProfile.GameName, VelocityClient.Version,
            ProcessGameServerList,
			(string errorMessage)	=>
			{
				Debug.LogErrorFormat("Failed to retrieve game servers for player {0}.\n[Error] {1}", playerProfile.GameName, errorMessage);
			});
    }

    private void ProcessGameServerList(string serverList)
    {
        // Parse the results.
        string[] responseParts = serverList.Split('|');
        int count = 0;

        // Find the first or create a new game room.
        if (responseParts[0] == "o=@")
        {
            // Get the number of game server reflections from the server.
            int.TryParse(responseParts[1], out count);

            // Deal with the various server list outcomes.
            if (count == 0)
            {
                // Immediately create a new game room if we did not receive any game server reflections from the game coordinator.
                string gameRoomName = playerProfile.GameName + "'s room";
                string missionName = "Space Arena";
                int duration = 2;
                string password = "-1";
                int adminStartOverride = 0;
                System.Version clientVersion = VelocityClient.Version;
                int maxPlayers = 16;
                int playerThreshold = 30;
                string referenceName = gameService.ServiceReferenceName;
                string teamMode = "free";
                int worldId = -1;
                int packId = -1;
                int topicId = -1;
                int[] skillIds = new int[]{-1};

                if (instanceNotAvailableReturned == false)
                {
                    playNowButtonText.text = "No available rooms. Creating one...";
                }
                // This flag is set before the request goes out, and the response handlers check
                // it. Pressing back, moving to search, or finishing a transition clears it, so a
                // late server reply cannot start a join or a retry once the player has left this
                // menu.
                joinRoomWhenInstanceReady = true;
                gameService.RequestNewGameRoom(gameRoomName, missionName, duration, password, adminStartOverride,
                    clientVersion, maxPlayers, referenceName, playerThreshold, teamMode,
                    worldId, packId, topicId, skillIds,

                // Response handler to act on the instance creation service response.
                (string response) =>
                {
                    // Heavy demand is detected from the response text. The retry here fetches the
                    // room list again after 15 seconds rather than creating a room directly, so a
                    // room that opened in the meantime can still be joined.
                    if (response.Contains("InstanceNotAvailableException"))
                    {
                        // If the flag was cleared while the request was in flight, the response is
                        // dropped and no retry is scheduled; cleared during the retry's wait, the
                        // retry is dropped. This is the only way the retry loop stops.
                        if (joinRoomWhenInstanceReady == true)
                        {
                            Debug.Log("CreateGameRoom failed with response: " + response);
                            instanceNotAvailableReturned = true;
                            playNowButtonText.text = "Heavy gameroom demand.\nThis could take up to 3 minutes.\nPlease wait...";
                            StartCoroutine(RequestGameServerListAgain(15.0f));
                        }
                    }
                    else
                    {
                        if (joinRoomWhenInstanceReady == true)
                        {
                            // Once any attempt in this session has hit heavy demand, the
                            // anticipated load stays "Heavy", because nothing in this class resets
                            // instanceNotAvailableReturned.
                            if (instanceNotAvailableReturned == true)
                            {
                                PlayerPrefs.SetString("VL_LoadAnticipated", "Heavy");
                            }
                            else
                            {
                                PlayerPrefs.SetString("VL_LoadAnticipated", "Light");
                            }
                            // The coroutine is started by its name, so renaming
                            // JoinNewlyCreatedRoom would break this call without any compile
                            // error.
                            StartCoroutine("JoinNewlyCreatedRoom", response);
                        }
                    }
                },

                // Error handler to act on RequestNewGameRoom response failures.
                (string error) =>
                {
                    Debug.Log("RequestNewGameRoom Error: " + error);
                    // No room was created: Play now can be pressed again.
                    playNowButtonText.text = "Play now";
                    playNowButton.interactable = true;
                });
            }
            else
            {
                // If >= 1 game servers are to be listed, search for available game room.
                for (int nGameServer = 0; nGameServer < count; nGameServer++)
                {
                    // Parse this round's game server from our list.
                    GameRoom openGameRoom = new GameRoom();

                    // Room n's fields are read at (n+1)*19 minus an offset, so each room takes 19
                    // fields. Index 0 is the "o=@" marker and index 1 is the count. For n=0 the
                    // reads cover indices 2 through 20; for n=1 they cover 21 through 39. Changing
                    // the stride or any offset shifts every later room.
                    int.TryParse(responseParts[((nGameServer + 1) * 19) - 17], out openGameRoom.gameRoomId);
                    openGameRoom.roomName = responseParts[((nGameServer + 1) * 19) - 16];
                    int.TryParse(responseParts[((nGameServer + 1) * 19) - 15], out openGameRoom.roomType);
                    openGameRoom.passwordProtected = (responseParts[((nGameServer + 1) * 19) - 14] == "0" ? false : true);
                    int.TryParse(responseParts[((nGameServer + 1) * 19) - 13], out openGameRoom.status);

                    int.TryParse(responseParts[((nGameServer + 1) * 19) - 11], out openGameRoom.playerCount);
                    int.TryParse(responseParts[((nGameServer + 1) * 19) - 10], out openGameRoom.maxPlayers);

                    int.TryParse(responseParts[((nGameServer + 1) * 19) - 7], out openGameRoom.gameLengthInMinutes);
                    openGameRoom.mission = responseParts[((nGameServer + 1) * 19) - 5];
                    openGameRoom.externalAddress = responseParts[((nGameServer + 1) * 19) - 2];
                    openGameRoom.internalAddress = responseParts[((nGameServer + 1) * 19) - 1];
                    int.TryParse(responseParts[((nGameServer + 1) * 19)], out openGameRoom.port);

                    openGameRoom.clientNames = responseParts[((nGameServer + 1) * 19) + 1];

                    // A room is joined only when its status is below 2, it has a free slot and it
                    // has no password. The first match wins, and the loop breaks so that only one
                    // scene load starts.
                    if (openGameRoom.status < GameRoomStatus.InProgress && openGameRoom.playerCount < openGameRoom.maxPlayers && !openGameRoom.passwordProtected)
                    {
                        StateStore.Set("Join Host", gameService.GameplayHost);
                        StateStore.Set("Join Port", openGameRoom.port);

                        // Found a game room, so load it.
                        StartCoroutine("LoadSceneAsync", openGameRoom.mission);
                        break;
                    }
                    else
                    {
                        // This runs only when the last listed room was also rejected, so a new
                        // room is created at most once per list. Rooms after a successful match
                        // are never read.
                        if (nGameServer >= (count - 1))
                        {
                            playNowButtonText.text = "No available rooms.  Creating one...";
                            // Create game room if we did not receive any game servers reflections from the gameCoordinator.
                            CreateNewGameRoom();
                        }
                    }
                }
            }
        }
    }

    public void CreateNewGameRoom()
    {
        joinRoomWhenInstanceReady = true;

        string gameRoomName = playerProfile.GameName + "'s room";
        string missionName = "Space Arena";
        int duration = 2;
        string password = "-1";
        int adminStartOverride = 0;
        System.Version clientVersion = VelocityClient.Version;
        int maxPlayers = 16;
        int playerThreshold = 30;
        string referenceName = gameService.ServiceReferenceName;
        string teamMode = "free";
        int worldId = -1;
        int packId = -1;
        int topicId = -1;
        int[] skillIds = new int[] { -1 };

        // Room list requests in RoomResultsMenu are switched off while a room is being created.
        // The button is disabled so the player cannot send a second create request.
        RoomResultsMenu.requestRooms = false;
        roomResultsMenuCreateNewGameRoomButtonText.text = "Creating new room...";
        Button button = roomResultsMenuCreateNewGameRoomButtonText.GetComponentInParent<Button>();
        if (button != null)
        {
            button.interactable = false;
        }

        // Response handler to act on the instance creation service response.
        gameService.RequestNewGameRoom(gameRoomName, missionName, duration, password, adminStartOverride,
            clientVersion, maxPlayers, referenceName, playerThreshold, teamMode,
            worldId, packId, topicId, skillIds,
        (string response) =>
        {
            if (response.Contains("InstanceNotAvailableException"))
            {
                if (joinRoomWhenInstanceReady == true)
                {
                    Debug.Log("CreateGameRoom failed with response: " + response);
                    instanceNotAvailableReturned = true;

                    roomResultsMenuCreateNewGameRoomButtonText.text = "Heavy gameroom demand. Please wait...";
                    // The create path retries creation itself every 15 seconds for as long as the
                    // flag stays set. The list is not fetched again, unlike the Play now path.
                    StartCoroutine(TryToCreateRoomAgain(15.0f));
                }
            }
            else
            {
                if (joinRoomWhenInstanceReady == true)
                {
                    if (instanceNotAvailableReturned == true)
                    {
                        PlayerPrefs.SetString("VL_LoadAnticipated", "Heavy");
                    }
                    else
                    {
                        PlayerPrefs.SetString("VL_LoadAnticipated", "Light");
                    }
                    StartCoroutine(JoinNewlyCreatedRoom(response));
                }
            }
        },

        // Error handler to act on RequestNewGameRoom response failures.
        (string error) =>
        {
            Debug.Log("RequestNewGameRoom Error: " + error);
            // No room was created: the buttons and the room list's requests come back.
            playNowButtonText.text = "Play now";
            playNowButton.interactable = true;
            roomResultsMenuCreateNewGameRoomButtonText.text = "Create a gameroom";
            if (button != null)
            {
                button.interactable = true;
            }
            RoomResultsMenu.requestRooms = true;
        });
    }

    private IEnumerator TryToCreateRoomAgain(float secondsToWait)
    {
        yield return new WaitForSeconds(secondsToWait);

        // Leaving this menu during the wait cleared the flag and cancels the retry.
        if (joinRoomWhenInstanceReady == false)
            yield break;

        CreateNewGameRoom();
    }

    private IEnumerator RequestGameServerListAgain(float secondsToWait)
    {
        yield return new WaitForSeconds(secondsToWait);

        // Leaving this menu during the wait cleared the flag and cancels the retry.
        if (joinRoomWhenInstanceReady == false)
            yield break;

        // Try to find available game room to join.
        gameService.RequestGameServers(playerProfile.GameName, VelocityClient.Version,
            ProcessGameServerList,
			(string errorMessage)	=>
			{
				Debug.LogErrorFormat("Failed to retrieve game servers for player {0}.\n[Error] {1}", playerProfile.GameName, errorMessage);
			});
    }

    private IEnumerator JoinNewlyCreatedRoom(string roomData)
    {
        string[] gameServerField = roomData.Split('|');

        // Assuming the data in the first field belongs to the latest created game room's first member.
        StateStore.Set("Join Host", gameService.GameplayHost);
        int serverPort;
        // Field 3 of the creation response is taken as the port. If it does not parse, TryParse
        // leaves the port at 0 and that value is still stored.
        int.TryParse(gameServerField[3], out serverPort);
        StateStore.Set("Join Port", serverPort);

        playNowButtonText.text = "Joining new room...";
        roomResultsMenuCreateNewGameRoomButtonText.text = "Joining new room...";

        // Waiting one frame lets the "Joining new room..." text show before the scene load starts.
        yield return null;

        // The newly created room always loads the client scene. This is not the mission name that
        // was sent in the request.
        StartCoroutine("LoadSceneAsync", "Space Arena Client");
    }

	private IEnumerator LoadSceneAsync (string sceneName) {
		// Hide all the active game objects in this scene as a means of avoiding keyboard and gamepad interaction after the request to load a new scene.
		foreach (GameObject toDeactivate in gameObjectsToDeactivateOnLoad) {
            toDeactivate.SetActive(false);
		}

		// Load a new scene.
		AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		// Yielding on the AsyncOperation keeps the coroutine alive until the new scene has loaded.
		yield return async;
	}

	/// <summary>
	/// This returns a started timer. When it stops, this menu's children and playPanel are shown
	/// again and the Play now UI is reset, which also cancels any pending join.
	/// </summary>
	public Timer TransitionFromMenu (Action<float> transitioner, float seconds, IMenu previousMenu) {
		Timer t = new Timer(time, seconds);

        // Activate children again once the transition is complete.
        t.Stopped += (object sender, EventArgs e) =>
        {
            foreach (Transform child in this.transform)
            {
                child.gameObject.SetActive(true);
            }
            playPanel.SetActive(true);

            // The button texts are reset here because earlier requests may have left them showing
            // progress or error messages.
            playNowButtonText.text = "Play now";
            roomResultsMenuCreateNewGameRoomButtonText.text = "Create a gameroom";
            playNowButton.interactable = true;
            joinRoomWhenInstanceReady = false;
        };

		// Manually start the timer.
		t.Start();

		return t;
	}

	private void OnTransitioningToMenu (MenuTransitionEventArgs e) {
		if (TransitioningToMenu != null) TransitioningToMenu(this, e);
	}

}
