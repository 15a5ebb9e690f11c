/*
 * Manages a player's goop tank and spray: start, stop and refill are requested by the owning
 * client, decided on the server, then mirrored to every client, with particle emission toggled to
 * match. While spraying, each instance drains AvailableGoop locally every frame; the server stops
 * the spray at zero, and the stop message carries the server's remaining amount so clients resync.
 * Stream hits become a SoakedPlayer event on all machines plus accumulated goop on the target. It
 * also poses the avatar's arms to follow the vertical look angle.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A device that is able to spew goop and coat Mobility Suits as the primary source of goop.
/// </summary>
public class GoopSoaker : MonoBehaviour {

    private GoopDrencherNetworkHandler netHandler;
    private NetworkInstanceId netID;

    public float maxCapacity;
    public float consumptionRate;

    private QuestionController questionController;
    private Avatar avatar;
    private MobilitySuit suit;
    private CharacterMovement movement;
    private ParticleSystem goopParticles;
    private ParticleEmitter goopEmitter;
    private Transform rightJoint;
    private Transform leftJoint;
    private Quaternion defaultRightLocalRotation;
    private Quaternion defaultLeftLocalRotation;
    private bool isSpewing;

    public event EventHandler Refilled;
    public event EventHandler GoopAvailabilityChanged;
    public event EventHandler Depleted;
    public event EventHandler<SoakedPlayerEventArgs> SoakedPlayer;

    /// <summary>
    /// Gets the current capacity of this goop soaker.
    /// </summary>
    /// <value>The capacity.</value>
    public float Capacity {
        get;
        protected set;
    }

    public float AvailableGoop {
        get;
        protected set;
    }

    private bool hasAuthority {
        get {
            return netHandler.hasAuthority;
        }
    }

	/// <summary>
	/// Capacity and the tank both start at maxCapacity; Start wires up the avatar, joints and
	/// network handler that the other methods rely on.
	/// </summary>
	private void Awake() {
        questionController = FindObjectOfType<QuestionController>();
        questionController.PlayerAnsweredQuestion += RefillOnCorrectAnswer;

        goopParticles = GetComponentInChildren<ParticleSystem>();
        if (goopParticles != null) goopParticles.enableEmission = false;

        goopEmitter = GetComponentInChildren<ParticleEmitter>();
        if (goopEmitter != null) goopEmitter.emit = false;

        isSpewing = false;
        Capacity = maxCapacity;
        AvailableGoop = maxCapacity;
	}

    private void Start() {
        netID = transform.root.GetComponent<NetworkIdentity>().netId;
        avatar = GetComponentInParent<Avatar>();
        suit = GetComponentInParent<MobilitySuit>();
        movement = GetComponentInParent<CharacterMovement>();
        rightJoint = avatar.AvatarModel.RightArmJoint;
        defaultRightLocalRotation = rightJoint.localRotation;
        leftJoint = avatar.AvatarModel.LeftArmJoint;
        defaultLeftLocalRotation = leftJoint.localRotation;
        // The soaker is moved under the suit's NetworkIdentity object, and registering itself on
        // the handler is what lets its commands and RPCs reach this instance.
        var netIdentity = GetComponentInParent<MobilitySuit>().GetComponent<NetworkIdentity>();
        transform.SetParent(netIdentity.transform);

        netHandler = GetComponentInParent<GoopDrencherNetworkHandler>();
        netHandler.drencher = this;
        
        OnGoopAvailabilityChanged(EventArgs.Empty);

        // When this player is gooped, the server stops the spray directly while the owning client
        // asks the server to stop it; other clients wait for the server's message.
        suit.Gooped += (sender, e) => {
            if (netHandler.isServer) {
                StopSpewingAtServer();
            } else if (hasAuthority) {
                StopSpewing();
            }
        };
    }

    /// <summary>
    /// With consumptionRate 5 and a 0.02 s frame the tank drops 0.1 per frame, clamped at 0; on
    /// reaching 0 the server ends the spray.
    /// </summary>
    private void Update() {
        if (isSpewing) {
            AvailableGoop = Mathf.Max(0, AvailableGoop - consumptionRate * Time.deltaTime);
            OnGoopAvailabilityChanged(EventArgs.Empty);
            if (netHandler.isServer && AvailableGoop == 0) {
                StopSpewingAtServer();
            }
        }
    }

    /// <summary>
    /// Look angle plus ArmLookOffset is clamped, e.g. 50 + 10 with a 45 maximum gives 45, and the
    /// two arms turn by opposite signs about their local x axis on top of their rest rotations.
    /// </summary>
    private void LateUpdate() {
        if (transform == null) {
            return;
        }
        var clampedAngle = (movement.VerticalLookAngle + avatar.AvatarModel.ArmLookOffset)
            .Clamp(avatar.AvatarModel.MinArmLookAngle, avatar.AvatarModel.MaxArmLookAngle);
        rightJoint.localRotation = Quaternion.AngleAxis(-clampedAngle, Vector3.right) * defaultRightLocalRotation;
        leftJoint.localRotation = Quaternion.AngleAxis(+clampedAngle, Vector3.right) * defaultLeftLocalRotation;    
    }

    private void OnDestroy() {
        if (questionController != null) {
            questionController.PlayerAnsweredQuestion -= RefillOnCorrectAnswer;
        }
    }

    /// <summary>
    /// Only the server reacts, and only to a correct answer from this avatar at a Terminal; it
    /// grants a third of Capacity, e.g. 10 for a capacity of 30.
    /// </summary>
    private void RefillOnCorrectAnswer(object sender, PlayerAnsweredQuestionEventArgs e) {
        if (netHandler.isServer && e.Answerer == avatar && e.AnswerIsCorrect && e.PointsSource == PointsSource.Terminal) {
            this.Refill(Capacity / 3);
        }
    }

    /// <summary>
    /// Drenches the suit of another player with goop.
    /// </summary>
    /// <param name="otherSuit">Other player's suit.</param>
    public void DrenchSuit(MobilitySuit otherSuit) {
        // Server only; targets that ignore disruption are skipped, otherwise every machine raises
        // SoakedPlayer and the target gets one unit of goop credited to this avatar.
        if (netHandler.isServer && !otherSuit.IgnoresDisruption) {
            DrenchSuitEverywhere(otherSuit.GetComponent<NetworkIdentity>().netId);
            otherSuit.AccumulateGoop(avatar, 1);
        }
    }

    private void DrenchSuitEverywhere(NetworkInstanceId targetID) {
        netHandler.RpcDrenchSuitEverywhere(targetID);
        var target = NetworkServer.FindLocalObject(targetID);
        OnSoakedPlayer(new SoakedPlayerEventArgs(avatar, target.GetComponent<Avatar>(), target.GetComponent<MobilitySuit>()));
    }

    public void DrenchSuitEverywhereRPC(NetworkInstanceId targetID) {
        var target = ClientScene.FindLocalObject(targetID);
        OnSoakedPlayer(new SoakedPlayerEventArgs(avatar, target.GetComponent<Avatar>(), target.GetComponent<MobilitySuit>()));
    }

    /// <summary>
    /// Decides from the local isSpewing flag, which only changes once the server's start or stop
    /// message arrives, so this only sends a request.
    /// </summary>
    public void Toggle() {
        if (isSpewing) {
            StopSpewing();
        } else {             
            StartSpewing();
        }
    }

    public void StartSpewing() {
        netHandler.CmdStartSpewingAtServer();
    }

    /// <summary>
    /// An empty tank cannot start spraying; the request is silently dropped.
    /// </summary>
    public void StartSpewingAtServer() {
        if (netHandler.isServer && AvailableGoop > 0) {
            StartSpewingEverywhere();
        }
    }

    private void StartSpewingEverywhere() {
        GoopStartSpewing msg = new GoopStartSpewing();
        msg.netID = GetComponentInParent<GoopDrencherNetworkHandler>().netId;
        NetworkServer.SendToAll((short)CustomNetworkMsgType.GoopStartSpewing, msg);
        StartSpewingRPC();
    }

    public void StartSpewingRPC() {
        if (goopParticles != null) goopParticles.enableEmission = true;
        if (goopEmitter != null) goopEmitter.emit = true;
        isSpewing = true;
    }

    public void StopSpewing() {
        netHandler.CmdStopSpewingAtServer();
    }

    public void StopSpewingAtServer() {
        if (netHandler.isServer) {
            StopSpewingEverywhere(AvailableGoop);
        }
    }

    private void StopSpewingEverywhere(float remainingAvailableGoop) {
        GoopStopSpewing msg = new GoopStopSpewing();
        msg.netID = GetComponentInParent<GoopDrencherNetworkHandler>().netId;
        msg.remaining = remainingAvailableGoop;
        NetworkServer.SendToAll((short)CustomNetworkMsgType.GoopStopSpewing, msg);
        StopSpewingRPC(remainingAvailableGoop);
    }

    /// <summary>
    /// On clients the server's remaining amount overwrites the locally drained value; Depleted
    /// fires only when the tank is exactly empty after that.
    /// </summary>
    public void StopSpewingRPC(float remainingAvailableGoop) {
        if (goopParticles != null) goopParticles.enableEmission = false;
        if (goopEmitter != null) goopEmitter.emit = false;
        isSpewing = false;
        if (netHandler.isClient) {
            AvailableGoop = remainingAvailableGoop;
            OnGoopAvailabilityChanged(EventArgs.Empty);
        }
        if (AvailableGoop == 0) {
            OnDepleted(EventArgs.Empty);
        }
    }

    /// <summary>
    /// An owning client routes the refill through a command, the server applies it directly when it
    /// lacks authority, and any other caller has no effect.
    /// </summary>
    public void Refill(float amount) {
        if (hasAuthority) {
            netHandler.CmdRefillAtServer(amount);
        } else if (netHandler.isServer) {
            RefillAtServer(amount);
        }
    }

    /// <summary>
    /// NaN, infinite or negative amounts are rejected, and the amount is capped at Capacity before
    /// being sent out.
    /// </summary>
    public void RefillAtServer(float amount) {
        if (float.IsNaN(amount) || float.IsInfinity(amount) || amount < 0) {
            return;
        }
        if (netHandler.isServer) {
            RefillEverywhere(Mathf.Min(amount, Capacity));
        }
    }

    /// <summary>
    /// Clients get the same capped amount by RPC; the tank never exceeds Capacity, e.g. 25
    /// available plus 10 with capacity 30 gives 30.
    /// </summary>
    private void RefillEverywhere(float amount) {
        netHandler.RpcRefillEverywhere(amount);
        AvailableGoop = Mathf.Min(Capacity, AvailableGoop + amount);
        OnGoopAvailabilityChanged(EventArgs.Empty);
        OnRefilled(EventArgs.Empty);
    }

    public void RefillEverywhereRPC(float amount) {
        AvailableGoop = Mathf.Min(Capacity, AvailableGoop + amount);
        OnGoopAvailabilityChanged(EventArgs.Empty);
        OnRefilled(EventArgs.Empty);
    }

    /// <summary>
    /// Each of these helpers raises its event only when it has subscribers.
    /// </summary>
    private void OnRefilled(EventArgs e) {
        if (Refilled != null) {
            Refilled(this, e);
        }
    }

    private void OnGoopAvailabilityChanged(EventArgs e) {
        if (GoopAvailabilityChanged != null) {
            GoopAvailabilityChanged(this, e);
        }
    }

    private void OnDepleted(EventArgs e) {
        if (Depleted != null) {
            Depleted(this, e);
        }
    }

    private void OnSoakedPlayer(SoakedPlayerEventArgs e) {
        if (SoakedPlayer != null) {
            SoakedPlayer(this, e);
        }
    }

}
