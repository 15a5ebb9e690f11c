/*
 * Drops a FreezeMine under its owner as a power-up limited by a cooldown. Use on the owning client
 * checks the cooldown and sends a command. The server checks its own cooldown, places the mine on
 * the ground below, tags it with this object's netId for deployer immunity, and spawns it.
 * Cooldown timer events are passed on as public events.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FreezeTrap : NetworkBehaviour, IPowerUp
{
    [SerializeField]
    private GameObject freezeMineAsset = null;

    [SerializeField]
    private float cooldownDuration = 0.0f;

    [SerializeField]
    private string backgroundSprite = string.Empty;

    [SerializeField]
    private string fillSprite = string.Empty;

    [SerializeField]
    private string outlineSprite = string.Empty;

    public event System.EventHandler CoolingDown = null;
    public event System.EventHandler CooledDown = null;

    public Timer CooldownTimer { get; protected set; }

    public string BackgroundSpriteName
    {
        get
        {
            return this.backgroundSprite;
        }
    }

    public string FillSpriteName
    {
        get
        {
            return this.fillSprite;
        }
    }

    public string OutlineSpriteName
    {
        get
        {
            return this.outlineSprite;
        }
    }

    private void Awake()
    {
        var provider = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
        // As in Cloak, this needs an object tagged "Provider" that has a TimeProvider.
        this.CooldownTimer = new Timer(provider, this.cooldownDuration, this.cooldownDuration);
        this.CooldownTimer.Started += (sender, e) => this.OnCoolingDown(System.EventArgs.Empty);
        this.CooldownTimer.Stopped += (sender, e) => this.OnCooledDown(System.EventArgs.Empty);
    }

    public override void OnStartServer()
    {
        // Sprite names are cleared on the server instance only; client copies, a host's own
        // included, keep theirs for the HUD.
        if (!this.isClient)
        {
            this.backgroundSprite = string.Empty;
            this.fillSprite = string.Empty;
            this.outlineSprite = string.Empty;
        }
    }

    [Client]
    public void Use()
    {
        // Only the client with authority over this object may use it, and not while its cooldown
        // ticks.
        if (this.hasAuthority && false == this.CooldownTimer.IsTicking)
        {
            // A host's client shares this timer with the command, which starts it itself.
            if (!this.isServer)
                this.CooldownTimer.StartOver(0.0f);
            this.CmdUseFreezeTrapAtServer();
        }
    }

    [Command]
    private void CmdUseFreezeTrapAtServer()
    {
        // The server checks its own cooldown too, so a command that arrives while that timer ticks
        // spawns no mine.
        if (false == this.CooldownTimer.IsTicking)
        {
            this.CooldownTimer.StartOver(0.0f);

            // try to find an appropriate spawn point
            var desiredPosition = this.transform.position;

            RaycastHit downHit;
            // The ray has no distance limit; if it hits nothing, the mine appears at the owner's
            // own position.
            if (Physics.Raycast(this.transform.position, Vector3.down, out downHit))
            {
                desiredPosition = downHit.point; // try to spawn it on the ground
            }

            var mine = Instantiate(this.freezeMineAsset, desiredPosition, Quaternion.identity);
            // The deployer id is set before Spawn so the SyncVar goes out in the spawn data.
            mine.GetComponent<FreezeMine>().Initialize(this.netId);
            NetworkServer.Spawn(mine);
        }
    }

    private void OnCoolingDown(System.EventArgs e)
    {
        // Copying the delegate to a local first means it cannot become null between the check and
        // the call.
        var handler = this.CoolingDown;
        if (null != handler)
        {
            handler(this, e);
        }
    }

    private void OnCooledDown(System.EventArgs e)
    {
        var handler = this.CooledDown;
        if (null != handler)
        {
            handler(this, e);
        }
    }
}
