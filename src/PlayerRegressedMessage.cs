/*
 * Sends a name, a flag and two packed integers. Its layout differs from the progress message only
 * in a bool that replaces the first integer.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerRegressedMessage : MessageBase
{
    public string gameName;
    public bool mercyLimitReached;
    public int triggersRequired;
    public int sectionIndex;

    public PlayerRegressedMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(gameName);
        // The bool takes a single byte before the packed integers.
        writer.Write(mercyLimitReached);
        writer.WritePackedUInt32((uint)triggersRequired);
        writer.WritePackedUInt32((uint)sectionIndex);
    }

    public override void Deserialize(NetworkReader reader)
    {
        gameName = reader.ReadString();
        mercyLimitReached = reader.ReadBoolean();
        triggersRequired = (int)reader.ReadPackedUInt32();
        sectionIndex = (int)reader.ReadPackedUInt32();
    }
}
