/*
 * Two messages: one carries only a network instance id, and the other carries a float and then an
 * id.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GoopStartSpewing : MessageBase
{
    public NetworkInstanceId netID;

    public GoopStartSpewing() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(netID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        netID = reader.ReadNetworkId();
    }
}

public class GoopStopSpewing : MessageBase
{
    public float remaining;
    public NetworkInstanceId netID;

    public GoopStopSpewing() { }

    public override void Serialize(NetworkWriter writer)
    {
        // The float comes before the id on the wire, so Deserialize must read it first or the
        // bytes fall out of step.
        writer.Write(remaining);
        writer.Write(netID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        remaining = reader.ReadSingle();
        netID = reader.ReadNetworkId();
    }
}
