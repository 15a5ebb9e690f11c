/*
 * Runs a networked player suit's disabled states (freezing and gooping) together with disruption
 * immunity, a synced progress color, travel-power toggles and a timed warp. Each [Server] method
 * changes SyncVars and server state, runs the shared *Common step locally, then sends a ClientRpc
 * so clients run the same step; on a host one copy can run both. Timers built in Awake drive the
 * timed parts: when the freeze or goop timer stops, the server lifts that state and restarts the
 * immunity timer. Immunity is held through Requisition handles from AvailableDisruptionImmunity,
 * one field per cause. QuestionController events lock the local player's controls and hold
 * immunity on the server until the answer comes back.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[RequireComponent(typeof(CharacterMovement))]
public class MobilitySuit : NetworkBehaviour
{
	public Avatar Avatar
	{
		get;
		protected set;
	}

	public CharacterMovement Movement
	{
		get;
		protected set;
	}

	public IPowerUp[] powerUps;

	public Availability AvailableDisruptionImmunity
	{
		get;
		protected set;
	}

	/// <summary>
	/// Only the Availability callbacks built in Awake and Initialize write this; Freeze,
	/// AccumulateGoop and Goop all return early while it is true.
	/// </summary>
	[SyncVar]
	private bool ignoresDisruption;
	public bool IgnoresDisruption
	{
		get
		{
			return ignoresDisruption;
		}
	}

	public GameObject freezeVisualEffect;

	[SyncVar]
	private bool isFrozen;
	
	/// <summary>
	/// A UNet hook replaces the plain assignment on clients, so SyncAccumulatedGoop must store the
	/// new value itself.
	/// </summary>
	[SyncVar(hook = "SyncAccumulatedGoop")]
	private int accumulatedGoop;

	/// <summary>
	/// Cap on accumulatedGoop; reaching it exactly triggers Goop.
	/// </summary>
	public int accumulableGoop;
	public int AccumulatedGoop
	{
		get
		{
			return accumulatedGoop;
		}
	}
	
	[SyncVar]
	private bool isGooped;

	public float goopDuration;
	[HideInInspector]
	public Timer goopTimer;

	public event EventHandler<ProgressColorChangedEventArgs> ProgressColorChanged;
	public event EventHandler Froze;
	public event EventHandler Unfroze;
	public event EventHandler GoopAccumulationChanged;
	public event EventHandler<GoopedEventArgs> Gooped;
	public event EventHandler<UngoopedEventArgs> Ungooped;
	
	public GameObject goopVisualEffect;

	/// <summary>
	/// String form of ProgressColor for syncing; clients parse it back in SyncProgressColor.
	/// </summary>
	[SyncVar(hook = "SyncProgressColor")]
	private string progressColor;
	public PowerColor ProgressColor
	{
		get;
		protected set;
	}

	private VelocityClient client;
	private QuestionController questionController;

	/// <summary>
	/// Read once in Awake to build immunityTimer, so changing it afterwards does not alter that
	/// timer.
	/// </summary>
	public float immunityDuration;

	private Timer freezeTimer;
	private Timer immunityTimer;

	public bool IsFrozen
	{
		get
		{
			return isFrozen;
		}
	}

	public bool IsGooped
	{
		get
		{
			return isGooped;
		}
	}

	/// <summary>
	/// Goop refuses a suit that is frozen or gooped, so the two states never start together through
	/// Goop.
	/// </summary>
	public bool IsDisabled
	{
		get
		{
			return (IsFrozen || IsGooped);
		}
	}

	private void Awake()
	{
		client = FindObjectOfType<VelocityClient>();
		questionController = FindObjectOfType<QuestionController>();

		Movement = GetComponent<CharacterMovement>();
		Avatar = GetComponent<Avatar>();

		// The first callback clears ignoresDisruption and the second sets it; Freeze, Goop and
		// AccumulateGoop read the flag through IgnoresDisruption.
		AvailableDisruptionImmunity = new Availability(() =>
		{
			ignoresDisruption = false;
		},
		() =>
		{
			ignoresDisruption = true;
		});

		TimeProvider provider = GameObject.FindWithTag("Provider").GetComponent<TimeProvider>();
		freezeTimer = new Timer(provider);
		freezeTimer.Stopped += (sender, e) =>
		{
			// Unity's == reports a destroyed component as null, so handlers that outlive this suit
			// do nothing.
			if(this == null)
			{
				return;
			}

			if(isServer)
			{
				Unfreeze();
			}
		};

		goopTimer = new Timer(provider);
		goopTimer.Stopped += (sender, e) =>
		{
			if(this == null)
			{
				return;
			}

			if(isServer)
			{
				// If a cleansing question was asked but the timer still ran out, the reason is
				// CleansingAgentFailed; a correct answer ungoops earlier through
				// PlayerAnsweredQuestionHandler.
				Ungoop((hasUsedCleansingAgent) ? UngoopReason.CleansingAgentFailed : UngoopReason.DurationExpired);
			}
		};

		immunityTimer = new Timer(provider, immunityDuration);
		immunityTimer.Started += (sender, e) =>
		{
			// The null check keeps a single recent-disable hold when the timer is restarted while
			// already running.
			if(recentlyDisabledRequiredDisruptionImmunity == null)
			{
				recentlyDisabledRequiredDisruptionImmunity = AvailableDisruptionImmunity.Require();
			}
		};
		immunityTimer.Stopped += (sender, e) =>
		{
			if(recentlyDisabledRequiredDisruptionImmunity != null)
			{
				recentlyDisabledRequiredDisruptionImmunity.Relinquish();
				recentlyDisabledRequiredDisruptionImmunity = null;
			}
		};

		// This lambda keeps no stored reference and stays subscribed after destruction, hence the
		// null check on this.
		questionController.AskingQuestion += (sender, e) =>
		{
			if(this == null)
			{
				return;
			}

			// On a host both the server and the client raise this for the same question.
			if(isLocalPlayer && e.Avatar == Avatar && askingQuestionRequiredControlsLock == null)
			{
				askingQuestionRequiredControlsLock = client.ControlsLock.Require();
			}
			if(isServer && e.Avatar == Avatar && askingQuestionRequiredDisruptionImmunity == null)
			{
				askingQuestionRequiredDisruptionImmunity = AvailableDisruptionImmunity.Require();
			}
		};
		
		questionController.PlayerAnsweredQuestion += PlayerAnsweredQuestionHandler;

		// isServer is not yet set during Awake, so these server-only handlers are registered where
		// the server is running.
		if(NetworkServer.active)
		{
			// Each cause gets its own Requisition field, so freeze and goop holds are taken and
			// given back independently.
			Gooped += (sender, e) =>
			{
				if(goopedRequiredDisruptionImmunity == null)
				{
					goopedRequiredDisruptionImmunity = AvailableDisruptionImmunity.Require();
				}
			};

			Ungooped += (sender, e) =>
			{
				if(this == null)
				{
					return;
				}

				if(goopedRequiredDisruptionImmunity != null)
				{
					goopedRequiredDisruptionImmunity.Relinquish();
					goopedRequiredDisruptionImmunity = null;
				}
			};

			Froze += (sender, e) =>
			{
				if(frozenRequiredDisruptionImmunity == null)
				{
					frozenRequiredDisruptionImmunity = AvailableDisruptionImmunity.Require();
				}
			};

			Unfroze += (sender, e) =>
			{
				if(this == null)
				{
					return;
				}

				if(frozenRequiredDisruptionImmunity != null)
				{
					frozenRequiredDisruptionImmunity.Relinquish();
					frozenRequiredDisruptionImmunity = null;
				}
			};
		}

		// Needs a child Camera; the warp lambdas capture it, and defaultFieldOfView is restored
		// after the zoom.
		Camera camera = GetComponentInChildren<Camera>();
		defaultFieldOfView = camera.fieldOfView;

		warpTimer = new Timer(provider, prewarpViewEffectDuration);
		afterWarpTimer = new Timer(provider, postwarpViewEffectDuration);
		
		warpTimer.Started += (sender, e) =>
		{
			if(this == null)
			{
				return;
			}

			if(hasAuthority)
			{
				Movement.AcceptsInput = false;

				if(GetComponent<AudioSource>() != null && warpSoundEffect != null)
				{
					GetComponent<AudioSource>().PlayOneShot(warpSoundEffect);
				}
			}
		};
		warpTimer.Ticked += (sender, e) =>
		{
			if(this == null)
			{
				return;
			}

			if(hasAuthority)
			{
				// Zooms from the default field of view toward maxWarpEffectFieldOfView as the
				// pre-warp timer progresses.
				camera.fieldOfView = warpTimer.Progress.Value.Smooth(defaultFieldOfView, maxWarpEffectFieldOfView);
			}
		};
		warpTimer.Stopped += (sender, e) =>
		{
			if(this == null)
			{
				return;
			}

			// The server moves the suit and sends the new pose to clients, while the owning client
			// (on a host, the same copy) gives back input and plays the zoom back to normal.
			if(isServer)
			{
				// The destination and rotation were stored by Warp and are only applied here, once
				// the pre-warp effect ends.
				OverridePosition(warpDestination);
				OverrideRotation(warpRotation);
			}
			if(hasAuthority)
			{
				Movement.AcceptsInput = true;
				afterWarpTimer.StartOver();
			}
		};

		afterWarpTimer.Ticked += (sender, e) =>
		{
			if(this == null)
			{
				return;
			}

			if(hasAuthority)
			{
				camera.fieldOfView = afterWarpTimer.Progress.Value.Smooth(maxWarpEffectFieldOfView, defaultFieldOfView);
			}
		};
		afterWarpTimer.Stopped += (sender, e) =>
		{
			if(this == null)
			{
				return;
			}

			if(hasAuthority)
			{
				camera.fieldOfView = defaultFieldOfView;
			}
		};
	}

	public override void OnStartServer()
	{
		MessageController messaging = FindObjectOfType<MessageController>();

		// The announcement handler is registered only on the server, so each goop is reported
		// once.
		Gooped += (sender, e) =>
		{
			messaging.SendMessageEventToGroup("Scoring", string.Format("{0} gooped {1}!", e.Gooper.GameName, e.GoopedAvatar.GameName), null);
		};
	}

	public override void OnStartClient()
	{
		// Runs the hooks by hand with the values received at spawn, so listeners see the initial
		// goop count and color.
		SyncAccumulatedGoop(accumulatedGoop);

		SyncProgressColor(progressColor);
		
		if(freezeVisualEffect != null)
		{
			// The prefab reference is replaced by a child instance scaled to the suit's height,
			// e.g. suit 2 units tall and effect 0.5 gives ×4.
			freezeVisualEffect = Instantiate(freezeVisualEffect, Avatar.SuitRenderer.bounds.center, Quaternion.identity);
			freezeVisualEffect.transform.parent = transform;
			freezeVisualEffect.transform.localScale *= (Avatar.SuitRenderer.bounds.size.y / freezeVisualEffect.GetComponentInChildren<Renderer>().bounds.size.y);
			freezeVisualEffect.SetActive(false);
		}

		if(goopVisualEffect != null)
		{
			goopVisualEffect = Instantiate(goopVisualEffect, Avatar.SuitRenderer.bounds.center, Quaternion.identity);
			goopVisualEffect.transform.parent = transform;
			goopVisualEffect.transform.localScale *= (Avatar.SuitRenderer.bounds.size.y / goopVisualEffect.GetComponentInChildren<Renderer>().bounds.size.y);
			goopVisualEffect.SetActive(false);
		}
	}

	public AudioClip warpSoundEffect;
	public float prewarpViewEffectDuration;
	public float postwarpViewEffectDuration;
	public float maxWarpEffectFieldOfView;
	public float prewarpGoopSoakerFadeOutDuration;
	public float postwarpGoopSoakerFadeInDuration;

	public override void OnStartLocalPlayer()
	{
		// The soaker fades out during the pre-warp timer and back in after it, only for the local
		// player's own view.
		if(Avatar.GoopSoaker != null)
		{
			SkinnedMeshRenderer goopSoakerRenderer = Avatar.GoopSoaker.GetComponentInChildren<SkinnedMeshRenderer>();
			
			warpTimer.Ticked += (sender, e) =>
			{
				float alpha = warpTimer.ElapsedTime.InverseLerp(0f, prewarpGoopSoakerFadeOutDuration).Lerp(1f, 0f);
				goopSoakerRenderer.material.color = Color.white.ReplaceAlpha(alpha);
			};

			afterWarpTimer.Ticked += (sender, e) =>
			{
				float alpha = afterWarpTimer.ElapsedTime.InverseLerp(0f, postwarpGoopSoakerFadeInDuration);
				goopSoakerRenderer.material.color = Color.white.ReplaceAlpha(alpha);
			};
		}
	}

	/// <summary>
	/// Unhooks the named handler from the scene's QuestionController and clears every timer this
	/// suit created.
	/// </summary>
	private void OnDestroy()
	{
		if(questionController != null)
		{
			questionController.PlayerAnsweredQuestion -= PlayerAnsweredQuestionHandler;
		}

		goopTimer.Clear();
		freezeTimer.Clear();
		immunityTimer.Clear();

		warpTimer.Clear();
		afterWarpTimer.Clear();
	}

	/// <summary>
	/// Set on the server by CmdCleanse and on clients by RpcCleanse, cleared by UngoopCommon: one
	/// cleansing attempt per goop.
	/// </summary>
	private bool hasUsedCleansingAgent;

	/// <summary>
	/// A non-null Requisition marks a hold still outstanding; each Relinquish is followed by
	/// nulling the field so it is given back only once.
	/// </summary>
	private Requisition askingQuestionRequiredDisruptionImmunity;
	private Requisition recentlyDisabledRequiredDisruptionImmunity;
	private Requisition goopedRequiredDisruptionImmunity;
	private Requisition frozenRequiredDisruptionImmunity;

	private Requisition askingQuestionRequiredControlsLock;
	private Requisition goopedRequiredControlsLock;

	/// <summary>
	/// Resets synced state only; timers and outstanding Requisitions are left as they are.
	/// </summary>
	[Server]
	public void Initialize()
	{
		ignoresDisruption = false;
		isFrozen = false;
		isGooped = false;
		accumulatedGoop = 0;
		progressColor = "None";
	}

	private void PlayerAnsweredQuestionHandler(object sender, PlayerAnsweredQuestionEventArgs e)
	{
		// Answering ends the question hold; a Terminal answer starts post-question immunity, and a
		// correct CleansingAgent answer ungoops only if a cleanse was actually requested.
		if(isServer && Avatar == e.Answerer)
		{
			if(askingQuestionRequiredDisruptionImmunity != null)
			{
				askingQuestionRequiredDisruptionImmunity.Relinquish();
				askingQuestionRequiredDisruptionImmunity = null;
			}

			switch(e.PointsSource)
			{
				case PointsSource.Terminal:
					immunityTimer.StartOver();
				break;

				case PointsSource.CleansingAgent:
					if(hasUsedCleansingAgent && e.AnswerIsCorrect)
					{
						Ungoop(UngoopReason.CleansingAgentSucceeded);
					}
				break;
			}
		}
		if(isLocalPlayer && Avatar == e.Answerer && askingQuestionRequiredControlsLock != null)
		{
			askingQuestionRequiredControlsLock.Relinquish();
			askingQuestionRequiredControlsLock = null;
		}
	}

	[Server]
	public void SetProgressColor(PowerColor color)
	{
		ProgressColor = color;
		// The string goes to clients; the server keeps the enum directly.
		progressColor = color.ToString();

		OnProgressColorChanged(new ProgressColorChangedEventArgs(this, ProgressColor));
	}

	private void SyncProgressColor(string newValue)
	{
		progressColor = newValue;

		try
		{
			// Any string that is not a PowerColor name falls back to None instead of throwing.
			ProgressColor = (PowerColor) Enum.Parse(typeof(PowerColor), newValue);
		}
		catch
		{
			ProgressColor = PowerColor.None;
		}

		OnProgressColorChanged(new ProgressColorChangedEventArgs(this, ProgressColor));
	}

	[Server]
	public void SetTravelPowerEnabled(TravelPower travelPower, bool enabled)
	{
		// Only clients toggle the component; a dedicated server's copy is left unchanged.
		RpcTravelPowerChanged(travelPower, enabled);
	}

	[ClientRpc]
	private void RpcTravelPowerChanged(TravelPower travelPower, bool enabled)
	{
		string travelPowerName;
		switch(travelPower)
		{
			case TravelPower.SuperSpeed:
				travelPowerName = "SuperSpeed";
			break;

			case TravelPower.SuperJump:
				travelPowerName = "SuperJump";
			break;

			case TravelPower.JetPack:
				travelPowerName = "JetPack";
			break;

			default:
				travelPowerName = string.Empty;
			break;
		}

		((MonoBehaviour) gameObject.GetComponent(travelPowerName)).enabled = enabled;
	}

	[Server]
	public void OverridePosition(Vector3 position)
	{
		// Sets the server copy, then the RPC repeats it on each client; on a host the same value
		// is applied twice.
		Movement.transform.position = position;

		RpcOverridePosition(position);
	}

	[ClientRpc]
	private void RpcOverridePosition(Vector3 position)
	{
		Movement.transform.position = position;
	}

	[Server]
	public void OverrideRotation(Quaternion rotation)
	{
		Movement.SetRotation(rotation);

		RpcOverrideRotation(rotation);
	}

	[ClientRpc]
	private void RpcOverrideRotation(Quaternion rotation)
	{
		Movement.SetRotation(rotation);
	}

	[Server]
	public void OverrideVelocity(Vector3 velocity)
	{
		Movement.SetVelocity(velocity);

		RpcOverrideVelocity(velocity);
	}

	[ClientRpc]
	private void RpcOverrideVelocity(Vector3 velocity)
	{
		Movement.SetVelocity(velocity);
	}

	[Server]
	public void Freeze(float duration)
	{
		// An immune suit is not frozen at all; freezing an already frozen suit restarts the timer
		// with the new duration.
		if(IgnoresDisruption)
		{
			return;
		}

		isFrozen = true;

		FreezeCommon(duration);

		RpcFreeze(duration);
	}

	[ClientRpc]
	private void RpcFreeze(float duration)
	{
		// Only the copy with authority drives input, so only it stops accepting input.
		if(hasAuthority)
		{
			Movement.AcceptsInput = false;
		}

		FreezeCommon(duration);
	}

	private void FreezeCommon(float duration)
	{
		// Reset with the new duration before Start so a repeated freeze replaces the remaining
		// time.
		freezeTimer.Reset(duration);
		freezeTimer.Start();

		freezeVisualEffect.SetActive(true);

		OnFroze(EventArgs.Empty);
	}

	[Server]
	public void Unfreeze()
	{
		if(!IsFrozen)
		{
			return;
		}

		isFrozen = false;

		// Restarted before UnfreezeCommon raises Unfroze, so the recent-disable hold is requested
		// while the freeze hold is still held.
		immunityTimer.StartOver();

		UnfreezeCommon();

		RpcUnfreeze();
	}

	[ClientRpc]
	private void RpcUnfreeze()
	{
		if(hasAuthority)
		{
			Movement.AcceptsInput = true;
		}

		UnfreezeCommon();
	}

	private void UnfreezeCommon()
	{
		freezeVisualEffect.SetActive(false);

		OnUnfroze(EventArgs.Empty);
	}

	[Server]
	public void AccumulateGoop(Avatar sourceAvatar, int count = 1)
	{
		// Nothing builds up while immune, already gooped or already at the cap.
		if(IgnoresDisruption || IsGooped || AccumulatedGoop >= accumulableGoop)
		{
			return;
		}

		// Clamped to the cap: with cap 3, current 2 and count 5, min(7, 3) gives 3, which equals
		// the cap and goops.
		accumulatedGoop = Mathf.Min(AccumulatedGoop + count, accumulableGoop);

		if(AccumulatedGoop == accumulableGoop)
		{
			Goop(sourceAvatar);
		}
	}

	private void SyncAccumulatedGoop(int newValue)
	{
		accumulatedGoop = newValue;
		OnGoopAccumulationChanged(EventArgs.Empty);
	}

	[Server]
	public void Goop(Avatar gooper)
	{
		// Immune, frozen or gooped suits cannot be gooped.
		if(IgnoresDisruption || IsDisabled)
		{
			return;
		}

		isGooped = true;

		GoopCommon(gooper, goopDuration);

		RpcGoop(gooper.netId, goopDuration);
	}

	[ClientRpc]
	private void RpcGoop(NetworkInstanceId gooperId, float duration)
	{
		if(isLocalPlayer)
		{
			// Runs before the host check, so a host's local player also locks controls.
			goopedRequiredControlsLock = client.ControlsLock.Require();
		}

		// A host's server gooped this same copy already (GoopCommon): it is announced once.
		if(isServer)
		{
			return;
		}

		// The gooper arrives as a network id and is resolved to the client's own copy of that
		// object.
		Avatar gooper = ClientScene.FindLocalObject(gooperId).GetComponent<Avatar>();

		GoopCommon(gooper, duration);
	}

	private void GoopCommon(Avatar gooper, float duration)
	{
		goopTimer.Reset(duration);
		goopTimer.Start();

		goopVisualEffect.SetActive(true);

		OnGooped(new GoopedEventArgs(gooper, Avatar, this));
	}

	[Server]
	public void Ungoop(UngoopReason reason)
	{
		if(!IsGooped)
		{
			return;
		}

		isGooped = false;
		// Accumulation restarts from zero, so the next goop needs the full cap again.
		accumulatedGoop = 0;

		immunityTimer.StartOver();

		UngoopCommon(reason);

		RpcUngoop(reason);
	}

	[ClientRpc]
	private void RpcUngoop(UngoopReason reason)
	{
		if(hasAuthority && goopedRequiredControlsLock != null)
		{
			goopedRequiredControlsLock.Relinquish();
			goopedRequiredControlsLock = null;
		}

		UngoopCommon(reason);
	}

	private void UngoopCommon(UngoopReason reason)
	{
		goopVisualEffect.SetActive(false);

		goopTimer.Pause();

		// Clearing the flag allows one new cleansing attempt on the next goop.
		hasUsedCleansingAgent = false;

		OnUngooped(new UngoopedEventArgs(reason, Avatar, this));
	}

	/// <summary>
	/// Sends the request to the server, which asks a cleansing question only if the suit is gooped
	/// and has not tried yet this goop.
	/// </summary>
	[Client]
	public void Cleanse()
	{
		CmdCleanse();
	}

	[Command]
	private void CmdCleanse()
	{
		if(IsGooped && !hasUsedCleansingAgent)
		{
			hasUsedCleansingAgent = true;

			questionController.AskQuestion(Avatar, -1, PointsSource.CleansingAgent);
			
			RpcCleanse();
		}
	}

	[ClientRpc]
	private void RpcCleanse()
	{
		hasUsedCleansingAgent = true;
	}
	
	/// <summary>
	/// Only stores the pose; the warp timer's Stopped handler moves the suit when the pre-warp
	/// effect ends.
	/// </summary>
	[Server]
	public void Warp(Vector3 destination, Quaternion lookRotation)
	{
		warpDestination = destination;
		warpRotation = lookRotation;

		warpTimer.StartOver();

		RpcWarp();
	}

	private Timer warpTimer;
	private Timer afterWarpTimer;

	private Vector3 warpDestination;
	private Quaternion warpRotation;

	private float defaultFieldOfView;

	[ClientRpc]
	private void RpcWarp()
	{
		// Clients run the timer for the zoom and input lock; on a host it is restarted a second
		// time.
		warpTimer.StartOver();
	}

	/// <summary>
	/// Each raiser checks for null because an event with no subscribers holds a null delegate.
	/// </summary>
	private void OnProgressColorChanged(ProgressColorChangedEventArgs e)
	{
		if(ProgressColorChanged != null)
		{
			ProgressColorChanged(this, e);
		}
	}

	private void OnFroze(EventArgs e)
	{
		if(Froze != null)
		{
			Froze(this, e);
		}
	}

	private void OnUnfroze(EventArgs e)
	{
		if(Unfroze != null)
		{
			Unfroze(this, e);
		}
	}

	private void OnGoopAccumulationChanged(EventArgs e)
	{
		if(GoopAccumulationChanged != null)
		{
			GoopAccumulationChanged(this, e);
		}
	}

	private void OnGooped(GoopedEventArgs e)
	{
		if(Gooped != null)
		{
			Gooped(this, e);
		}
	}

	private void OnUngooped(UngoopedEventArgs e)
	{
		if(Ungooped != null)
		{
			Ungooped(this, e);
		}
	}
}
