// Stand-in for the engine's scene files: what the player of "Space Arena Client" sees and handles (HUD, overlays, control schemes, camera, tutorial).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityPlayer
{
	public static partial class Scenes
	{
		static readonly string[] teamNames = { "Blue", "Red", "Green", "Yellow" };
		static readonly Color[] teamColors = { new Color(0f, 0f, 1f), Color.red, Color.green, new Color(1f, 0.92f, 0.016f) };

		/// <summary>The client scene's input (under its provider), control schemes and HUD canvas.</summary>
		static void Hud(Transform provider)
		{
			Make("Input Provider", provider, typeof(InputProvider));
			ControlSchemes();

			var canvas = Make("HUD", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(HUD),
				typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(MessageController), typeof(FullScreenManager));
			canvas.tag = "HUD";
			var hud = canvas.transform;
			canvas.GetComponent<MessageController>().messageText = Label("Message", hud);
			Dialog(hud);
			var leaderboard = LeaderboardOverlay(hud);
			var connecting = Make("Connecting", hud, typeof(RectTransform));
			Label("Connecting Text", connecting.transform, "Connecting to the game server...");
			var countdown = Make("Countdown Timer", hud, typeof(RectTransform), typeof(CanvasGroup));
			var timeBox = Make("Time Box", hud, typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			var answer = Make("Answer Response", hud, typeof(RectTransform), typeof(CanvasGroup));
			Label("Answer", answer.transform);
			var lane = Make("Lane Label", hud, typeof(RectTransform));
			var view = canvas.GetComponent<HUD>();
			var cancel = Press("Cancel Connecting", connecting.transform, view.ReturnToMainMenuButtonPressed, "Cancel");
			var time = Label("Time", timeBox.transform);
			time.gameObject.SetActive(false);
			// The HUD shows the board's own button when the match ends.
			var backToMainMenu = leaderboard.transform.Find("Back To Main Menu").gameObject;
			backToMainMenu.SetActive(false);
			var teleporting = Label("Teleporting", hud, "Teleporting...").gameObject;
			teleporting.SetActive(false);
			view.Set("musicSource", canvas.GetComponent<AudioSource>())
				.Set("gameNameText", Label("Welcome", hud))
				.Set("countdownTimerGameObject", countdown)
				.Set("countdownText", Label("Countdown", countdown.transform))
				.Set("timeBoxGameObject", timeBox)
				.Set("timeboxCanvasGroup", timeBox.GetComponent<CanvasGroup>())
				.Set("timeText", time)
				.Set("answerResponsePanel", answer)
				.Set("leaderboardOverlay", leaderboard)
				.Set("cancelConnectingButton", cancel)
				.Set("teamColors", teamColors)
				.Set("powerUpButtonGameObjects", new[] { PowerUpButton<FreezeTrap>("Freeze Mine", hud), PowerUpButton<BoostPad>("Boost Mine", hud), PowerUpButton<Cloak>("Cloak", hud) })
				.Set("sendRateText", Label("Send Rate", hud))
				.Set("laneLabelObject", lane)
				.Set("laneImage", Make("Lane", lane.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>())
				.Set("laneColorSprites", teamNames.Select(name => new Sprite { name = name + " Lane" }).ToArray())
				.Set("connectingToServerOverlay", connecting)
				.Set("connectingToServerTextGameObject", connecting.transform.Find("Connecting Text").gameObject)
				.Set("backToMainMenuButton", backToMainMenu)
				.Set("teleportingNotificationGameObject", teleporting);
			var screen = canvas.GetComponent<FullScreenManager>();
			var fullScreen = Press("Full Screen", hud, screen.FullScreenButtonPressed);
			screen.Set("fullScreenButtonGameObject", fullScreen.gameObject).Set("fullScreenButton", fullScreen);

			RaceProgress(hud);
			TravelOverlays(hud);
			TeamPicker(hud);
			Tutorial(hud, leaderboard);
			Performance(hud);
		}

		/// <summary>The avatar's combat power-ups (the HUD's buttons use them): the goop soaker it holds, the freeze and boost mines it lays, its cloak.</summary>
		static void CombatPowerUps(GameObject avatar, Transform prefabs)
		{
			var soaker = Make("Goop Soaker", prefabs, typeof(GoopSoaker));
			// Its model, which the suit fades out and in as its player warps.
			Make("Goop Soaker Model", soaker.transform, typeof(SkinnedMeshRenderer));
			// The soaker the avatar holds tells its handler that it is the drencher, as it starts.
			avatar.AddComponent<GoopDrencherNetworkHandler>().drencher = soaker.GetComponent<GoopSoaker>();
			soaker.GetComponent<GoopSoaker>().maxCapacity = 10f;
			soaker.GetComponent<GoopSoaker>().consumptionRate = 1f;
			Make("Goop Stream", soaker.transform, typeof(ParticleEmitter), typeof(GoopStream)).GetComponent<GoopStream>().maxVelocityInheritence = 0.5f;
			avatar.GetComponent<Avatar>().Set("goopSoakerPrefab", soaker);

			var freezeMine = Make("Freeze Mine", prefabs, typeof(BoxCollider), typeof(FreezeMine));
			freezeMine.GetComponent<BoxCollider>().isTrigger = true;
			var freeze = freezeMine.GetComponent<FreezeMine>();
			freeze.maxDuration = 60f;
			freeze.deployerImmunityDuration = 2f;
			freeze.freezeDuration = 4f;
			avatar.AddComponent<FreezeTrap>().Set("freezeMineAsset", freezeMine).Set("cooldownDuration", 10f);

			var boostMine = Make("Boost Mine", prefabs, typeof(BoxCollider), typeof(BoostMine));
			boostMine.GetComponent<BoxCollider>().isTrigger = true;
			var boost = boostMine.GetComponent<BoostMine>();
			boost.maxDuration = 60f;
			boost.deployerImmunityDuration = 2f;
			boost.boostAngle = 90f;
			boost.boostSpeed = 20f;
			avatar.AddComponent<BoostPad>().Set("boostMineAsset", boostMine).Set("cooldownDuration", 10f);

			var cloak = avatar.AddComponent<Cloak>();
			cloak.cooldownDuration = 15f;
			cloak.cloakDuration = 5f;
			cloak.cloakAlpha = 0.2f;
		}

		/// <summary>The three control schemes (VelocityClient drives the one the profile names) and their screen fields.</summary>
		static void ControlSchemes()
		{
			var controls = Make("Controls", null);
			Make("Mouse And Keyboard", controls.transform, typeof(MouseAndKeyboardControlScheme));
			var tilt = Make("Tilt And Turn", controls.transform, typeof(TiltControlScheme));
			tilt.GetComponent<TiltControlScheme>().horizontalLookSpeed = 1.5f;
			Make("Gyroscope Control", tilt.transform, typeof(GyroscopeControl));
			Make("Fire Field", tilt.transform, typeof(TapFieldControl)).GetComponent<TapFieldControl>().viableOriginViewportRect = new Rect(0.5f, 0f, 0.5f, 1f);
			Make("Jump Field", tilt.transform, typeof(SlideFieldControl)).GetComponent<SlideFieldControl>().viableOriginViewportRect = new Rect(0f, 0f, 0.5f, 1f);
			var dual = Make("Slide And Tap", controls.transform, typeof(DualFieldControlScheme));
			Make("Move Field", dual.transform, typeof(SlideFieldControl)).GetComponent<SlideFieldControl>().viableOriginViewportRect = new Rect(0f, 0f, 0.5f, 1f);
			Make("View Field", dual.transform, typeof(SlideFieldControl)).GetComponent<SlideFieldControl>().viableOriginViewportRect = new Rect(0.5f, 0f, 0.5f, 1f);
		}

		/// <summary>The dialog the HUD shows for failed joins, disconnects and leaving.</summary>
		static void Dialog(Transform hud)
		{
			var dialog = Make("Modal Panel", hud, typeof(RectTransform), typeof(ModalPanel));
			var panel = Make("Dialog", dialog.transform, typeof(RectTransform), typeof(Image));
			panel.SetActive(false);
			dialog.GetComponent<ModalPanel>()
				.Set("modalPanelObject", panel)
				.Set("modalDialogPanelGameObject", panel)
				.Set("iconImage", Make("Dialog Icon", panel.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>())
				.Set("headingText", Label("Dialog Heading", panel.transform))
				.Set("bodyText", Label("Dialog Body", panel.transform))
				.Set("primaryInputField", Make("Dialog Entry", panel.transform, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>())
				.Set("primaryInputFieldPlaceholderText", Label("Dialog Entry Hint", panel.transform))
				.Set("secondaryInputField", Make("Dialog Second Entry", panel.transform, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>())
				.Set("secondaryInputFieldPlaceholderText", Label("Dialog Second Entry Hint", panel.transform))
				.Set("cancelButton", Press("Cancel", panel.transform, null))
				.Set("cancelButtonCaptionText", panel.transform.Find("Cancel").GetComponentInChildren<Text>(true))
				.Set("defaultButton", Press("OK", panel.transform, null))
				.Set("defaultButtonCaptionText", panel.transform.Find("OK").GetComponentInChildren<Text>(true));
		}

		/// <summary>The end-of-race overlay: the leaderboard's player and team rows, main menu and next match.</summary>
		static LeaderboardOverlay LeaderboardOverlay(Transform hud)
		{
			var overlay = Make("Leaderboard Overlay", hud, typeof(RectTransform), typeof(LeaderboardOverlay)).GetComponent<LeaderboardOverlay>();
			var panel = Make("Leaderboard", overlay.transform, typeof(RectTransform), typeof(Leaderboard));
			var secondRow = Make("Second Row", panel.transform, typeof(RectTransform));
			var teams = Make("Teams", panel.transform, typeof(RectTransform));
			var players = Enumerable.Range(1, 16).Select(rank =>
			{
				var entry = Make("Player " + rank, (rank > 8 ? secondRow : panel).transform, typeof(RectTransform), typeof(LeaderboardPlayerEntry));
				return entry.GetComponent<LeaderboardPlayerEntry>()
					.Set("gameNameText", Label("Player " + rank + " Name", entry.transform))
					.Set("rankText", Label("Player " + rank + " Rank", entry.transform))
					.Set("scoreText", Label("Player " + rank + " Score", entry.transform))
					.Set("backgroundImage", entry.AddComponent<Image>())
					.Set("portraitParent", Make("Portrait", entry.transform, typeof(RectTransform)).GetComponent<RectTransform>());
			}).ToArray();
			var teamEntries = teamNames.Select(team =>
			{
				var entry = Make(team + " Team", teams.transform, typeof(RectTransform), typeof(Image), typeof(LeaderboardTeamEntry));
				return entry.GetComponent<LeaderboardTeamEntry>()
					.Set("teamNameText", Label(team + " Team Name", entry.transform))
					.Set("scoreText", Label(team + " Team Score", entry.transform))
					.Set("backgroundImage", entry.GetComponent<Image>());
			}).ToArray();
			panel.GetComponent<Leaderboard>()
				.Set("playerEntries", players)
				.Set("teamEntries", teamEntries)
				.Set("secondRowPlayerPanelGameObject", secondRow)
				.Set("teamPanelGameObject", teams)
				.Set("teamNames", teamNames)
				.Set("teamColors", teamColors)
				.Set("noTeamColor", new Color(0.5f, 0.5f, 0.5f));
			return overlay
				.Set("leaderboardPanelGameObject", panel)
				.Set("backToMainMenuButtonGameObject", Press("Back To Main Menu", overlay.transform, overlay.LoadMainMenu).gameObject)
				.Set("continueToNextMatchButton", Press("Next Match", overlay.transform, overlay.LoadNextMatch));
		}

		/// <summary>The minimap of the race: a token a player, the local lap and position.</summary>
		static void RaceProgress(Transform hud)
		{
			var overlay = Make("Race Progress", hud, typeof(RectTransform), typeof(RaceProgressOverlay));
			var tokens = Make("Player Tokens", overlay.transform, typeof(RectTransform));
			for (var i = 1; i <= 16; i++)
			{
				var token = Make("Token " + i, tokens.transform, typeof(RectTransform), typeof(PlayerToken));
				token.GetComponent<PlayerToken>().Set("positionText", Label("Token " + i + " Position", token.transform)).Set("localPlayerColor", Color.cyan).Set("remotePlayerColor", Color.white);
			}
			overlay.GetComponent<RaceProgressOverlay>()
				.Set("playerTokenParent", tokens.transform)
				.Set("lapText", Label("Lap", overlay.transform))
				.Set("positionText", Label("Position", overlay.transform));
		}

		/// <summary>The overlays of the travel powers (each binds itself to the local avatar's power when it joins).</summary>
		static void TravelOverlays(Transform hud)
		{
			var jetPack = Make("Jet Pack Overlay", hud, typeof(RectTransform), typeof(JetPackOverlay)).GetComponent<JetPackOverlay>();
			jetPack.hudAnimation = Clips(Make("Jet Pack HUD", jetPack.transform, typeof(RectTransform), typeof(CanvasGroup), typeof(Animation)), "Jet Pack Intro");
			jetPack.readoutLabel = Label("Jet Pack Altitude", jetPack.hudAnimation.transform);
			jetPack.slideAnimation = Clips(Make("Jet Pack Slide", jetPack.hudAnimation.transform, typeof(Animation)), "Tick Slide");
			var speed = Make("Super Speed Overlay", hud, typeof(RectTransform), typeof(SuperSpeedOverlay)).GetComponent<SuperSpeedOverlay>();
			speed.hudAnimation = Clips(Make("Super Speed HUD", speed.transform, typeof(RectTransform), typeof(CanvasGroup), typeof(Animation)), "Super Speed Intro");
			var jump = Make("Super Jump Overlay", hud, typeof(RectTransform), typeof(SuperJumpOverlay)).GetComponent<SuperJumpOverlay>();
			jump.hudAnimation = Clips(Make("Super Jump HUD", jump.transform, typeof(RectTransform), typeof(CanvasGroup), typeof(Animation)), "Super Jump Intro");
			jump.readoutLabel = Label("Super Jump Altitude", jump.hudAnimation.transform);
			jump.spreadAnimation = Clips(Make("Super Jump Spread", jump.hudAnimation.transform, typeof(Animation)), "Chevron Spread");
		}

		/// <summary>The team choice: a toggle a team, one of them on.</summary>
		static void TeamPicker(Transform hud)
		{
			var picker = Make("Team Picker", hud, typeof(RectTransform), typeof(TeamPicker));
			var panel = Make("Team Picker Panel", picker.transform, typeof(RectTransform), typeof(ToggleGroup));
			picker.GetComponent<TeamPicker>()
				.Set("rectTransform", picker.GetComponent<RectTransform>())
				.Set("teamPickerPanelGameObject", panel)
				.Set("currentTeamText", Label("Current Team", panel.transform))
				.Set("teamToggles", teamNames.Select(team =>
				{
					var toggle = Make(team + " Team Toggle", panel.transform, typeof(RectTransform), typeof(Toggle));
					Label(team + " Team Label", toggle.transform, team);
					toggle.GetComponent<Toggle>().group = panel.GetComponent<ToggleGroup>();
					return toggle.GetComponent<Toggle>();
				}).ToArray())
				.Set("teamNames", teamNames);
		}

		/// <summary>The help toggle and its menu: movement and objectives lessons (their clips a step), leaderboard, getting started.</summary>
		static void Tutorial(Transform hud, LeaderboardOverlay leaderboard)
		{
			var tutorial = Make("Tutorial", hud, typeof(RectTransform), typeof(TutorialController), typeof(AudioSource)).GetComponent<TutorialController>();
			var toggle = Make("Help", hud, typeof(RectTransform), typeof(Toggle));
			toggle.SetActive(false);
			var menu = Make("Tutorial Menu", hud, typeof(RectTransform));
			menu.SetActive(false);
			var steps = new[] { "Run Preamble", "Stand Still", "Run Forward", "Run Backward", "Run Left", "Run Right", "Run Finished", "Turn Look Preamble", "Turn Left", "Turn Right",
				"Look Preamble", "Inverted Look Up", "Inverted Look Down", "Look Up", "Look Down", "Turn Look Finished", "Jump", "Finished" };
			var clips = new[] { "Keyboard Controls", "Thumb Controls", "Tilt Controls" }
				.SelectMany(group => steps.SelectMany(step => new[] { group + " " + step, group + " " + step + " Accomplished" }))
				.Concat(new[] { "Stop Tutorial", "Game Objective How To Throw Desktop" }).ToArray();
			var prompt = Make("Help Prompt", hud, typeof(RectTransform), typeof(CanvasGroup));
			Label("Help Prompt Text", prompt.transform, "Press ? for help");
			var guide = Make("Getting Started Guide", hud, typeof(RectTransform));
			Label("Getting Started", guide.transform, "Answer questions at the terminals to move on; goop, freeze and boost the others.");
			guide.SetActive(false);
			Press("Movement Lessons", menu.transform, tutorial.StartMovementTutorial);
			Press("Objectives", menu.transform, tutorial.StartObjectivesTutorial);
			Press("Show Leaderboard", menu.transform, tutorial.ShowLeaderboardOverlay);
			Press("Getting Started Guide", menu.transform, tutorial.ShowGettingStartedGuide);
			Press("How To Throw", menu.transform, tutorial.ShowHowToThrow);
			tutorial
				.Set("desktopTutorialToggleGameObject", toggle)
				.Set("tutorialMenuPanelGameObject", menu)
				.Set("tutorialDropdown", menu)
				.Set("tutorialAnimation", Clips(Make("Lesson", tutorial.transform, typeof(Animation)), clips).Hold())
				.Set("secondsBetweenMovementTutorials", 1f)
				.Set("desktopTutorialPromptGameObject", prompt)
				.Set("leaderboardOverlay", leaderboard)
				.Set("gettingStartedGuideGameObject", guide);
		}

		/// <summary>A HUD button that uses the local avatar's power-up of type T (the Inspector's wiring of the button).</summary>
		static GameObject PowerUpButton<T>(string name, Transform parent) where T : Component, IPowerUp
		{
			return Press(name, parent, () =>
			{
				var avatar = UnityEngine.Object.FindObjectsOfType<Avatar>().FirstOrDefault(a => a.isLocalPlayer);
				if (avatar != null)
					avatar.GetComponent<T>().Use();
			}).gameObject;
		}

		/// <summary>A Text named name, under parent, showing text.</summary>
		static Text Label(string name, Transform parent, string text = "")
		{
			var label = Make(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			label.text = text;
			return label;
		}

		/// <summary>A Button named name, with its caption ("NAME Caption", the name unless given), under parent, that runs onClick (null: its listeners are added by the game).</summary>
		static Button Press(string name, Transform parent, UnityAction onClick, string caption = null)
		{
			var button = Make(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
			Label(name + " Caption", button.transform, caption ?? name);
			if (onClick != null)
				button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>Each clip of the animation lasts a second and then holds its last frame, as a lesson's steps do.</summary>
		static Animation Hold(this Animation animation)
		{
			foreach (AnimationState state in animation)
			{
				// Unity's AnimationClip.length is read-only and comes from the clip's curves, so a
				// blank clip there lasts no time. This stub lets the length be set, which gives
				// each blank lesson clip one second.
				state.clip.length = 1f;
				state.wrapMode = WrapMode.ClampForever;
			}
			return animation;
		}

		/// <summary>The animation with these clips (blank art).</summary>
		static Animation Clips(GameObject holder, params string[] clips)
		{
			var animation = holder.GetComponent<Animation>();
			foreach (var clip in clips)
				animation.AddClip(new AnimationClip { name = clip }, clip);
			return animation;
		}
	}
}
