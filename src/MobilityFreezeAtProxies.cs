/*
 * Sends two floats around a packed integer, then a network instance id, and reads them back in
 * that order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MobilityFreezeAtProxies : MessageBase
{
    public float duration;
    public int timeStamp;
    public float serverTime;
    public NetworkInstanceId netID;

    public MobilityFreezeAtProxies() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(duration);
        // Both ends must use the packed calls here, or the following float is read from the wrong
        // bytes.
        writer.WritePackedUInt32((uint)timeStamp);
        writer.Write(serverTime);
        writer.Write(netID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        duration = reader.ReadSingle();
        timeStamp = (int)reader.ReadPackedUInt32();
        serverTime = reader.ReadSingle();
        netID = reader.ReadNetworkId();
    }
}
