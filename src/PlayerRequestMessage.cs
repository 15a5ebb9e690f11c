/*
 * Carries a connection request: a password, a version, a set of identity and appearance strings,
 * an int array, and a start mode string. Fields travel in declaration order and Deserialize
 * mirrors that order, so a new field must be added at the same position in both methods.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unity;

//Messages are defined by implementing the serializer/deserializer
public class PlayerRequestMessage : MessageBase
{
    //The room password
    public string password;

    //The client currently submitting a connection attempt
    public string version;

    //The player's identity
    public string gameName;
    public string teamName;
    public string model;
    public string suit;
    public string portrait;
    public int[] appearanceRewardIds;
    public string startMode;

    public PlayerRequestMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        //write values out
        writer.Write(password);
        writer.Write(version);
        writer.Write(gameName);
        writer.Write(teamName);
        writer.Write(model);
        writer.Write(suit);
        writer.Write(portrait);
        // The int array sits between the strings and goes through a dedicated helper, and its read
        // counterpart must stay at the same position.
        GeneratedNetworkCode._WriteArrayInt32_None(writer, appearanceRewardIds);
        writer.Write(startMode);
    }

    public override void Deserialize(NetworkReader reader)
    {
        //read back values
        password = reader.ReadString();
        version = reader.ReadString();
        gameName = reader.ReadString();
        teamName = reader.ReadString();
        model = reader.ReadString();
        suit = reader.ReadString();
        portrait = reader.ReadString();
        appearanceRewardIds = GeneratedNetworkCode._ReadArrayInt32_None(reader);
        startMode = reader.ReadString();
    }
}
