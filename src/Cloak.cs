/*
 * Gives an avatar a timed cloak that makes its renderers translucent, with a cooldown that limits
 * how often it can be used. Use starts the cooldown and sends a command. The server applies the
 * concealment, starts the cloak timer and tells every client to conceal too. When that timer stops
 * on the server, Reveal restores full opacity there and on the clients. The Started and Stopped
 * events of both timers are passed on as this class's public events.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Cloak : NetworkBehaviour, IPowerUp
{
    /// <summary>
    /// These three values are read in Awake when the timers are built, so changing them later does
    /// not change the running timers.
    /// </summary>
    public float cooldownDuration = 0.0f;
    public float cloakDuration = 0.0f;
    /// <summary>
    /// The alpha written into every renderer's material color under the avatar while concealed, for
    /// example 0.2; reveal writes 1.0 back, not the earlier alpha.
    /// </summary>
    public float cloakAlpha = 0.0f;

    public AudioClip activationSoundEffect = null;
    public AudioClip persistentSoundEffect = null;
    public AudioClip deactivationSoundEffect = null;

    /// <summary>
    /// Sprite names exposed through the read-only properties below.
    /// </summary>
    public string backgroundSprite = string.Empty;
    public string fillSprite = string.Empty;
    public string outlineSprite = string.Empty;

    private Avatar avatar = null;
    private Timer cloakTimer = null;
    private Renderer suitRenderer = null;

    public event System.EventHandler CoolingDown = null;
    public event System.EventHandler CooledDown = null;

    public event System.EventHandler ConcealedPlayer = null;
    public event System.EventHandler RevealedPlayer = null;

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
        this.avatar = GetComponent<Avatar>();

        // This needs an object tagged "Provider" that has a TimeProvider; if none exists,
        // FindWithTag returns null and the GetComponent call throws.
        var provider = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
        this.CooldownTimer = new Timer(provider, this.cooldownDuration, this.cooldownDuration);
        this.CooldownTimer.Started += (sender, e) => this.OnCoolingDown(System.EventArgs.Empty);
        this.CooldownTimer.Stopped += (sender, e) => this.OnCooledDown(System.EventArgs.Empty);

        // Only CmdConceal starts this timer, and it runs on the server, so ConcealedPlayer and
        // RevealedPlayer are raised on the server instance.
        this.cloakTimer = new Timer(provider, this.cloakDuration, 0.0f);
        this.cloakTimer.Started += (sender, e) => this.OnConcealedPlayer(System.EventArgs.Empty);
        this.cloakTimer.Stopped += (sender, e) => this.OnRevealedPlayer(System.EventArgs.Empty);

        // Looping the persistent clip lets Play in ConcealCommon keep it sounding until Stop in
        // RevealCommon.
        if (null != GetComponent<AudioSource>() && null != this.persistentSoundEffect)
        {
            GetComponent<AudioSource>().clip = this.persistentSoundEffect;
            GetComponent<AudioSource>().loop = true;
        }
    }

    public override void OnStartServer()
    {
        // Reveal is attached only on the server, so the server's timer alone ends the cloak, and
        // clients learn of it through RpcReveal.
        this.cloakTimer.Stopped += (sender, e) => this.Reveal();
    }

    private void OnDestroy()
    {
        // Clear the cloak and cooldown timers when this object is destroyed so their Stopped
        // handlers do not run on a destroyed object.
        this.cloakTimer.Clear();
        this.CooldownTimer.Clear();
    }

    public void Use()
    {
        // Use does nothing while the cooldown is ticking, so repeated calls during a cooldown
        // neither cloak again nor restart it.
        if (false == this.CooldownTimer.IsTicking)
        {
            this.CooldownTimer.StartOver(0.0f);
            this.Conceal();
        }
    }

    [Client]
    private void Conceal()
    {
        this.CmdConceal();
    }

    [Command]
    private void CmdConceal()
    {
        this.ConcealCommon();

        // The cloak length is measured from the moment the server handles the command.
        this.cloakTimer.StartOver(0.0f);

        this.RpcConceal();
    }

    [ClientRpc]
    private void RpcConceal()
    {
        this.ConcealCommon();
    }

    private void ConcealCommon()
    {
        // Every renderer in the avatar's hierarchy gets the same alpha, whatever alpha it had
        // before.
        foreach (var suitRenderer in this.avatar.GetComponentsInChildren<Renderer>())
        {
            suitRenderer.material.color = suitRenderer.material.color.ReplaceAlpha(this.cloakAlpha);
        }

        if (null != this.avatar.Overlay)
        {
            this.avatar.Overlay.Hide();
        }

        if (null != GetComponent<AudioSource>())
        {
            // Play is called only when Awake assigned the persistent clip to the source.
            if (null != this.persistentSoundEffect)
            {
                GetComponent<AudioSource>().Play();
            }

            if (null != this.activationSoundEffect)
            {
                GetComponent<AudioSource>().PlayOneShot(this.activationSoundEffect);
            }
        }
    }

    [Server]
    private void Reveal()
    {
        this.RevealCommon();

        this.RpcReveal();
    }

    [ClientRpc]
    private void RpcReveal()
    {
        this.RevealCommon();
    }

    private void RevealCommon()
    {
        foreach (var suitRenderer in this.avatar.GetComponentsInChildren<Renderer>())
        {
            // Opacity goes back to exactly 1.0 for every renderer.
            suitRenderer.material.color = suitRenderer.material.color.ReplaceAlpha(1.0f);
        }

        if (null != this.avatar.Overlay)
        {
            this.avatar.Overlay.Show();
        }

        if (null != GetComponent<AudioSource>())
        {
            if (null != this.persistentSoundEffect)
            {
                // This Stop matches the Play in ConcealCommon and only happens under the same
                // condition.
                GetComponent<AudioSource>().Stop();
            }

            if (null != this.deactivationSoundEffect)
            {
                GetComponent<AudioSource>().PlayOneShot(this.deactivationSoundEffect);
            }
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

    private void OnConcealedPlayer(System.EventArgs e)
    {
        var handler = this.ConcealedPlayer;
        if (null != handler)
        {
            handler(this, e);
        }
    }

    private void OnRevealedPlayer(System.EventArgs e)
    {
        var handler = this.RevealedPlayer;
        if (null != handler)
        {
            handler(this, e);
        }
    }
}
