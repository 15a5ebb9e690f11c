/*
 * Defines two messages: a small one holding a single string, and a larger one holding match
 * identity, phase, a countdown, player and team arrays, and an address and port. In each message,
 * Deserialize must read fields in exactly the order Serialize writes them, because the stream has
 * no field tags to realign a misordered read.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unity;

public class MatchCurriculumMessage : MessageBase
{
    public string matchCurriculum;

    public MatchCurriculumMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(matchCurriculum);
    }

    public override void Deserialize(NetworkReader reader)
    {
        matchCurriculum = reader.ReadString();
    }
}

public class MatchSummaryMessage : MessageBase
{
    public string matchId;
    public string roomName;
    public string matchCurriculum;
    public string phase;
    public int secondsRemaining;
    public bool awaitsManualStart;
    public string[] playerNames;
    public bool[] playerConnectionStates;
    public int[] playerScores;
    public string[] playerTeams;
    public string[] teamNames;
    public int[] teamScores;
    public string rematchIpAddress;
    public int rematchPort;

    public MatchSummaryMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(matchId);
        writer.Write(roomName);
        writer.Write(matchCurriculum);
        writer.Write(phase);
        // Packed encoding gives small counts, such as 30 seconds, fewer bytes than a fixed int. A
        // negative value cast to uint becomes large and costs more bytes, and casting back on read
        // restores it.
        writer.WritePackedUInt32((uint)secondsRemaining);
        writer.Write(awaitsManualStart);
        // Each array goes through its own helper and is written independently, so nothing here
        // ties the player arrays to equal lengths.
        GeneratedNetworkCode._WriteArrayString_None(writer, playerNames);
        GeneratedNetworkCode._WriteArrayBoolean_None(writer, playerConnectionStates);
        GeneratedNetworkCode._WriteArrayInt32_None(writer, playerScores);
        GeneratedNetworkCode._WriteArrayString_None(writer, playerTeams);
        GeneratedNetworkCode._WriteArrayString_None(writer, teamNames);
        GeneratedNetworkCode._WriteArrayInt32_None(writer, teamScores);
        writer.Write(rematchIpAddress);
        // The port stays packed like the countdown and is read back with the matching packed call.
        writer.WritePackedUInt32((uint)rematchPort);
    }

    public override void Deserialize(NetworkReader reader)
    {
        matchId = reader.ReadString();
        roomName = reader.ReadString();
        matchCurriculum = reader.ReadString();
        phase = reader.ReadString();
        secondsRemaining = (int)reader.ReadPackedUInt32();
        awaitsManualStart = reader.ReadBoolean();
        playerNames = GeneratedNetworkCode._ReadArrayString_None(reader);
        playerConnectionStates = GeneratedNetworkCode._ReadArrayBoolean_None(reader);
        playerScores = GeneratedNetworkCode._ReadArrayInt32_None(reader);
        playerTeams = GeneratedNetworkCode._ReadArrayString_None(reader);
        teamNames = GeneratedNetworkCode._ReadArrayString_None(reader);
        teamScores = GeneratedNetworkCode._ReadArrayInt32_None(reader);
        rematchIpAddress = reader.ReadString();
        rematchPort = (int)reader.ReadPackedUInt32();
    }
}
