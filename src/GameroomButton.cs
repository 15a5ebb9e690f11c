/*
 * Represents one room entry in a room list. When clicked, it records the gameplay host and the
 * room's port in StateStore and disables its own button. It then either asks the results menu to
 * join immediately or opens a join dialog. The service and profile lookups happen in Start, so
 * JoinRoom relies on Start having already run.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameroomButton : MonoBehaviour
{
    public GameRoom gameRoom;
    public Text playerListText;
    public Text roomNameText;
    public GameObject playerListPanelGameObject;
    public GameObject protectedImageGameObject;

    private RoomResultsMenu roomResultsMenu;
    private GameService service;
    private PlayerProfile playerProfile;

    void Start() 
    {
        service = FindObjectOfType<GameService>();
        playerProfile = FindObjectOfType<PlayerProfile>();
    }

    public void SetProtectedState(bool state)
    {
        protectedImageGameObject.SetActive(state);
    }

    public void JoinRoom() 
    {  
            roomResultsMenu = GameObject.FindGameObjectWithTag("RoomResultsMenu").GetComponentInChildren<RoomResultsMenu>(); //to make it future proof without manually assigning stuff

            // Host and port are stored before branching, so the instant join and both dialog paths
            // read the same target.
            StateStore.Set<string>("Join Host", service.GameplayHost);
            StateStore.Set<int>("Join Port", gameRoom.port);

            // Disabling the button blocks repeated clicks; nothing in this class re-enables it.
            this.GetComponent<Button>().interactable = false;

            bool isCTFGameMode = (gameRoom.roomType == VisorData.GameModeType.CTF);

            // Start The Gameplay Instantly!
            if (!gameRoom.passwordProtected && !isCTFGameMode)
            {
                roomNameText.text = "Joining " + gameRoom.roomName;
                roomResultsMenu.JoinSelectedRoom(false, false);
            } 
            else if(playerListText.text.Contains(playerProfile.GameName))
            {
                // The player's name is already in this room's list text, so the CTF flag is passed
                // as false; this is a substring match, so a name like "Sam" also matches "Samuel".
                roomResultsMenu.DisplayJoinServerDialog(false, gameRoom.passwordProtected, false);
            }
            else
            {
                roomResultsMenu.DisplayJoinServerDialog(false, gameRoom.passwordProtected, isCTFGameMode);
            }
    } 
}
