/*
 * Hosts a match in this process through MatchTests.Host, steps engine frames with Play, and drives
 * the player through text commands given to UnityPlayer.Player.Run. Results are read from scene
 * objects or from the lines of the player's text dump. A rival is a raw TCP client that sends
 * framed AddPlayer and answer messages, so its avatar exists only inside the host. Most tests
 * begin with Race, which returns once the match is in its play phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>The player's experience in the client scene, in one process (the player's -host): controls, camera, HUD, combat power-ups, tutorial; driven by the player's input commands.</summary>
	[Collection("services")]
	public class PlayTests
	{
		/// <summary>
		/// The fixture is taken only so xUnit supplies the collection's shared instance; the body
		/// uses nothing from it.
		/// </summary>
		public PlayTests(ServicesStandIn services)
		{
		}

		/// <summary>
		/// Looked up again on each access, so it is null until the match object exists; Race polls
		/// it for that reason.
		/// </summary>
		static VelocityMatch Match { get { return Object.FindObjectOfType<VelocityMatch>(); } }

		/// <summary>
		/// First throws if no avatar is the local player yet, so callers use it only after Race has
		/// returned.
		/// </summary>
		static Avatar Local { get { return Object.FindObjectsOfType<Avatar>().First(a => a.isLocalPlayer); } }

		static Avatar Named(string gameName) { return Object.FindObjectsOfType<Avatar>().First(a => a.GameName == gameName); }

		static void Run(params string[] commands)
		{
			// Commands run in order, with no frame stepped between them, so two axis commands both
			// take effect on the same next frame.
			foreach (var command in commands)
				UnityPlayer.Player.Run(command);
		}

		/// <summary>What the HUD shows by that name (dump's line), or null.</summary>
		static string Shown(string name)
		{
			// A dump line reads "Text <name>: <value>"; the prefix includes the trailing space, so
			// the value is everything after it.
			var prefix = "Text " + name + ": ";
			// The first matching line wins, and the result is null when none matches (for example
			// before the HUD exists), which lets Play.Until poll it.
			return UnityPlayer.Player.Dump().Split(Environment.NewLine).Where(line => line.StartsWith(prefix)).Select(line => line.Substring(prefix.Length)).FirstOrDefault();
		}

		/// <summary>AdaRacer hosts a race with that control scheme; with a rival, GraceSpeed (another player's program) joins it too. Answers once play has begun.</summary>
		static TcpClient Race(string controls = "MouseAndKeyboard", bool rival = false)
		{
			// The setup lambda sets two players when there is a rival and one otherwise, and
			// stores the control scheme for controller slot 0.
			var port = MatchTests.Host("AdaRacer", () =>
			{
				StateStore.Set("Match Maximum Players", rival ? 2 : 1);
				PlayerPrefs.SetString("VL_ControlScheme 0", controls);
			});
			Play.Until(() => Match != null && Match.PlayersByName.ContainsKey("AdaRacer"));
			// The rival joins before the countdown is awaited, so it is counted among the match's
			// players.
			var other = rival ? Join(port, "GraceSpeed") : null;
			Play.Until(() => Match.Phase == MatchPhase.Countdown);
			// A single five-second step followed by three normal frames must carry the countdown
			// into Play; the assert below fails if the countdown lasts longer.
			Engine.Step(5f);
			Play.Frames(3);
			Assert.Equal(MatchPhase.Play, Match.Phase);
			// Null when there is no rival; using (null) in the callers is legal C# and disposes
			// nothing.
			return other;
		}

		/// <summary>Another player's program joins at the port, as the game's client does (AddPlayer carrying its request), over a plain socket: its avatar lives in the host only.</summary>
		static TcpClient Join(int port, string gameName)
		{
			var request = new NetworkWriter();
			// The player request is serialized first, and its bytes travel as the msgData of the
			// AddPlayer message.
			new PlayerRequestMessage { password = string.Empty, version = "1.1.0", gameName = gameName, teamName = string.Empty, model = "Male", suit = "Default", appearanceRewardIds = new int[0] }.Serialize(request);
			var message = new NetworkWriter();
			new AddPlayerMessage { playerControllerId = 0, msgData = request.ToArray(), msgSize = request.ToArray().Length }.Serialize(message);
			var payload = message.ToArray();
			// The frame is the payload length as a 4-byte int, then the message id as a short,
			// then the payload, all in the machine's byte order; a 20-byte payload gives a 26-byte
			// frame.
			var frame = BitConverter.GetBytes(payload.Length).Concat(BitConverter.GetBytes(MsgType.AddPlayer)).Concat(payload).ToArray();
			// The socket stays open and is returned, so the connection lives until the caller
			// disposes it.
			var socket = new TcpClient("127.0.0.1", port);
			socket.GetStream().Write(frame, 0, frame.Length);
			// Waiting for the avatar as well as the player entry ensures Named can find the rival
			// afterwards.
			Play.Until(() => Match.PlayersByName.ContainsKey(gameName) && Match.PlayersByName[gameName].Avatar != null);
			return socket;
		}

		/// <summary>The highest the local player gets within that many seconds.</summary>
		static float Apex(float seconds)
		{
			// Starting at negative infinity makes the first sampled height the running maximum.
			var apex = float.NegativeInfinity;
			// Height is sampled after each 0.1-second step, about 30 samples for 3 seconds, so a
			// peak between two samples is not seen.
			for (var t = 0f; t < seconds; t += 0.1f)
			{
				Engine.Step(0.1f);
				apex = Mathf.Max(apex, Local.transform.position.y);
			}
			return apex;
		}

		/// <summary>Jumps with the scheme's ascend; with the jetpack on, the same ascend starts and stops its flight.</summary>
		static void JumpsAndFlies(Action ascend)
		{
			// The ground height is read before the jump, so the range below is relative to where
			// the avatar stood.
			var ground = Local.transform.position.y;
			ascend();
			Assert.InRange(Apex(3f), ground + 3f, ground + 6f);
			// Waiting until landed makes the jetpack part start from the ground.
			Play.Until(() => Local.GetComponent<CharacterController>().isGrounded);
			var jetPack = Local.GetComponent<JetPack>();
			Local.GetComponent<MobilitySuit>().SetTravelPowerEnabled(TravelPower.JetPack, true);
			// Two frames let the enabled jetpack take effect before the next ascend.
			Play.Frames(2);
			ascend();
			Play.Frames(3);
			Assert.True(jetPack.IsJetting);
			// A second ascend on the same scheme must stop the jetting that the first one started.
			ascend();
			Play.Frames(3);
			Assert.False(jetPack.IsJetting);
		}

		[Fact]
		public void TheKeyboardSchemeMovesJumpsAndFlies()
		{
			Race();
			var start = Local.transform.position;
			// Both axes are held together, so within 30 frames (half a second) the avatar must
			// have travelled more than 2 units along both z and x.
			Run("axis Vertical 1 0.25", "axis Horizontal 1 0.25");
			Play.Frames(30);
			var moved = Local.transform.position - start;
			Assert.True(moved.z > 2f && moved.x > 2f);

			var yaw = Local.transform.eulerAngles.y;
			// At 10 degrees a frame, three frames add the 30 degrees that the assertion below
			// expects.
			Input.SetAxis("Mouse X", 1f, 0.5f);
			Play.Frames(3);
			// Three frames at 10 degrees a frame (the scheme's look speed 5, the avatar's 2).
			Assert.Equal(yaw + 30f, Local.transform.eulerAngles.y, 3);

			JumpsAndFlies(() => Run("key Space"));
		}

		[Fact]
		public void TheTiltSchemeMovesByTheGyroAndJumpsByATapOnItsJumpField()
		{
			// The device held level (at the neutral tilt), then tilted forward by 20 degrees more.
			Run("tilt 280 0 180");
			// The tilt is set before Race, so the scheme starts out holding the level pose.
			Race("TiltAndTurn");
			var start = Local.transform.position;
			// The first value is raised from 280 to 300 for 30 frames, then returned to level for
			// 60 more; only the net forward travel along z is checked.
			Run("tilt 300 0 180");
			Play.Frames(30);
			Run("tilt 280 0 180");
			Play.Frames(60);
			var moved = Local.transform.position - start;
			Assert.True(moved.z > 2f, "moved " + moved);

			// The pointer is placed first, so each "mouse 0" tap in JumpsAndFlies lands at (0.25,
			// 0.5).
			Run("pointer 0.25 0.5");
			JumpsAndFlies(() => Run("mouse 0"));
		}

		[Fact]
		public void TheSlideSchemeMovesBySlidingOnItsMoveFieldAndJumpsByATapOnItsViewField()
		{
			Race("SlideAndTap");
			var start = Local.transform.position;
			// Pressing at (0.25, 0.3) and then dragging to (0.25, 0.6) is a slide on the left part
			// of the screen, which must move the avatar forward.
			Run("pointer 0.25 0.3", "mouse 0 0.3");
			Play.Frames(3);
			Run("pointer 0.25 0.6");
			Play.Frames(30);
			var moved = Local.transform.position - start;
			Assert.True(moved.z > 2f, "moved " + moved);

			// Taps at (0.75, 0.5) are on the right part of the screen, which serves as the jump
			// tap here.
			Run("pointer 0.75 0.5");
			JumpsAndFlies(() => Run("mouse 0"));
		}

		[Fact]
		public void TabTogglesTheCameraBetweenFirstAndThirdPerson()
		{
			Race();
			var camera = Local.PlayerCamera.transform;
			var pivot = camera.parent;
			// In first person the camera sits exactly at its parent pivot.
			Assert.Equal(pivot.position, camera.position);

			Run("key Tab");
			// Thirty frames give the camera time to pull back more than 3 units; returning to
			// first person is checked after only 3 frames.
			Play.Frames(30);
			Assert.True(Local.GetComponentInChildren<CameraController>().ThirdPersonPerspective);
			Assert.True(Vector3.Distance(pivot.position, camera.position) > 3f);

			Run("key Tab");
			Play.Frames(3);
			Assert.Equal(pivot.position, camera.position);
		}

		[Fact]
		public void TheHostsTeamPickerShowsHerTeamAndMovesHerToAnotherThatTheServerKeeps()
		{
			// Only hosts, without waiting for play, so the team picker is still on screen.
			MatchTests.Host("AdaRacer", () => StateStore.Set("Match Teams", (int)MatchTeams.TeamBased));
			Play.Until(() => Shown("Current Team") == "You're on team: Blue");

			// Clicking Red is checked in the HUD text and the toggles, and then in the server's
			// player and team tables.
			Run("click Red Team Toggle");
			Play.Frames(2);
			Assert.Equal("You're on team: Red", Shown("Current Team"));
			Assert.Contains("Toggle Blue Team Toggle: off", UnityPlayer.Player.Dump());
			Assert.Equal("Red", Match.PlayersByName["AdaRacer"].TeamName);
			Assert.Equal(new[] { "AdaRacer" }, Match.TeamsByName["Red"].PlayerNames);
			Assert.Empty(Match.TeamsByName["Blue"].PlayerNames);
		}

		[Fact]
		public void EscapeDuringPlayOpensTheLeaveDialogWhoseLeaveReturnsToTheHub()
		{
			Race();
			// Her race-progress token, once.
			Assert.Equal("Player Token (AdaRacer)", Object.FindObjectsOfType<PlayerToken>().Single().name);

			// Escape opens the dialog whose OK button is captioned Leave; clicking it must reload
			// the Main Menu scene.
			Run("key Escape");
			Play.Frames(2);
			Assert.Equal("Leave game early?", Shown("Dialog Heading"));
			Assert.Equal("Leave", Shown("OK Caption"));
			Run("click OK");
			Play.Until(() => UnityPlayer.Player.Dump().Contains("ColliderButton Play Button"));
			// The dump's first line names the loaded scenes, so this asserts that Main Menu is the
			// first one listed.
			Assert.StartsWith("Scenes: Main Menu" + Environment.NewLine, UnityPlayer.Player.Dump());
		}

		[Fact]
		public void ScoringShowsOnTheHudAndTheLeaderboard()
		{
			Race();
			// The score goes in directly through the match as a correct terminal answer, and the
			// HUD must show 10 points.
			Match.AddAnswer("AdaRacer", PointsSource.Terminal, true, Local.GetComponent<MobilitySuit>());
			Play.Frames(2);
			Assert.Equal("Correct! 10 points!", Shown("Answer"));

			// Slash opens the menu that holds the Show Leaderboard button.
			Run("key Slash");
			Play.Frames(2);
			Run("click Show Leaderboard");
			Play.Frames(2);
			Assert.Equal("AdaRacer", Shown("Player 1 Name"));
			Assert.Equal("10", Shown("Player 1 Score"));
		}

		[Fact]
		public void TheGoopSoakerGoopsAnotherPlayer()
		{
			// Disposing the returned client closes the rival's connection when the test ends.
			using (Race(rival: true))
			{
				var rival = Named("GraceSpeed").GetComponent<MobilitySuit>();
				// The rival is moved 4 units ahead of the local player, straight in front of the
				// soaker.
				var at = Local.transform.position + Local.transform.forward * 4f;
				Run(string.Format("move GraceSpeed {0} {1} {2}", at.x, at.y, at.z));
				Run("mouse 0");
				Play.Frames(2);
				var announced = 0;
				// The handler is attached after the first shot and counts only the exact
				// announcement, so the assert checks that a hit is announced once.
				Action<LogType, string> logged = (level, text) => announced += text == "[Scoring] AdaRacer gooped GraceSpeed!" ? 1 : 0;
				Debug.Logged += logged;
				Play.Until(() => rival.IsGooped);
				Play.Frames(2);
				Debug.Logged -= logged;
				Assert.Equal(1, announced);
				Assert.Equal("AdaRacer gooped GraceSpeed!", Shown("Message"));
				Run("mouse 0");
				Play.Frames(2);
				// The second "mouse 0" must leave the soaker's particle emitter off.
				Assert.False(Local.GoopSoaker.GetComponentInChildren<ParticleEmitter>().emit);

				Engine.Step(rival.goopDuration);
				Play.Frames(2);
				Assert.False(rival.IsGooped);
			}
		}

		[Fact]
		public void AFreezeMineFreezesAnotherPlayer()
		{
			using (Race(rival: true))
			{
				var rival = Named("GraceSpeed").GetComponent<MobilitySuit>();
				Run("click Freeze Mine");
				Play.Frames(2);

				var mine = Object.FindObjectOfType<FreezeMine>();
				Run(string.Format("move GraceSpeed {0} {1} {2}", mine.transform.position.x, mine.transform.position.y + 1f, mine.transform.position.z));
				Play.Frames(5);
				Assert.True(rival.IsFrozen);
				// Unity's overloaded == makes a destroyed mine compare equal to null, while its
				// serialized fields, such as freezeDuration, can still be read.
				Assert.True(mine == null);

				// Half a second before the freeze ends the rival must still be frozen.
				Engine.Step(mine.freezeDuration - 0.5f);
				Assert.True(rival.IsFrozen);
				Engine.Step(0.5f);
				Play.Frames(2);
				Assert.False(rival.IsFrozen);
			}
		}

		[Fact]
		public void ABoostMineFlingsAnotherPlayer()
		{
			using (Race(rival: true))
			{
				var rival = Named("GraceSpeed");
				Run("click Boost Mine");
				Play.Frames(2);
				var mine = Object.FindObjectOfType<BoostMine>();
				var ground = mine.transform.position.y + 1f;
				Run(string.Format("move GraceSpeed {0} {1} {2}", mine.transform.position.x, ground, mine.transform.position.z));
				Play.Frames(5);
				Assert.True(mine == null);
				// The rival's vertical velocity must equal the mine's boostSpeed to 3 decimal
				// places.
				Assert.Equal(mine.boostSpeed, rival.GetComponent<CharacterMovement>().Velocity.y, 3);
			}
		}

		[Fact]
		public void ADetonatedMineGoesInertAndStaysUntilItsSoundHasPlayed()
		{
			using (Race(rival: true))
			{
				var rival = Named("GraceSpeed");
				Run("click Boost Mine");
				Play.Frames(2);
				var mine = Object.FindObjectOfType<BoostMine>();
				// Reflection sets the detonation clip's length to 1 second, so the inert mine
				// should last exactly one second after it detonates.
				typeof(AudioClip).GetProperty("length").SetValue(mine.detonationSoundEffect, 1f);
				Run(string.Format("move GraceSpeed {0} {1} {2}", mine.transform.position.x, mine.transform.position.y + 1f, mine.transform.position.z));
				Play.Frames(5);
				Assert.Equal(mine.boostSpeed, rival.GetComponent<CharacterMovement>().Velocity.y, 3);
				Assert.True(mine != null);

				Engine.Step(1f);
				Play.Frames(2);
				Assert.True(mine == null);
			}
		}

		[Fact]
		public void ARivalsRightAnswerRefillsNoOtherPlayersGoopSoaker()
		{
			using (var rival = Race(rival: true))
			{
				var soaker = Local.GoopSoaker;
				Run("mouse 0");
				Play.Frames(2);
				Engine.Step(3f);
				Run("mouse 0");
				Play.Frames(2);
				// After two shots the tank must be neither empty nor full, so any refill would
				// change the amount that is compared below.
				var left = soaker.AvailableGoop;
				Assert.InRange(left, 1f, soaker.Capacity - 2f);

				// GraceSpeed's program sends her right answer at a terminal (message 55).
				var answer = new NetworkWriter();
				new AnswerMessage { player = "GraceSpeed", isCorrect = true, color = PowerColor.Red, source = PointsSource.Terminal, sectionIndex = 0 }.Serialize(answer);
				var payload = answer.ToArray();
				// The same framing as Join, with 55 sent as a two-byte message id.
				var frame = BitConverter.GetBytes(payload.Length).Concat(BitConverter.GetBytes((short)55)).Concat(payload).ToArray();
				rival.GetStream().Write(frame, 0, frame.Length);
				// Waiting until the host has scored the answer ensures that the refill, if there
				// were one, has already happened.
				Play.Until(() => Match.GetPlayerScore("GraceSpeed") > 0);
				Play.Frames(2);
				Assert.Equal(left, soaker.AvailableGoop);
			}
		}

		/// <summary>Lays the local player's mine of type T under it and puts the rival on it.</summary>
		static void Lure<T>(string button) where T : Component
		{
			// The mine is laid at the local player, and the rival is placed one unit above it so
			// that it lands on the mine.
			Run("click " + button);
			Play.Frames(2);
			var mine = Object.FindObjectOfType<T>().transform.position;
			Run(string.Format("move GraceSpeed {0} {1} {2}", mine.x, mine.y + 1f, mine.z));
			Play.Frames(5);
		}

		[Fact]
		public void AGoopedPlayerSetsOffNoFreezeMine()
		{
			using (Race(rival: true))
			{
				var rival = Named("GraceSpeed").GetComponent<MobilitySuit>();
				// The rival is gooped before the lure, so the freeze mine must stay laid and the
				// rival must stay unfrozen.
				rival.Goop(Local);
				Lure<FreezeMine>("Freeze Mine");
				Assert.False(rival.IsFrozen);
				Assert.NotNull(Object.FindObjectOfType<FreezeMine>());
			}
		}

		[Fact]
		public void APlayerJustUnfrozenSetsOffNoMineUntilItsImmunityEnds()
		{
			using (Race(rival: true))
			{
				var rival = Named("GraceSpeed").GetComponent<MobilitySuit>();
				// A one-second freeze that has just ended starts the immunity, so the boost mine
				// must survive the rival standing on it.
				rival.Freeze(1f);
				Engine.Step(1f);
				Play.Frames(2);
				Assert.False(rival.IsFrozen);
				Lure<BoostMine>("Boost Mine");
				Assert.NotNull(Object.FindObjectOfType<BoostMine>());

				// The rival stays on the mine, so once immunity runs out the mine must go off and
				// be destroyed.
				Engine.Step(rival.immunityDuration);
				Play.Frames(5);
				Assert.Null(Object.FindObjectOfType<BoostMine>());
			}
		}

		[Fact]
		public void AGoopedPlayersControlsAreLockedUntilTheGoopWearsOff()
		{
			using (Race(rival: true))
			{
				var suit = Local.GetComponent<MobilitySuit>();
				suit.Goop(Named("GraceSpeed"));
				var start = Local.transform.position;
				Run("axis Vertical 1 0.5");
				Play.Frames(40);
				// Forty frames of forward input must leave the gooped avatar exactly where it was.
				Assert.Equal(start, Local.transform.position);

				Engine.Step(suit.goopDuration);
				Play.Frames(2);
				// Input is given again after the goop wears off, and this time must move the
				// avatar forward.
				Run("axis Vertical 1 0.5");
				Play.Frames(40);
				Assert.True(Local.transform.position.z > start.z + 2f);
			}
		}

		[Fact]
		public void TheCloakFadesThePlayerUntilItsTimeRunsOut()
		{
			Race();
			var cloak = Local.GetComponent<Cloak>();
			Run("click Cloak");
			Play.Frames(2);
			// Every child renderer's material alpha must equal cloakAlpha exactly while cloaked,
			// and return to 1 when the cloak's time is up.
			Assert.All(Local.GetComponentsInChildren<Renderer>(), renderer => Assert.Equal(cloak.cloakAlpha, renderer.material.color.a));

			Engine.Step(cloak.cloakDuration);
			Play.Frames(2);
			Assert.All(Local.GetComponentsInChildren<Renderer>(), renderer => Assert.Equal(1f, renderer.material.color.a));
		}

		/// <summary>An appearance whose portrait has that many layers.</summary>
		static Appearance Portrait(int layers)
		{
			var appearance = new Appearance(null, null, null, null, null, null, null, null, null, null, reward => null);
			// The layers are 1x1 sprites built from a null texture; the test checks only which
			// image layers get enabled.
			typeof(Appearance).GetProperty("LayeredPortraitTextures").SetValue(appearance, Enumerable.Range(0, layers).Select(i => Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero)).ToArray());
			return appearance;
		}

		[Fact]
		public void AReusedIdentityOverlayShowsNoPortraitLayerOfItsPreviousAvatar()
		{
			using (Race(rival: true))
			{
				var overlay = Named("GraceSpeed").Overlay;
				var layers = new[] { new GameObject("Back Layer").AddComponent<Image>(), new GameObject("Front Layer").AddComponent<Image>() };
				// Two images are set into the overlay's private layer field, so the enabled flag
				// of each layer can be observed.
				typeof(IdentityOverlay).GetField("portraitImageLayers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(overlay, layers);
				var appearance = typeof(Avatar).GetProperty("Appearance");
				appearance.SetValue(Local, Portrait(2));
				overlay.Represent(Local);
				Assert.All(layers, layer => Assert.True(layer.enabled));

				var rival = Named("GraceSpeed");
				appearance.SetValue(rival, Portrait(1));
				overlay.Represent(rival);
				// A one-layer portrait must disable the second layer that the two-layer portrait
				// had left on, and no appearance must disable both.
				Assert.Equal(new[] { true, false }, layers.Select(layer => layer.enabled));
				appearance.SetValue(rival, null);
				overlay.Represent(rival);
				Assert.All(layers, layer => Assert.False(layer.enabled));
			}
		}

		[Fact]
		public void AClaimedScrollIsFreedOnceTheWheelStopsAndAnInteractionUnclaimedTwiceIsClaimedOnce()
		{
			// No scene is loaded; only the input object, together with its TimeProvider, runs
			// through the frames.
			Play.Fresh();
			var input = new GameObject("Input", typeof(TimeProvider)).AddComponent<InputProvider>();
			Play.Frames(2);
			Input.SetAxis("Mouse ScrollWheel", 1f, 0.1f);
			Play.Frames(1);
			Assert.True(input.ClaimScrolling());
			// Thirty frames with the wheel still lets the claim lapse, so a fresh scroll can be
			// claimed again.
			Play.Frames(30);
			Input.SetAxis("Mouse ScrollWheel", 1f, 0.1f);
			Play.Frames(1);
			Assert.True(input.ClaimScrolling());

			Input.PressMouse(0, 1f);
			Play.Frames(1);
			var id = input.GetUnclaimedInteractions()[0].id;
			Assert.True(input.ClaimInteraction(id));
			// Unclaiming twice must not duplicate the interaction: one claim takes it, and no
			// unclaimed interaction remains.
			input.UnclaimInteraction(id);
			input.UnclaimInteraction(id);
			Assert.True(input.ClaimInteraction(id));
			Assert.False(input.HasUnclaimedInteractions);
		}

		[Fact]
		public void TheMovementLessonRunsThroughItsSteps()
		{
			Race();
			// The lesson's state is read from which animation clip is playing.
			var lesson = Object.FindObjectOfType<TutorialController>().GetComponentInChildren<Animation>();
			Run("key Slash");
			Play.Frames(2);
			Run("click Movement Lessons");
			Play.Frames(2);
			Assert.True(lesson.IsPlaying("Keyboard Controls Run Preamble"));

			// Run forward, back, left, right, turn left, right, look up, down: each held for 3 seconds (the lesson
			// wants one aligned second, after a second's pause), then back to the start, on the ground.
			foreach (var (axis, value) in new[] { ("Vertical", 1f), ("Vertical", -1f), ("Horizontal", -1f), ("Horizontal", 1f), ("Mouse X", -1f), ("Mouse X", 1f), ("Mouse Y", 1f), ("Mouse Y", -1f) })
			{
				Input.SetAxis(axis, value, 3f);
				// Two hundred frames at a sixtieth of a second is about 3.3 seconds, covering the
				// 3-second hold before the avatar is moved back to the start.
				Play.Frames(200);
				Run("move -3 1 0");
			}
			// After the eight holds, a jump must lead the lesson to its finished clip.
			Run("key Space");
			Play.Until(() => lesson.IsPlaying("Keyboard Controls Finished"));
		}

		[Fact]
		public void TheFrameRateShowsInTheMenusAndInTheMatchAndTheBalancerLogsIt()
		{
			var rates = new List<string>();
			Action<LogType, string> logged = (level, text) => { if (text.StartsWith("Framerate is ")) rates.Add(text); };
			Debug.Logged += logged;
			try
			{
				// Frames of a thirtieth, neither fast nor slow enough to change the quality, past the balancer's first sample (15 s).
				Play.Fresh();
				Engine.LoadSceneNow("Main Menu");
				// Sixteen seconds at 30 frames a second passes the balancer's first 15-second
				// sample in each scene.
				Play.Frames(16 * 30, 1f / 30f);
				Assert.EndsWith("; 30.00 FPS; L: Unavailable", Shown("FPS Text"));
				MatchTests.Host("AdaRacer");
				Play.Frames(16 * 30, 1f / 30f);
				Assert.EndsWith("; 30.00 FPS; L: Unavailable", Shown("FPS Text"));
			}
			finally
			{
				// Detached in finally, so a failed assertion leaves no handler on Debug.Logged for
				// later tests.
				Debug.Logged -= logged;
			}
			// Exactly two framerate lines are expected in total across the menu span and the match
			// span.
			Assert.Equal(2, rates.Count);
		}
	}
}
