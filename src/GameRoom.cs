/*
 * Holds one game room's listing data, and ToString serializes it as a pipe-delimited string of
 * Key|value| pairs that ends with one extra pipe.
 */
using System;

public class GameRoom
{
    public int gameRoomId;
    public string roomName;
    public int roomType;
    public bool passwordProtected;
    public int status;
    public bool dedServer;
    public int playerCount;
    public int maxPlayers;
    public string clientNames;
    public int gameLengthInMinutes;
    public int worldId;
    public string mission;
    public int topicId;
    public string levelId;
    public string internalAddress;
    public int port;
    public string gameName;
    public bool isComplete;
    public float completedLengthInSeconds;

    public string externalAddress;

    public override string ToString()
    {
        string formattedResult = String.Empty;

        // Numeric fields like this one are left out when zero, while roomType and status are
        // written whenever they are non-negative, so 0 is kept for them. For gameRoomId 5 and
        // roomName "Lobby", the string starts "GameServerId|5|RoomName|Lobby|".
        if (gameRoomId != 0)
        {
            formattedResult += String.Format("GameServerId|{0}|", gameRoomId);
        }

        // Only the empty string is skipped: a null name is still written, and String.Format
        // renders it as nothing, giving "RoomName||".
        if (roomName != String.Empty)
        {
            formattedResult += String.Format("RoomName|{0}|", roomName);
        }

        if (roomType >= 0)
        {
            formattedResult += String.Format("RoomType|{0}|", roomType);
        }

        formattedResult += String.Format("Password|{0}|", passwordProtected ? 1 : 0);

        if (status >= 0)
        {
            formattedResult += String.Format("Status|{0}|", status);
        }

        formattedResult += String.Format("DedServer|{0}|", dedServer ? 1 : 0);

        if (playerCount != 0)
        {
            formattedResult += String.Format("PlayerCount|{0}|", playerCount);
        }

        if (maxPlayers != 0)
        {
            formattedResult += String.Format("MaxPlayers|{0}|", maxPlayers);
        }

        if (clientNames != String.Empty)
        {
            formattedResult += String.Format("ClientNames|{0}|", clientNames);
        }

        if (gameLengthInMinutes != 0)
        {
            formattedResult += String.Format("GameLength|{0}|", gameLengthInMinutes);
        }

        // World, TopicId and LevelId are always written, with an unset value replaced by -99; the
        // replacement is stored back into the field, so calling ToString changes the object.
        if (worldId == 0)
        {
            worldId = -99;
        }

        formattedResult += String.Format("World|{0}|", worldId);

        if (mission != String.Empty)
        {
            formattedResult += String.Format("Mission|{0}|", mission);
        }

        if (topicId == 0)
        {
            topicId = -99;
        }

        formattedResult += String.Format("TopicId|{0}|", topicId);

        if (levelId == String.Empty)
        {
            levelId = "-99";
        }

        formattedResult += String.Format("LevelId|{0}|", levelId);

        formattedResult += String.Format("InternalAddress|{0}|", internalAddress);
        formattedResult += String.Format("Port|{0}|", port);

        if (gameName != String.Empty)
        {
            formattedResult += String.Format("GameName|{0}|", gameName);
        }

        // CompletedState is always present and holds either "1" or nothing.
        string isCompleteString = isComplete ? "1" : String.Empty;

        formattedResult += "CompletedState|" + isCompleteString + "|";

        if (completedLengthInSeconds != 0.0f)
        {
            // F0 rounds to whole seconds, so 12.6 becomes "CompletedLength|13|".
            formattedResult += String.Format("CompletedLength|{0:F0}|", completedLengthInSeconds);
        }

        // Closes the record: the last pair's pipe plus this one leave "||" at the end.
        formattedResult += "|";

        return formattedResult;
    }
}
