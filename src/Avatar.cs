/*
 * Networked player avatar: the server fills the synced name, team, model, skin and appearance
 * reward ids, and a shared setup turns them into a pooled model, a skin texture, a resolved
 * appearance and an attached goop soaker. The server runs that setup when it starts the object and
 * other clients run it when they start it, so a host builds it once. Clients borrow an identity
 * overlay that shows once the match is in play, while the local player hands its overlay back and
 * enables its own camera and listener. Each LateUpdate turns movement velocity into animation
 * blends, and network destruction returns pooled pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class Avatar : NetworkBehaviour
{
	[SerializeField]
	private GameObject goopSoakerPrefab;
	[SyncVar]
	private string gameName;
	/// <summary>
	/// Clients receive changes through SyncTeamName, which must assign the field itself and then
	/// re-textures the suit for the new team.
	/// </summary>
	[SyncVar(hook = "SyncTeamName")]
	private string teamName;
	[SyncVar]
	private string modelName;
	[SyncVar]
	private string skinName;

	/// <summary>
	/// Filled on the server by Initialize and synced to clients, where StartCommon reads it to
	/// build Appearance.
	/// </summary>
	private SyncListInt appearanceRewardIds = new SyncListInt();
	private Match match;
	private IdentityOverlayProvider overlayProvider;	// UI overlay to display above player
	private CharacterMovement movement;

	/// <summary>
	/// Holds forwardBackSpeed from the last frame spent moving on the ground, so idle frames can
	/// still read it.
	/// </summary>
	private float lastFrameFrontBackSpeed;

    public string GameName
    {
		get { return gameName; }
    }

	public string TeamName
    {
		get { return teamName; }
    }

	public string ModelName
    {
		get { return modelName; }
    }

	public string SkinName
    {
		get { return skinName; }
    }

    public Appearance Appearance
    {
        get;
        protected set;
    }

	public AvatarModel AvatarModel
    {
		get;
		protected set;
    }

	public Renderer SuitRenderer
    {
		get;
		protected set;
    }

	public GoopSoaker GoopSoaker
    {
		get;
		protected set;
    }

	public IdentityOverlay Overlay
    {
		get;
		protected set;
    }

	public GameObject JetPackGameObject
	{
		get;
		protected set;
	}

	public Renderer JetPackRenderer
	{
		get;
		protected set;
	}

	public ParticleSystem[] JetPackParticleSystems
	{
		get;
		protected set;
	}

	public Camera PlayerCamera
	{
		get;
		protected set;
	}

	public AudioListener PlayerListener
	{
		get;
		protected set;
	}

	private void Awake()
    {
		overlayProvider = FindObjectOfType<IdentityOverlayProvider>();
		// match is only assigned inside this callback; OnStartClient and CmdSetTeam dereference
		// it, so they rely on the callback having already run.
		FindObjectOfType<MatchProvider>().ProvideMatch<Match>(providedMatch => match = providedMatch);
	}

	private void StartCommon()
    {
		name = string.Format("Player ({0})", GameName);

		// Request the avatar model from the pool.
		AvatarProvider avatarProvider = FindObjectOfType<AvatarProvider>();
		// The model is keyed by ModelName, and OnNetworkDestroy gives it back under the same name.
		AvatarModel = avatarProvider.TakeModel(ModelName);
		AvatarModel.gameObject.SetActive(true);
		AvatarModel.transform.position = transform.position;		// Move to avatar position in scene
		AvatarModel.transform.rotation = transform.rotation;		// Align to avatar rotation in scene
		AvatarModel.transform.parent = transform;						// Become child of avatar
		AvatarModel.transform.localScale = Vector3.one;             // Make sure avatars appear at the right size if the prefab was mirrored under the Avatar object
		
		// Every avatar disables its camera and listener; OnStartLocalPlayer turns them back on
		// only for the local player, so only one of each stays active.
		PlayerCamera = GetComponentInChildren<Camera>();
		PlayerCamera.enabled = false;

		PlayerListener = PlayerCamera.GetComponent<AudioListener>();
		PlayerListener.enabled = false;

		// Only direct children of the model are searched; if several are named JetPack, the last
		// one wins, and the jet pack starts hidden.
		foreach (Transform child in AvatarModel.transform)
        {
			if (child.gameObject.name == "JetPack")
            {
				JetPackGameObject = child.gameObject;
			}
        }

		if (JetPackGameObject != null)
        {
			JetPackParticleSystems = JetPackGameObject.GetComponentsInChildren<ParticleSystem>();
			JetPackRenderer = JetPackGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			JetPackGameObject.SetActive(false);
		}

		// With model "A", skin "B" and team "Red" the pieces are "A", "B" and " Red"; with no team
		// the third piece is empty, giving the team-less texture.
		Texture2D texture = ResourceProvider.Load<Texture2D>("Avatars/{0}/{1}{2}", ModelName, SkinName,
							string.IsNullOrEmpty(TeamName) ? string.Empty : " " + TeamName);

		// Reading renderer.material gives each renderer its own material instance, so retexturing
		// one avatar leaves others alone; SuitRenderer ends as the last matching renderer.
		foreach (Renderer renderer in AvatarModel.GetComponentsInChildren<Renderer>())
		{
			if(renderer.material.name.StartsWith("Player Avatar"))
            {
				renderer.material.mainTexture = texture;
				SuitRenderer = renderer;
            }
		}

		RewardsService rewardsService = RewardsService.rewardsService;
		try
		{
			// Select is lazy, so each First below reruns it and calls GetReward again; a missing
			// category makes First throw and a wrong reward type makes the cast throw, and both
			// land in the catch.
			IEnumerable<Reward> appearanceRewards = appearanceRewardIds
				.Select(id => rewardsService.GetReward(id));
			Appearance = new Appearance(
				(HairReward)appearanceRewards.First(r => r.Category == RewardCategory.Hair),
				(EyeReward)appearanceRewards.First(r => r.Category == RewardCategory.Eye),
				(EarReward)appearanceRewards.First(r => r.Category == RewardCategory.Ear),
				(NoseReward)appearanceRewards.First(r => r.Category == RewardCategory.Nose),
				(MouthReward)appearanceRewards.First(r => r.Category == RewardCategory.Mouth),
                (HeadReward)appearanceRewards.First(r => r.Category == RewardCategory.Head),
                (ExtraReward)appearanceRewards.First(r => r.Category == RewardCategory.Extras),
				(ShirtReward)appearanceRewards.First(r => r.Category == RewardCategory.Shirt),
                (BackgroundReward)appearanceRewards.First(r => r.Category == RewardCategory.Background),
                (SpacesuitReward)appearanceRewards.First(r => r.Category == RewardCategory.Spacesuit),
                rewardsService.GetRewardSprite);
		}
		catch (Exception ex)
		{
			Debug.LogWarningFormat("Failed to load custom appearance; falling back on default appearance.\n{0}", ex);

			try
            {
				// Falls back to the model's own default ids; if that also throws, Appearance stays
				// null for anything that reads it.
				IEnumerable<Reward> defaultRewards = AvatarModel.DefaultAppearanceRewardIds.Select(id => rewardsService.GetReward(id));
				Appearance = new Appearance(
                (HairReward)defaultRewards.First(r => r.Category == RewardCategory.Hair),
                (EyeReward)defaultRewards.First(r => r.Category == RewardCategory.Eye),
                (EarReward)defaultRewards.First(r => r.Category == RewardCategory.Ear),
                (NoseReward)defaultRewards.First(r => r.Category == RewardCategory.Nose),
                (MouthReward)defaultRewards.First(r => r.Category == RewardCategory.Mouth),
                (HeadReward)defaultRewards.First(r => r.Category == RewardCategory.Head),
                (ExtraReward)defaultRewards.First(r => r.Category == RewardCategory.Extras),
                (ShirtReward)defaultRewards.First(r => r.Category == RewardCategory.Shirt),
                (BackgroundReward)defaultRewards.First(r => r.Category == RewardCategory.Background),
                (SpacesuitReward)defaultRewards.First(r => r.Category == RewardCategory.Spacesuit),
					rewardsService.GetRewardSprite);
			}
			catch (Exception ex2)
            {
				Debug.LogErrorFormat("Failed to load default appearance; reliant components may behave erroneously.\n{0}", ex2);
				Appearance = null;
			}
		}

		// movement is fetched before the animation check because LateUpdate reads it whenever
		// CharacterAnimation exists.
		movement = GetComponent<CharacterMovement>();
		if (AvatarModel.CharacterAnimation != null)
		{
			AvatarModel.CharacterAnimation.enabled = true;
			// Movement clips loop, the jump clips hold their last frame until crossfaded away, and
			// fall plays once.
			AvatarModel.CharacterAnimation["root"].wrapMode = WrapMode.Loop;
			AvatarModel.CharacterAnimation["viewidle"].wrapMode = WrapMode.Loop;
			AvatarModel.CharacterAnimation["forward"].wrapMode = WrapMode.Loop;
			AvatarModel.CharacterAnimation["backward"].wrapMode = WrapMode.Loop;
			AvatarModel.CharacterAnimation["jump"].wrapMode = WrapMode.ClampForever;
			AvatarModel.CharacterAnimation["standjump"].wrapMode = WrapMode.ClampForever;
			AvatarModel.CharacterAnimation["fall"].wrapMode = WrapMode.Once;

			// These handlers stay subscribed for the avatar's life; "land" gets no wrap mode here.
			movement.Jumping += (sender, e) =>
			{
				AvatarModel.CharacterAnimation.CrossFade("jump", 0.1f);
			};

			movement.Fell += (sender, e) =>
			{
				AvatarModel.CharacterAnimation.CrossFade("land", 0.1f);
			};
		}

		if (goopSoakerPrefab != null)
		{
			// The soaker is not pooled; its local transform is reset so it sits exactly on
			// GoopSoakerParent, and OnNetworkDestroy destroys it.
			GameObject goopSoakerObject = Instantiate(goopSoakerPrefab);
			goopSoakerObject.transform.parent = AvatarModel.GoopSoakerParent;
			goopSoakerObject.transform.localPosition = Vector3.zero;
			goopSoakerObject.transform.localRotation = Quaternion.identity;
			goopSoakerObject.transform.localScale = Vector3.one;

			GoopSoaker = goopSoakerObject.GetComponent<GoopSoaker>();
		}
	}

	public override void OnStartClient()
	{
		// A host's avatar was built in OnStartServer: one model and one goop soaker.
		if (!isServer)
			StartCommon();

		// Every client avatar takes an overlay, hidden until play; the local player gives it
		// straight back in OnStartLocalPlayer.
		Overlay = overlayProvider.TakeOverlay();
		Overlay.Represent(this);
		Overlay.Hide();

		// If play has already begun the overlay shows now; otherwise the MatchStarted handler
		// shows it, and that handler is never removed, hence its null check.
		if (match.Phase == MatchPhase.Play)
		{
			if (Overlay != null)
			{
				Overlay.Show();
			}
		}
		else
		{
			match.MatchStarted += (sender, e) =>
			{
				// A null check is useful here since the Avatar may
				// be destroyed before the match officially begins.
				if (Overlay != null)
				{
					Overlay.Show();
				}
			};
		}
	}

	public override void OnStartLocalPlayer()
	{
		PlayerCamera.enabled = true;
		PlayerListener.enabled = true;

		// SuitRenderer comes from StartCommon and must be non-null here.
		SuitRenderer.gameObject.layer = 10;

		// Don't destroy a local player's overlay
		overlayProvider.GiveOverlay(Overlay);
		// Clearing the field keeps the MatchStarted handler and OnNetworkDestroy from touching an
		// overlay now back in the pool.
		Overlay = null;
	}

	public override void OnStartServer()
	{
		StartCommon();
	}

	public override void OnNetworkDestroy()
    {
		// Destroy goop soaker since it is not in a pool.
		if (GoopSoaker != null)
        {
			Destroy(GoopSoaker.gameObject);
		}

		// Give the avatar model skeleton back to the pool.
		AvatarProvider avatarProvider = FindObjectOfType<AvatarProvider>();
		// If no provider is found in the scene, the model is simply not returned.
		if (avatarProvider != null)
        {
			avatarProvider.GiveModel(ModelName, AvatarModel);
		}

		// Don't return local players to the overlay pool.
		if (isClient)
		{
			// The local player's Overlay is already null, so only remote avatars return theirs.
			if (overlayProvider != null && Overlay != null)
			{
				// Hide and return the overlay to the pool, and cleared so the MatchStarted handler
				// does not show it once another avatar takes it.
				overlayProvider.GiveOverlay(Overlay);
				Overlay = null;
			}
		}
	}

	private void LateUpdate()
	{
		if (AvatarModel.CharacterAnimation != null)
		{
			// Velocity is taken into the avatar's local space, then each axis is mapped from
			// ±groundSpeed to ±1; with groundSpeed 5, local z of 5 gives 1 then -1 (forward), and
			// z of -2.5 gives 0.25 then 0.5.
			Vector3 localVelocity = movement.transform.InverseTransformDirection(movement.Velocity);
			// Left/right velocity is specified as to be between -1 (left) and 1 (right).
			float sideStepSpeed = localVelocity.x.InverseLerp(-movement.groundSpeed, movement.groundSpeed).Lerp(-1, 1);
			// Forward/backward velocity is specified to be between -1 (forward) and 1 (backward).
			float forwardBackSpeed = localVelocity.z.InverseLerp(-movement.groundSpeed, movement.groundSpeed).Lerp(1, -1);
			// Up/down velocity is specified to be between -1 (up) and 1 (down).
			float upDownSpeed = localVelocity.y.InverseLerp(-movement.groundSpeed, movement.groundSpeed).Lerp(1, -1);

			// Only horizontal speed decides moving versus idle; in the air, upDownSpeed of zero or
			// more means not rising, so fall plays, and rising plays a jump clip.
			if (movement.Velocity.WithoutY().sqrMagnitude > 0)
			{
				// The player is moving while grounded.
				if (!movement.IsAirborne)
				{
					lastFrameFrontBackSpeed = forwardBackSpeed;

					float forwardWeight, backwardWeight;
					// The signed value is split into two weights, so -0.6 gives forward 0.6 and
					// backward 0; sidestep uses only the magnitude, so left and right share one
					// clip.
					if (forwardBackSpeed < 0)
					{
						forwardWeight = Mathf.Abs(forwardBackSpeed);
						backwardWeight = 0;
					}
					else if (forwardBackSpeed > 0)
					{
						backwardWeight = Mathf.Abs(forwardBackSpeed);
						forwardWeight = 0;
					}
					else
					{
						forwardWeight = 0;
						backwardWeight = 0;
					}
					float sideStepWeight = Mathf.Abs(sideStepSpeed);

					AvatarModel.CharacterAnimation.Blend("forward", forwardWeight, 0.1f);
					AvatarModel.CharacterAnimation.Blend("sidestep", sideStepWeight, 0.1f);
					AvatarModel.CharacterAnimation.Blend("backward", backwardWeight, 0.1f);
				}
				else if (upDownSpeed >= 0)
				{
					AvatarModel.CharacterAnimation.CrossFade("fall", 0.1f);
				}
				else
				{
					AvatarModel.CharacterAnimation.CrossFade("jump", 0.1f);
				}
			}
			else
			{
				// The player is idle while grounded.
				if (!movement.IsAirborne)
				{
					if(lastFrameFrontBackSpeed < 0)
                    {
						AvatarModel.CharacterAnimation.CrossFade("backward", 0.1f);
					}
					AvatarModel.CharacterAnimation.CrossFade("root", 0.1f);
				}
				else if (upDownSpeed >= 0)
				{
					AvatarModel.CharacterAnimation.CrossFade("fall", 0.1f);
				}
				else
				{
					AvatarModel.CharacterAnimation.CrossFade("standjump", 0.1f);
				}
			}
		}
	}
    #region Data methods
    /// <summary>
    /// Runs only on the server; StartCommon on the server reads these values in OnStartServer, so
    /// they must be set before the object is spawned. Ids are appended as given, duplicates
    /// included.
    /// </summary>
    [Server]
	public void Initialize(string gameName, string teamName, string modelName, string skinName, int[] appearanceRewardIds)
	{
		this.gameName = gameName;
		this.teamName = teamName;
		this.modelName = modelName;
		this.skinName = skinName;

		foreach (int id in appearanceRewardIds)
		{
			this.appearanceRewardIds.Add(id);
		}
	}

	/// <summary>
	/// Commands go from the client that owns this avatar to the server, which decides the team.
	/// </summary>
	[Client]
	public void ChangeTeam(string teamName)
	{
		CmdSetTeam(teamName);
	}

	[Command]
	private void CmdSetTeam(string teamName)
	{
		// The match may refuse the change; teamName is set only when the match's record agrees,
		// and the SyncVar then carries it to clients.
		match.SetPlayerTeam(GameName, teamName);
		if (match.PlayersByName[GameName].TeamName == teamName)
		{
			this.teamName = teamName;
		}
	}

	/// <summary>
	/// Rebuilds the texture path the same way StartCommon does and applies it to every matching
	/// renderer, leaving SuitRenderer as it was.
	/// </summary>
	private void SyncTeamName(string newValue)
	{
		teamName = newValue;
		Texture2D texture = ResourceProvider.Load<Texture2D>("Avatars/{0}/{1}{2}", ModelName, SkinName,
							string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName.Prepend(" "));
		foreach (Renderer renderer in AvatarModel.GetComponentsInChildren<Renderer>())
		{
			if (renderer.material.name.StartsWith("Player Avatar"))
			{
				renderer.material.mainTexture = texture;
			}
		}
	}
	#endregion
}
