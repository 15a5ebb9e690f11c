using UnityEngine.Networking;
using UnityEngine;
/// <summary>
/// Network handling for goop drenchers.
/// </summary>
public class GoopDrencherNetworkHandler : NetworkBehaviour {

    public GoopSoaker drencher;

    public override void OnStartClient() {
        // The server sends every spray's start (64) and stop (65) to all clients; each is handled
        // by the soaker of the avatar it names.
        VelocityClient client = FindObjectOfType<VelocityClient>();
        // Messages name the handler's netId, which this lookup resolves back to the matching
        // handler on each client.
        client.RegisterHandler((short)CustomNetworkMsgType.GoopStartSpewing, (NetworkMessage networkMessage) => {
            GoopStartSpewing message = networkMessage.ReadMessage<GoopStartSpewing>();
            ClientScene.FindLocalObject(message.netID).GetComponent<GoopDrencherNetworkHandler>().drencher.StartSpewingRPC();
        });
        client.RegisterHandler((short)CustomNetworkMsgType.GoopStopSpewing, (NetworkMessage networkMessage) => {
            GoopStopSpewing message = networkMessage.ReadMessage<GoopStopSpewing>();
            // The server's remaining amount replaces the client's locally drained value, so every
            // stop resyncs clients.
            ClientScene.FindLocalObject(message.netID).GetComponent<GoopDrencherNetworkHandler>().drencher.StopSpewingRPC(message.remaining);
        });
    }

    /// <summary>
    /// Drench the target suit as a single event.
    /// This is performed prior to any goop aggregation.
    /// </summary>
    /// <param name="targetID"></param>
    [ClientRpc]
    public void RpcDrenchSuitEverywhere(NetworkInstanceId targetID) {
        drencher.DrenchSuitEverywhereRPC(targetID);
    }

    /// <summary>
    /// The soaker still checks isServer and that goop is left before spreading the start to all
    /// clients.
    /// </summary>
    [Command]
    public void CmdStartSpewingAtServer() {
        drencher.StartSpewingAtServer();
    }

    [Command]
    public void CmdStopSpewingAtServer() {
        drencher.StopSpewingAtServer();
    }

    [Command]
    public void CmdRefillAtServer(float amount) {
        drencher.RefillAtServer(amount);
    }

    [ClientRpc]
    public void RpcRefillEverywhere(float amount) {
        drencher.RefillEverywhereRPC(amount);
    }

}
