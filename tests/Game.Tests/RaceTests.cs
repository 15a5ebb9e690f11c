using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static Game.Tests.MatchTests;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>The race on the course as the scene table builds it: this process as the host (the player's -host), input
	/// commands through the player; a dedicated server's boundary messages and spectator camera.</summary>
	[Collection("services")]
	public class RaceTests : IDisposable
	{
		readonly List<NetworkClient> others = new List<NetworkClient>();
		readonly ServicesStandIn services;

		public RaceTests(ServicesStandIn services)
		{
			this.services = services;
		}

		public void Dispose()
		{
			foreach (var client in others)
				client.Shutdown();
		}

		static Avatar Racer { get { return MatchTests.Match.PlayersByName["AdaRacer"].Avatar; } }

		static MobilitySuit Suit { get { return Racer.GetComponent<MobilitySuit>(); } }

		static T Section<T>() where T : CourseSection { return Object.FindObjectOfType<T>(); }

		static QuestionController Questions { get { return Object.FindObjectOfType<QuestionController>(); } }

		/// <summary>AdaRacer hosts a match of two laps (or as configure stores), alone or with another player of another program, in the starting section behind the line; she races once the countdown is over (the time the game gives its questions to load).</summary>
		int Race(string other = null, Action configure = null)
		{
			var port = Host("AdaRacer", () => { StateStore.Set("Match Maximum Players", other == null ? 1 : 2); configure?.Invoke(); });
			if (other != null)
				Admit(port, other);
			Play.Until(() => MatchTests.Match != null && MatchTests.Match.Phase == MatchPhase.Countdown);
			for (var clock = System.Diagnostics.Stopwatch.StartNew(); MatchTests.Match.Phase != MatchPhase.Play; System.Threading.Thread.Sleep(5))
			{
				Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out");
				Engine.Step(0.1f);
			}
			return port;
		}

		/// <summary>A player of another program (a plain client out of this process's client list: the server doesn't share its objects with it), admitted as gameName.</summary>
		NetworkClient Admit(int port, string gameName)
		{
			var client = Connect(port);
			NetworkClient.allClients.Remove(client);
			others.Add(client);
			AskToJoin(client, gameName);
			Play.Until(() => Joined(gameName));
			// A fixed step sees the new avatar where it spawned (inside the play boundary) before a test moves it.
			Play.Frames(3);
			return client;
		}

		/// <summary>Lands on the landings of the lane at those z, on pillars of that height, one after the other.</summary>
		static void Land(int lane, float height, params float[] rows)
		{
			foreach (var z in rows)
				MoveTo(5f * lane - 7.5f, height + 1f, z);
		}

		/// <summary>The racer's highest point over that many seconds of game time, in frames of a thirtieth.</summary>
		static float Peak(float seconds)
		{
			var peak = float.NegativeInfinity;
			for (var frame = 0; frame < seconds * 30f; frame++)
			{
				Engine.Step(1f / 30f);
				peak = Mathf.Max(peak, Racer.transform.position.y);
			}
			return peak;
		}

		/// <summary>Where the course starts, ahead of the spawn points: the z of its coordinates below is from there.</summary>
		const float Ahead = 100f;

		/// <summary>Puts the racer there, in course coordinates (as her movement would) and lets the physics see it.</summary>
		static void MoveTo(float x, float y, float z)
		{
			UnityPlayer.Player.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "move {0} {1} {2}", x, y, Ahead + z));
			Play.Frames(3);
		}

		/// <summary>Walks into the terminal of the section at that base z and waits for its question.</summary>
		static void AskedAt(float z)
		{
			MoveTo(0f, 1f, z + 2f);
			Play.Until(() => Questions.QuestionPresented.HasValue);
		}

		/// <summary>Clicks the right answer ("Answer 1" to "Answer 4": the lanes Blue, Red, Green, Yellow), or the first wrong one; answers the lane's index.</summary>
		static int Answer(bool right)
		{
			var question = Questions.QuestionPresented.Value;
			var index = Enumerable.Range(0, question.answerIDs.Length).First(i => (question.answerIDs[i] == question.correctAnswerID) == right);
			Assert.Equal(0.0, UnityPlayer.Player.Run("click Answer " + (index + 1)));
			Play.Until(() => !Questions.QuestionPresented.HasValue);
			Play.Frames(10);
			return index;
		}

		[Fact]
		public void ATerminalAsksAQuestionOfTheChosenTopicWhoseJournalOpens()
		{
			Race();
			AskedAt(4f);

			// Topic 12 of pack 5 (MatchTests' host), its textures loaded and shown.
			Assert.Contains(Questions.QuestionPresented.Value.questionID, new[] { 5001, 5002, 5003, 5004, 5005, 5006 });
			var dump = UnityPlayer.Player.Dump();
			Assert.Contains("Button Answer 4", dump);
			// The racer waits at the section's exit checkpoint.
			Assert.Equal(Ahead + 8f, Racer.transform.position.z, 1);
			Play.Until(() => !UnityPlayer.Player.Dump().Contains("Button Journal (not interactable)"));
			UnityPlayer.Player.Run("click Journal");
			Assert.Matches("Text Page Count: 1 / [12]", UnityPlayer.Player.Dump());
		}
		[Fact]
		public void ARightAnswerAtTheStartLineMovesThePlayerIntoTheJetPackSectionAndScores()
		{
			Race();
			AskedAt(4f);
			var lane = Answer(true);

			Assert.Equal(10, MatchTests.Match.GetPlayerScore("AdaRacer"));
			Assert.Contains(Suit, Section<JetPackSection>().CurrentPlayers);
			Assert.Equal((PowerColor)(lane + 1), Suit.ProgressColor);
			Assert.Equal(1, MatchTests.Match.GetLapCount("AdaRacer"));
			Assert.True(Racer.GetComponent<JetPack>().enabled);
			Assert.False(Object.FindObjectOfType<VelocityClient>().ControlScheme.IsLocked);
		}

		[Fact]
		public void AWrongAnswerRegressesThePlayerToTheLauncherSectionsExit()
		{
			Race();
			AskedAt(4f);
			Answer(false);

			Assert.Equal(0, MatchTests.Match.GetPlayerScore("AdaRacer"));
			Assert.Contains(Suit, Section<LauncherSection>().CurrentPlayers);
			Assert.Equal(Ahead + 110f, Racer.transform.position.z, 0);
		}

		[Fact]
		public void TheThirdWrongAnswerMovesThePlayerOnAnyway()
		{
			Race();
			for (var answer = 0; answer < 3; answer++)
			{
				Assert.Contains(Suit, Section<LauncherSection>().CurrentPlayers);
				Engine.Step(1f);
				AskedAt(4f);
				Answer(false);
			}

			Assert.Contains(Suit, Section<JetPackSection>().CurrentPlayers);
			Assert.Equal(0, MatchTests.Match.GetPlayerScore("AdaRacer"));
		}
		[Fact]
		public void TheJetPackFliesOverItsPillarsAndItsRowsInOrderClearTheSection()
		{
			Race();
			AskedAt(4f);
			var lane = Answer(true);

			// A jump reaches 5 m; the pillars stand 6 m high. The jetpack climbs to its ceiling, 14 m.
			UnityPlayer.Player.Run("key Space");
			Assert.InRange(Peak(3f), 12f, 14.5f);
			UnityPlayer.Player.Run("key Space");
			Land(lane, 6f, 12f, 18f, 24f, 30f, 36f);
			Assert.True(Section<JetPackSection>().PlayerClearedObstacles(Suit));
			Assert.False(Racer.GetComponent<JetPack>().enabled);
		}

		[Fact]
		public void SuperSpeedRunsFasterInItsSection()
		{
			Race();
			AskedAt(4f);
			Land(Answer(true), 6f, 12f, 18f, 24f, 30f, 36f);
			AskedAt(40f);
			var lane = Answer(true);

			Assert.True(Racer.GetComponent<SuperSpeed>().enabled);
			UnityPlayer.Player.Run("axis Vertical 1 1");
			Play.Frames(25, 1f / 30f);
			// The regular ground speed is 30 m/s.
			var velocity = Racer.GetComponent<CharacterMovement>().Velocity;
			Assert.Equal(45f, new Vector2(velocity.x, velocity.z).magnitude, 1);
			Land(lane, 0f, 48f, 54f, 60f, 66f, 72f);
			Assert.False(Racer.GetComponent<SuperSpeed>().enabled);
		}

		[Fact]
		public void SuperJumpReachesThePadsOfItsSection()
		{
			Race();
			AskedAt(4f);
			Land(Answer(true), 6f, 12f, 18f, 24f, 30f, 36f);
			AskedAt(40f);
			Land(Answer(true), 0f, 48f, 54f, 60f, 66f, 72f);
			AskedAt(76f);
			var lane = Answer(true);

			// A regular jump rises 5 m; the pads stand on pillars 10 m high.
			UnityPlayer.Player.Run("key Space");
			Assert.InRange(Peak(4f), 19f, 21f);
			Land(lane, 10f, 84f, 90f);
			Assert.True(Section<SuperJumpSection>().PlayerClearedObstacles(Suit));
			Assert.False(Racer.GetComponent<SuperJump>().enabled);
		}

		[Fact]
		public void AHostsAvatarTakesOneModelAndOneGoopSoaker()
		{
			Race();

			Assert.Single(Racer.GetComponentsInChildren<AvatarModel>());
			Assert.Single(Object.FindObjectsOfType<GoopSoaker>());
		}

		[Fact]
		public void AWarpZoneWarpsThePlayerAcrossTheGapAndGivesHerControlsBack()
		{
			Race();

			MoveTo(0f, 1f, 94f);
			Play.Frames(40, 1f / 30f);
			Assert.Equal(new Vector3(0f, 1f, Ahead + 108f), Racer.transform.position);
			Assert.True(Racer.GetComponent<CharacterMovement>().AcceptsInput);
		}

		/// <summary>Answers each terminal's question right and clears its section's landings, from the start line to the launcher section's terminal.</summary>
		static void RunTheCourse()
		{
			AskedAt(4f);
			Land(Answer(true), 6f, 12f, 18f, 24f, 30f, 36f);
			AskedAt(40f);
			Land(Answer(true), 0f, 48f, 54f, 60f, 66f, 72f);
			AskedAt(76f);
			Land(Answer(true), 10f, 84f, 90f);
			AskedAt(106f);
			Answer(true);
		}

		/// <summary>Answers the start line's question and lands three times on a wrong lane of the jetpack section.</summary>
		static void FailThreeLandings()
		{
			AskedAt(4f);
			var wrongLane = (Answer(true) + 1) % 4;
			for (var failure = 0; failure < 3; failure++)
			{
				Engine.Step(1f);
				Land(wrongLane, 6f, 12f);
			}
		}

		[Fact]
		public void ThreeFailedLandingsLetThePlayerThroughToTheNextSection()
		{
			Race();
			FailThreeLandings();

			// At the next section's entry, the power off; through the next terminal on her first question.
			Assert.Equal(Ahead + 40f, Racer.transform.position.z, 0);
			Assert.False(Racer.GetComponent<JetPack>().enabled);
			AskedAt(40f);
			Answer(true);
			Assert.Contains(Suit, Section<SuperSpeedSection>().CurrentPlayers);
		}

		[Fact]
		public void AMercyWarpToTheNextSectionsEntryPassesOverAPlayerWhoLeft()
		{
			Race("GraceSpeed");
			others[0].Disconnect();
			Play.Until(() => MatchTests.Match.PlayersByName["GraceSpeed"].Avatar == null);
			FailThreeLandings();

			Assert.Equal(Ahead + 40f, Racer.transform.position.z, 0);
		}

		[Fact]
		public void AWarpDestinationThatLooksDownTurnsTheViewDown()
		{
			Race();
			GameObject.Find("Course/Warp Destination").transform.rotation = Quaternion.Euler(10f, 0f, 0f);

			MoveTo(0f, 1f, 94f);
			Play.Frames(40, 1f / 30f);
			Assert.Equal(-10f, Racer.GetComponent<CharacterMovement>().VerticalLookAngle, 1);
			Assert.True(Racer.GetComponentInChildren<Camera>().transform.forward.y < 0f);
		}

		[Fact]
		public void APlayerSetOnNoTeamStaysOnTheBoardAndScores()
		{
			Race(configure: () => StateStore.Set("Match Teams", 1));
			Racer.ChangeTeam(null);
			Assert.Null(MatchTests.Match.PlayersByName["AdaRacer"].TeamName);

			AskedAt(4f);
			Answer(true);
			Assert.Contains(Suit, Section<JetPackSection>().CurrentPlayers);
			var entry = Object.FindObjectOfType<LeaderboardOverlay>().GetComponentsInChildren<LeaderboardPlayerEntry>(true).Single(e => e.GameName == "AdaRacer");
			Assert.Equal(10, entry.Score);
			Assert.Equal(new Color(0.5f, 0.5f, 0.5f), entry.BackgroundColor);
		}

		[Fact]
		public void AnotherLapAfterTheLastFinishesNobodyAgain()
		{
			Race("GraceSpeed", () => StateStore.Set("Match Laps", 1));
			RunTheCourse();
			AskedAt(4f);
			Answer(true);

			Assert.Equal(2, MatchTests.Match.GetLapCount("AdaRacer"));
			Assert.Equal(new[] { "AdaRacer" }, MatchTests.Match.FinishedPlayerGameNames);
		}

		[Fact]
		public void NinePlayersJoinOnEightSpawnPoints()
		{
			var port = Host("AdaRacer", () => StateStore.Set("Match Maximum Players", 9));
			Play.Until(() => Joined("AdaRacer"));
			for (var other = 2; other <= 9; other++)
				Admit(port, "Racer" + other);

			Assert.Equal(9, MatchTests.Match.PlayerCount);
		}

		[Fact]
		public void TheLauncherLaunchesTheHostsPlayerOntoTheFarLanding()
		{
			Race();
			var launched = new List<Avatar>();
			Object.FindObjectOfType<Launcher>().LaunchedPlayer += (sender, e) => launched.Add(e.LaunchedAvatar);
			var landed = false;
			Object.FindObjectsOfType<JetPackSectionLanding>().Single(l => l.name == "Completion Landing").PlayerLanded += (sender, e) => landed |= e.Suit == Suit;

			MoveTo(0f, 1f, 118f);
			Assert.Equal(Racer, launched.First());
			// Toward the trajectory guide, back over the course.
			Assert.True(Racer.GetComponent<CharacterMovement>().Velocity.z < -20f);
			Play.Until(() => landed);
		}

		[Fact]
		public void LeavingThePlayBoundaryRegressesTheHostsPlayerAfterItsCountdown()
		{
			Race();
			MoveTo(30f, 1f, 50f);
			Play.Frames(10, 0.1f);
			Assert.StartsWith("Turn back or be teleported back to base in: 00:0", UnityPlayer.Player.Dump().Split('\n').Single(line => line.StartsWith("Text Play Boundary Text: ")).Substring(25));
			Assert.Equal(30f, Racer.transform.position.x);
			Play.Frames(25, 0.1f);
			// Back at the exit checkpoint of her section, the starting one.
			Assert.Equal(Ahead + 110f, Racer.transform.position.z, 0);
		}

		[Fact]
		public void SpaceCyclesADedicatedServersSpectatorCameraToAJoinedPlayersCamera()
		{
			var port = FreePort();
			CommandLineTests.StartWith("-batchmode", "-dedserver", "-port", port.ToString());
			Admit(port, "AdaRacer");
			Assert.Contains("Camera: Spectator Camera", UnityPlayer.Player.Dump());

			UnityPlayer.Player.Run("key Space");
			Play.Frames(2);
			Assert.Contains("Camera: AdaRacer's camera", UnityPlayer.Player.Dump());
			Assert.DoesNotContain("Camera: Spectator Camera", UnityPlayer.Player.Dump());
		}

		[Fact]
		public void ASpectatorWatchingALaterPlayerCyclesOnWhenAnEarlierOneLeaves()
		{
			var port = FreePort();
			CommandLineTests.StartWith("-batchmode", "-dedserver", "-port", port.ToString());
			var ada = Admit(port, "AdaRacer");
			Admit(port, "GraceSpeed");
			for (var press = 0; press < 2; press++)
			{
				UnityPlayer.Player.Run("key Space");
				Play.Frames(2);
			}
			Assert.Contains("Camera: GraceSpeed's camera", UnityPlayer.Player.Dump());

			ada.Disconnect();
			Play.Until(() => MatchTests.Match.PlayersByName["AdaRacer"].Avatar == null);
			Play.Frames(2);
			UnityPlayer.Player.Run("key Space");
			Play.Frames(2);
			Assert.Contains("Camera: Spectator Camera", UnityPlayer.Player.Dump());
			Assert.DoesNotContain("Camera: GraceSpeed's camera", UnityPlayer.Player.Dump());
		}

		[Fact]
		public void LeavingThePlayBoundaryRegressesAfterItsCountdownOnADedicatedServer()
		{
			var port = FreePort();
			CommandLineTests.StartWith("-batchmode", "-dedserver", "-port", port.ToString());
			var client = Admit(port, "AdaRacer");
			var regressed = 0;
			client.RegisterHandler((short)CustomNetworkMsgType.PlayerRegressedInSection, message => regressed++);

			UnityPlayer.Player.Run("move AdaRacer 30 1 150");
			Play.Frames(25, 0.1f);
			Assert.Equal(0, regressed);
			Assert.Equal(30f, Racer.transform.position.x);
			Play.Frames(10, 0.1f);
			Play.Until(() => regressed == 1);
			// Back at the exit checkpoint of her section, the starting one.
			Assert.Equal(Ahead + 110f, Racer.transform.position.z, 0);
		}
		[Fact]
		public void TwoLapsEndAtTheFinishLineWithTheBonusAndTheMatchIsOverAndReported()
		{
			Race("GraceSpeed");

			// Lap 1 is the start line's; each section's terminal asks its question, its landings clear it.
			RunTheCourse();
			Assert.Contains(Suit, Section<LauncherSection>().CurrentPlayers);
			Assert.Equal(1, MatchTests.Match.GetLapCount("AdaRacer"));

			// The launch lands her on the finish line: two laps, and GraceSpeed beaten over both.
			MoveTo(0f, 1f, -8f);
			Assert.Equal(2, MatchTests.Match.GetLapCount("AdaRacer"));
			Assert.Equal(4 * 10 + 2 * 1 * 10, MatchTests.Match.GetPlayerScore("AdaRacer"));
			Assert.True(Racer.GetComponent<JetPack>().enabled);
			Assert.Equal(MatchPhase.PlayFinishing, MatchTests.Match.Phase);
			// Her time limit runs out: one long step, whose physics steps a second at a time.
			Time.fixedDeltaTime = 1f;
			Engine.Step(60f);
			Time.fixedDeltaTime = 0.02f;
			Play.Frames(2);
			Assert.Equal(MatchPhase.Over, MatchTests.Match.Phase);

			// Saved for review and for sending, as VelocityClient does.
			var saved = PlayerPrefsX.GetStringArray("VL_GameReports", "|", new string[0]).Select(GameReport.Parse).Single();
			Assert.Equal("AdaRacer", saved.GameName);
			Assert.Equal(60, saved.GameScore);
			Assert.Equal(4, saved.QuestionReports.Count);
			Assert.Single(PlayerPrefsX.GetStringArray("VL_UnsentGameReports", "|", new string[0]));
		}

		[Fact]
		public void ASoloHostsFinishShowsTheLeaderboardEndsTheHostedServerAndBackToMainMenuReturnsToTheHub()
		{
			Race(configure: () => StateStore.Set("Match Laps", 1));
			AskedAt(4f);
			Answer(true);

			// Her one lap is the whole race: the board and its button show by themselves.
			Assert.Equal(MatchPhase.Over, MatchTests.Match.Phase);
			Assert.Contains("Text Player 1 Name: AdaRacer", UnityPlayer.Player.Dump());
			Assert.Contains("Button Back To Main Menu", UnityPlayer.Player.Dump());
			// Her client left; the server's no-players rule ends the hosted server, not the program.
			Play.Until(() => !Engine.Hosting);
			Assert.False(Engine.QuitRequested);
			Assert.DoesNotContain("Space Arena Server", UnityPlayer.Player.Dump());

			UnityPlayer.Player.Run("click Back To Main Menu");
			Play.Until(() => UnityPlayer.Player.Dump().Contains("ColliderButton Play Button"));
			Assert.StartsWith("Scenes: Main Menu" + Environment.NewLine, UnityPlayer.Player.Dump());
		}

		[Fact]
		public void NextMatchJoinsTheRematchServerThatTheGameAskedFor()
		{
			Race(configure: () => { StateStore.Set("Match Laps", 1); StateStore.Set("Rematch Automatically", true); });
			AskedAt(4f);
			Answer(true);
			Play.Until(() => UnityPlayer.Player.Dump().Contains("Button Next Match"), 60f);
			var rematch = MatchTests.Match.RematchPort;

			UnityPlayer.Player.Run("click Next Match");
			Play.Frames(2);
			Play.Until(() => Listed(rematch)?.clientNames == "AdaRacer", 60f);
			Assert.Equal(rematch, StateStore.Get("Join Port", 0));
			Assert.StartsWith("Scenes: Space Arena Client" + Environment.NewLine, UnityPlayer.Player.Dump());
			System.Diagnostics.Process.GetProcessById(services.ServerPids[rematch]).Kill(true);
		}
	}
}
