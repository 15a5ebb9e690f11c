using UnityEngine.Networking;
using UnityEngine;
/// <summary>
/// Network handling for goop drenchers.
/// </summary>
public class GoopDrencherNetworkHandler : NetworkBehaviour {

    public GoopSoaker drencher;

    /// <summary>
    /// Drench the target suit as a single event.
    /// This is performed prior to any goop aggregation.
    /// </summary>
    /// <param name="targetID"></param>
    [ClientRpc]
    public void RpcDrenchSuitEverywhere(NetworkInstanceId targetID) {
        drencher.DrenchSuitEverywhereRPC(targetID);
    }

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
