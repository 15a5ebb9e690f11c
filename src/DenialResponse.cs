using UnityEngine;
using UnityEngine.Networking;

//Messages are defined by implementing the serializer/deserializer
public class DenialResponse : MessageBase
{
    /// <summary>
    /// Its values travel as ints on the wire. Inserting or reordering members changes the meaning
    /// of codes already in use by peers.
    /// </summary>
    public enum ErrorCode : byte
    {
        NoError,
        IncompatibleVersion,
        DetectedDuplicatePlayerId,
        TooManyConnectedPlayers,
        TeamIsFull,
        MatchAlreadyBegan,
        InvalidPassword,
        PlayerAlreadyFinished
    }

    public ErrorCode code;

    //Can be appended with a narrative message describing the error that occurred
    public string message = string.Empty;

    public DenialResponse() { }

    /// <summary>
    /// Only NoError counts as approval. Every other code denies the join.
    /// </summary>
    public bool IsApproved => code == DenialResponse.ErrorCode.NoError;

    public override void Serialize(NetworkWriter writer)
    {
        //write values out
        writer.Write((int)code);
        // The message defaults to empty, so a denial with no narrative still writes a valid
        // string.
        writer.Write(message);
    }

    public override void Deserialize(NetworkReader reader)
    {
        //read back values
        code = (ErrorCode)reader.ReadInt32();
        message = reader.ReadString();
    }
}
