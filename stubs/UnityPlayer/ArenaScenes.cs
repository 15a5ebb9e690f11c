// Stand-in for the engine's scene files: scenes "Space Arena Server" and "Space Arena Client", and the avatar model assets they use.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace UnityPlayer
{
	public static partial class Scenes
	{
		static readonly string[] avatarModels = { "Female", "Male" };

		/// <summary>The dedicated server's scene: VelocityServer admits players and runs the match on the course; a spectator watches through CameraCycle.</summary>
		static void SpaceArenaServer()
		{
			// The match provider wakes first: the others ask it for the match in their Awake.
			Make("Provider", null, typeof(MatchProvider), typeof(TimeProvider), typeof(VelocityService), typeof(MessageController), typeof(AvatarProvider)).tag = "Provider";
			var prefabs = Prefabs();
			var startingSection = Course();
			var spawnPoints = Make("Spawn Points", null);
			for (var i = 0; i < 8; i++)
			{
				var point = Make("Spawn Point " + (i + 1), spawnPoints.transform, typeof(BoxCollider));
				point.transform.localPosition = new Vector3(2f * (i % 4) - 3f, 1f, 2f * (i / 4));
				point.GetComponent<BoxCollider>().isTrigger = true;
			}
			// The spectator's view: Space cycles it and the joined players' cameras.
			var spectator = Make("Spectator Camera", null, typeof(Camera), typeof(CameraCycle));
			spectator.GetComponent<CameraCycle>().Set("sceneCameras", new[] { spectator.GetComponent<Camera>() });
			Make("Server", null, typeof(VelocityServer)).GetComponent<VelocityServer>()
				.Set("matchPrefab", MatchPrefab(prefabs))
				.Set("secondsBeforeRetryingFailedInitialization", 2f)
				.Set("startingSection", startingSection)
				.Set("playerSpawnLocationsParent", spawnPoints.transform)
				.Set("secondsPerDiscoveryUpdate", 10f)
				.Set("minutesIdleBeforeQuit", 1f)
				.Set("rematchMinutesIdleBeforeQuit", 0.5f)
				.Set("initRoomMinutesIdleBeforeQuit", 0.5f)
				.Set("secondsThresholdRequestingRematch", 10f)
				.Set("maxSecondsIdleAfterMatch", 30f);
		}

		/// <summary>The client's scene: VelocityClient joins the match at "Join Host"/"Join Port".</summary>
		static void SpaceArenaClient()
		{
			var provider = Make("Provider", null, typeof(MatchProvider), typeof(TimeProvider), typeof(PlayerProfile), typeof(VelocityService), typeof(CurriculumProvider), typeof(AvatarProvider));
			provider.tag = "Provider";
			var prefabs = Prefabs();
			var overlay = Make("Identity Overlay", prefabs, typeof(RectTransform), typeof(CanvasGroup), typeof(IdentityOverlay));
			var overlays = Make("Identity Overlays", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(IdentityOverlayProvider));
			overlays.GetComponent<IdentityOverlayProvider>().Set("overlayAsset", overlay).Set("overlayParent", overlays.transform);
			Hud(provider.transform);
			Make("Network Manager", null, typeof(NetworkManager));
			QuestionPresenter();
			var match = MatchPrefab(prefabs);
			Make("Client", null, typeof(VelocityClient), typeof(AudioListener)).GetComponent<VelocityClient>()
				.Set("maxSecondsRetryingConnection", 10f)
				.Set("maxSecondsDisconnecting", 3f)
				.Set("spawnablePrefabs", new[] { match, prefabs.Find("Avatar").gameObject, prefabs.Find("Freeze Mine").gameObject, prefabs.Find("Boost Mine").gameObject });
		}

		/// <summary>The root of the scene's prefabs: inactive, so they stay dormant until Instantiate clones them.</summary>
		static Transform Prefabs()
		{
			var prefabs = Make("Prefabs", null);
			prefabs.SetActive(false);
			return prefabs.transform;
		}

		/// <summary>The match, with its question controller (course sections find it there), and beside it the avatar it gives each player.</summary>
		static GameObject MatchPrefab(Transform prefabs)
		{
			var match = Make("Match", prefabs, typeof(VelocityMatch), typeof(QuestionController));
			match.GetComponent<VelocityMatch>()
				.Set("playerPrefab", AvatarPrefab(prefabs))
				.Set("pointsPerCorrectAnswer", 10)
				.Set("pointsPerCleanse", 5)
				.Set("pointsPerLapPerPlayerBeaten", 10)
				.Set("playerJoinSeconds", 30f)
				.Set("countdownSeconds", 5f)
				.Set("completionLimitSeconds", 60f)
				.Set("secondsBeforeGameReset", 10f)
				.Set("remainingSecondsToWarn", new[] { 30f, 10f })
				.Set("latencyRefreshFrequency", 1f);
			return match;
		}

		/// <summary>A player's avatar: the suit that moves, its travel powers and its camera; the model comes from the AvatarProvider.</summary>
		static GameObject AvatarPrefab(Transform prefabs)
		{
			var avatar = Make("Avatar", prefabs, typeof(Avatar), typeof(MobilitySuit), typeof(SuperSpeed), typeof(SuperJump), typeof(JetPack));
			avatar.tag = "Player";
			var pivot = Make("Camera Pivot", avatar.transform, typeof(CameraController));
			pivot.transform.localPosition = new Vector3(0f, 0.8f, 0f);
			var camera = Make("Camera", pivot.transform, typeof(Camera), typeof(AudioListener));
			camera.tag = "MainCamera";
			CombatPowerUps(avatar, prefabs);
			avatar.GetComponent<CharacterMovement>().correctsSimply = true;
			avatar.GetComponent<CharacterMovement>().horizontalLookSpeed = 2f;
			avatar.GetComponent<CharacterMovement>().verticalLookSpeed = 1f;
			var suit = avatar.GetComponent<MobilitySuit>();
			suit.freezeVisualEffect = Make("Freeze Effect", prefabs, typeof(MeshRenderer));
			suit.goopVisualEffect = Make("Goop Effect", prefabs, typeof(MeshRenderer));
			suit.accumulableGoop = 3;
			suit.goopDuration = 5f;
			suit.immunityDuration = 3f;
			suit.prewarpViewEffectDuration = 0.5f;
			suit.postwarpViewEffectDuration = 0.5f;
			suit.maxWarpEffectFieldOfView = 120f;
			// Travel powers (SuperSpeed and SuperJump keep their editor defaults): the jetpack takes off at 10 m/s and climbs no higher than 14.
			avatar.GetComponent<JetPack>().Set("verticalTakeoffSpeed", 10f).Set("horizontalTakeoffSpeed", 10f).Set("horizontalTakeoffAngle", 45f)
				.Set("decelerationThresholdHeight", 10f).Set("maxHeight", 14f).Set("enhancedGroundAccelerationThrottle", 75f);
			return avatar;
		}

		/// <summary>The assets the arena's code loads from Resources: each avatar model and its skins (blank art).</summary>
		public static UnityEngine.Object Asset(string path, Type type)
		{
			var parts = path.Split('/');
			if (parts.Length != 3 || parts[0] != "Avatars" || Array.IndexOf(avatarModels, parts[1]) < 0)
				return null;
			if (type == typeof(Texture2D))
				return new Texture2D(2, 2) { name = parts[2] };
			if (type != typeof(GameObject) || parts[2] != "Avatar")
				return null;
			var model = new GameObject("Avatar", typeof(AvatarModel), typeof(Animation));
			var animation = model.GetComponent<Animation>();
			foreach (var clip in new[] { "root", "viewidle", "forward", "backward", "sidestep", "jump", "standjump", "fall", "land" })
				animation.AddClip(new AnimationClip { name = clip }, clip);
			Make("Suit", model.transform, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().sharedMaterial = new Material { name = "Player Avatar" };
			Make("Thruster", Make("JetPack", model.transform, typeof(SkinnedMeshRenderer)).transform, typeof(ParticleSystem));
			model.GetComponent<AvatarModel>()
				.Set("characterAnimation", animation)
				// the free reward of each appearance category in the rewards manifest
				.Set("defaultAppearanceRewardIds", new List<int> { 3540, 3530, 3510, 3590, 3580, 3550, 3520, 3600, 3500, 3760 });
			return model;
		}
	}
}
