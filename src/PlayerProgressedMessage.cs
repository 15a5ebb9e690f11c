/*
 * Sends a name string followed by three integers, each packed as an unsigned value and cast back
 * to int when read.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerProgressedMessage : MessageBase
{
    public string gameName;
    public int triggersCompleted;
    public int triggersRequired;
    public int sectionIndex;

    public PlayerProgressedMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(gameName);
        // Negative values still round-trip: -1 travels as 4294967295 and casts back to -1, just in
        // more bytes.
        writer.WritePackedUInt32((uint)triggersCompleted);
        writer.WritePackedUInt32((uint)triggersRequired);
        writer.WritePackedUInt32((uint)sectionIndex);
    }

    public override void Deserialize(NetworkReader reader)
    {
        gameName = reader.ReadString();
        triggersCompleted = (int)reader.ReadPackedUInt32();
        triggersRequired = (int)reader.ReadPackedUInt32();
        sectionIndex = (int)reader.ReadPackedUInt32();
    }
}
