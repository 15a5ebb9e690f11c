/*
 * A networked power-up that, when its owning client uses it, starts a cooldown timer and asks the
 * server to drop a boost mine on the ground beneath it. Awake builds the timer from the
 * TimeProvider on the object tagged "Provider" and relays the timer's Started and Stopped events
 * as CoolingDown and CooledDown. Use runs on the client, starts its local timer unless it is also
 * the server, then sends the command. On a host the command runs directly, since one object plays
 * both roles. The server repeats the cooldown check, so a use during a cooldown spawns nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class BoostPad : UnityEngine.Networking.NetworkBehaviour, IPowerUp
{
    [SerializeField]
    private GameObject boostMineAsset;
    [SerializeField]
    private float cooldownDuration;

    [SerializeField]
    private string backgroundSprite;
    [SerializeField]
    private string fillSprite;
    [SerializeField]
    private string outlineSprite;

    public event EventHandler CoolingDown;
    public event EventHandler CooledDown;

    public Timer CooldownTimer { get; protected set; }

    public string BackgroundSpriteName { get { return backgroundSprite; } }
    public string FillSpriteName { get { return fillSprite; } }
    public string OutlineSpriteName { get { return outlineSprite; } }

    private void Awake()
    {
		TimeProvider timeProvider = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
        // Both duration arguments are cooldownDuration, and the timer is built in Awake so later
        // calls find it in place.
        CooldownTimer = new Timer(timeProvider, cooldownDuration, cooldownDuration);
        CooldownTimer.Started += (sender, e) => OnCoolingDown(EventArgs.Empty);
        CooldownTimer.Stopped += (sender, e) => OnCooledDown(EventArgs.Empty);
    }

    public override void OnStartServer()
    {
        // A host's own copy is also its client's, whose interface shows these.
        if (!isClient)
        {
            // A dedicated server draws no interface for the pad, so its sprite names are cleared.
            backgroundSprite = String.Empty;
            fillSprite = String.Empty;
            outlineSprite = String.Empty;
        }
    }

    [Client]
    public void Use()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void BoostPad::Use()' called on server");
            return;
        }

        // Only the owning client may use the pad, and only while its local cooldown is not
        // running.
        if (hasAuthority && !CooldownTimer.IsTicking)
        {
            // A host's client shares this timer with the command, which starts it itself.
            if (!isServer)
                CooldownTimer.StartOver(0f);
            CallCmdUseBoostPadAtServer();
        }
    }

    [Command]
    private void CmdUseBoostPadAtServer()
    {
        // Checked again on the server, so a request that arrives while the server's timer still
        // ticks is dropped.
        if (!CooldownTimer.IsTicking)
        {
            CooldownTimer.StartOver(0f);

            // Spawn the boost mine on the ground below the pad
            Vector3 spawnPoint = transform.position;
            RaycastHit hitInfo;
            // With no hit, for example when nothing lies below the pad, the mine spawns at the
            // pad's own position.
            if (Physics.Raycast(transform.position, Vector3.down, out hitInfo))
            {
                spawnPoint = hitInfo.point;
            }
            GameObject boostMine = Instantiate(boostMineAsset, spawnPoint, Quaternion.identity);
            // The mine receives this pad's netId before NetworkServer.Spawn creates it on clients.
            boostMine.GetComponent<BoostMine>().Initialize(netId);
            NetworkServer.Spawn(boostMine);
        }
    }

    private void OnCoolingDown(EventArgs e)
    {
        if (CoolingDown != null)
        {
            CoolingDown(this, e);
        }
    }

    private void OnCooledDown(EventArgs e)
    {
        if (CooledDown != null)
        {
            CooledDown(this, e);
        }
    }

    #region UnityEngine.Networking.NetworkBehaviour
    private void UNetVersion() { }
    /// <summary>
    /// Entry point for the incoming command: it refuses to run unless the server is active, then
    /// calls the command on the receiving pad.
    /// </summary>
    protected static void InvokeCmdCmdUseBoostPadAtServer(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdUseBoostPadAtServer called on client.");
            return;
        }
        ((BoostPad)obj).CmdUseBoostPadAtServer();
    }

    public void CallCmdUseBoostPadAtServer()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdUseBoostPadAtServer called on server.");
            return;
        }
        // A host runs the command in place instead of writing and sending a message.
        if (isServer)
        {
            this.CmdUseBoostPadAtServer();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)BoostPad.kCmdCmdUseBoostPadAtServer);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdUseBoostPadAtServer");
    }

    static BoostPad()
    {
        // Register commands functions used in network behaviour
        BoostPad.kCmdCmdUseBoostPadAtServer = 1066146205;
        // Registers the invoke delegate under the command's id, so incoming command messages reach
        // InvokeCmdCmdUseBoostPadAtServer.
        NetworkBehaviour.RegisterCommandDelegate(typeof(BoostPad), BoostPad.kCmdCmdUseBoostPadAtServer, new NetworkBehaviour.CmdDelegate(BoostPad.InvokeCmdCmdUseBoostPadAtServer));
        NetworkCRC.RegisterBehaviour("BoostPad", 0);
    }

    static int kCmdCmdUseBoostPadAtServer;
    #endregion

    #region UnityEngine.Networking.NetworkBehaviour Messages
    /// <summary>
    /// Writes nothing and returns false, so the pad syncs no state of its own over the network.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool result = default(bool);
        return result;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) { }
    #endregion
}
