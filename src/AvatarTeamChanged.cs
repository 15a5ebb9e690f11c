/*
 * Carries a team name and a network instance id in one message, and Deserialize reads them back in
 * the same order that Serialize writes them.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AvatarTeamChanged : MessageBase
{
    public string teamName;
    public NetworkInstanceId netID;

    public AvatarTeamChanged() { }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(teamName);
        writer.Write(netID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        teamName = reader.ReadString();
        netID = reader.ReadNetworkId();
    }
}
