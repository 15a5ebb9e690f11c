/*
 * Wraps one network time in a message, written and read as a full eight-byte double.
 */
using UnityEngine;
using UnityEngine.Networking;
public class LatencyMeasurement : MessageBase
{
    public double networkTimeSent;

    public LatencyMeasurement() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(networkTimeSent);
    }

    public override void Deserialize(NetworkReader reader)
    {
        networkTimeSent = reader.ReadDouble();
    }
}
