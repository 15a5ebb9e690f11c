/*
 * Sends a network instance id plus a PowerColor and a MobilityEnhancement. Both enums travel as
 * plain 32-bit integers and are cast back to their types on read, in write order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BoosterShow : MessageBase
{
    public NetworkInstanceId netID;
    public PowerColor color;
    public MobilityEnhancement effect;

    public BoosterShow() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(netID);
        writer.Write((int)color);
        writer.Write((int)effect);
    }

    public override void Deserialize(NetworkReader reader)
    {
        netID = reader.ReadNetworkId();
        color = (PowerColor)reader.ReadInt32();
        effect = (MobilityEnhancement)reader.ReadInt32();
    }
}
