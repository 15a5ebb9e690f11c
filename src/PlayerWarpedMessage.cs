/*
 * Sends a name, a RegressionRelief enum as a fixed 32-bit integer and a packed index, and reads
 * them back in that order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerWarpedMessage : MessageBase
{
    public string gameName;
    public RegressionRelief relief;
    public int sectionIndex;

    public PlayerWarpedMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(gameName);
        writer.Write((int)relief);
        // Unlike the enum, this index is packed, so small indices take fewer bytes.
        writer.WritePackedUInt32((uint)sectionIndex);
    }

    public override void Deserialize(NetworkReader reader)
    {
        gameName = reader.ReadString();
        relief = (RegressionRelief)reader.ReadInt32();
        sectionIndex = (int)reader.ReadPackedUInt32();
    }
}
