using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Game.Tests
{
	/// <summary>The dedicated server and joining a match: the server scene, the client scene, and this process as their host (the player's -host), against the services stand-in.</summary>
	[Collection("services")]
	public class MatchTests
	{
		public MatchTests(ServicesStandIn services)
		{
		}

		/// <summary>A free port among those kept for game servers.</summary>
		internal static int FreePort()
		{
			for (var port = 28100; port < 28200; port++)
			{
				var listener = new TcpListener(IPAddress.Loopback, port);
				try
				{
					listener.Start();
					listener.Stop();
					return port;
				}
				catch (SocketException)
				{
				}
			}
			throw new InvalidOperationException("no free port in 28100-28199");
		}

		/// <summary>This process as the host: the game starts in the main menu, its client scene is loaded with the server scene beside it, and the client (signed in as gameName) joins that server; configure stores what the command line or the menus would. Answers the server's port.</summary>
		internal static int Host(string gameName, Action configure = null)
		{
			Play.Fresh();
			Engine.LoadSceneNow("Main Menu");
			PlayerPrefs.SetString("VL_GameName 0", gameName);
			return HostFromTheMenus(configure);
		}

		/// <summary>The client scene loaded from the menus, with the server scene beside it (the player's -host), and the client (its profile's player) joins that server. Answers the server's port.</summary>
		internal static int HostFromTheMenus(Action configure = null)
		{
			var port = FreePort();
			StateStore.Set("Match Port", port);
			configure?.Invoke();
			// A topic the services hold, as "-packid 5 -topicid 12 -skillids 101,102,103" stores it.
			StateStore.Set("Match Curriculum", new Curriculum(5, "-1", "-1", 12, 101, 102, 103));
			UnityPlayer.Player.Host();
			Engine.LoadSceneNow("Space Arena Client");
			return port;
		}

		internal static VelocityMatch Match { get { return UnityEngine.Object.FindObjectOfType<VelocityMatch>(); } }

		internal static VelocityServer Server { get { return UnityEngine.Object.FindObjectOfType<VelocityServer>(); } }

		internal static bool Joined(string gameName) { return Match != null && Server.ActiveConnectionsByGameName.ContainsKey(gameName); }

		/// <summary>The room the game service lists on that port, or null.</summary>
		internal static GameRoom Listed(int port)
		{
			List<GameRoom> rooms = null;
			UnityEngine.Object.FindObjectOfType<GameService>().RequestGameServers("AdaRacer", VelocityServer.RequiredClientVersion, (count, listed) => rooms = listed.ToList(), message => throw new Exception(message));
			Play.Until(() => rooms != null);
			return rooms.SingleOrDefault(room => room.port == port);
		}

		/// <summary>The phases the match begins from now on (a host's client also raises its first phase again: not a change).</summary>
		static List<MatchPhase> PhasesBegun()
		{
			var phases = new List<MatchPhase>();
			UnityEngine.Object.FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(match => match.PhaseChanged += (sender, e) =>
			{
				if (e.PhaseBegan != e.PhaseEnded)
					phases.Add(e.PhaseBegan);
			});
			return phases;
		}

		sealed class EmptyMessage : MessageBase
		{
		}

		/// <summary>A plain UNet client connected at the server's port (another player's program, or a tool), handling the server's answers of one type.</summary>
		internal static NetworkClient Connect(int port, short answerType = 0, NetworkMessageDelegate onAnswer = null)
		{
			var client = new NetworkClient();
			var connected = false;
			client.RegisterHandler(MsgType.Connect, message => connected = true);
			if (onAnswer != null)
				client.RegisterHandler(answerType, onAnswer);
			client.Connect("127.0.0.1", port);
			Play.Until(() => connected);
			return client;
		}

		/// <summary>Another player's program asks to join as the game's client does (AddPlayer carrying the request); answers the denial code (49).</summary>
		static DenialResponse.ErrorCode Deny(int port, string gameName, string version = "1.1.0")
		{
			DenialResponse denial = null;
			AskToJoin(Connect(port, 49, message => denial = message.ReadMessage<DenialResponse>()), gameName, version);
			Play.Until(() => denial != null);
			return denial.code;
		}

		/// <summary>Asks to join as the game's client does: AddPlayer carrying the request.</summary>
		internal static void AskToJoin(NetworkClient client, string gameName, string version = "1.1.0")
		{
			var writer = new NetworkWriter();
			new PlayerRequestMessage { password = string.Empty, version = version, gameName = gameName, teamName = string.Empty, model = "Female", suit = "Blue", appearanceRewardIds = new int[0] }.Serialize(writer);
			var request = writer.ToArray();
			client.Send(MsgType.AddPlayer, new AddPlayerMessage { playerControllerId = 0, msgData = request, msgSize = request.Length });
		}

		/// <summary>The summary the server answers a 410 with (411).</summary>
		static MatchSummaryMessage Summary(int port)
		{
			MatchSummaryMessage summary = null;
			Connect(port, 411, message => summary = message.ReadMessage<MatchSummaryMessage>()).Send(410, new EmptyMessage());
			Play.Until(() => summary != null);
			return summary;
		}

		[Fact]
		public void TheDedicatedServerListsItsRoomAndQuitsWhenNobodyJoins()
		{
			var port = FreePort();
			CommandLineTests.StartWith("-batchmode", "-dedserver", "-port", port.ToString(), "-teammode", "team", "-maxplayers", "8", "-map", "Space Arena");

			Play.Until(() => NetworkServer.active && NetworkServer.listenPort == port);
			GameRoom room = null;
			// This server's room (an earlier test's host may have left its own on the port).
			Play.Until(() => (room = Listed(port))?.maxPlayers == 8);
			Assert.Equal(0, room.playerCount);
			Assert.Equal(8, room.maxPlayers);

			Engine.Step(60f);
			Play.Until(() => Engine.QuitRequested);
			Assert.Null(Listed(port));
		}

		[Fact]
		public void AClientIsAdmittedTheRoomListsItAndTheServerStays()
		{
			var port = Host("AdaRacer");

			Play.Until(() => Joined("AdaRacer"));
			Assert.Equal("AdaRacer", Match.LocalPlayer.Name);
			Assert.True(Match.LocalPlayer.Avatar.isLocalPlayer);
			Play.Until(() => Listed(port)?.playerCount == 1);
			Assert.Equal("AdaRacer", Listed(port).clientNames);

			// The first join stops the idle rule.
			Engine.Step(60f);
			Play.Frames(10);
			Assert.False(Engine.QuitRequested);
		}

		[Fact]
		public void AWrongPasswordIsReportedOnceAndNotRetried()
		{
			// The client is another player program, signed in as AdaRacer (in this process it would share the
			// server's match, and so have a game report, and the server's disconnect would fail no join); with no
			// menu to set "Join Port" it joins at the default one, 28005.
			CommandLineTests.StartWith("-batchmode", "-dedserver", "-port", "28005", "-serverpassword", "secret");
			Play.Until(() => NetworkServer.active);
			var denials = new List<string>();
			Action<LogType, string> logged = (level, text) => { if (text.StartsWith("Denied player")) denials.Add(text); };
			Debug.Logged += logged;
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var argument in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll") })
				start.ArgumentList.Add(argument);
			var data = Directory.CreateTempSubdirectory("player").FullName;
			File.WriteAllText(Path.Combine(data, "PlayerPrefs.txt"), "s\tVL_GameName%200\tAdaRacer\n");
			start.Environment["UNITY_PERSISTENT_DATA_PATH"] = data;
			try
			{
				using (var client = Process.Start(start))
				{
					client.StandardInput.WriteLine("load \"Space Arena Client\"");
					client.StandardInput.WriteLine("wait 5");
					client.StandardInput.WriteLine("quit");
					client.StandardOutput.ReadToEndAsync();
					var errors = client.StandardError.ReadToEndAsync();
					// The server's time runs three times the client's: past its disconnect of the denied client
					// (3 s after the denial) several times over, inside the client's retry window (10 s).
					var clock = Stopwatch.StartNew();
					while (!client.HasExited && clock.Elapsed.TotalSeconds < 30)
					{
						Thread.Sleep(15);
						Engine.Step(0.05f);
					}
					Assert.True(client.WaitForExit(5000));
					Assert.Single(Regex.Matches(errors.Result, "Player denied with code: InvalidPassword"));
				}
			}
			finally
			{
				Debug.Logged -= logged;
			}
			Assert.Equal(new[] { "Denied player AdaRacer for reason InvalidPassword." }, denials);
		}

		[Fact]
		public void AnOldVersionIsDenied()
		{
			var port = FreePort();
			CommandLineTests.StartWith("-batchmode", "-dedserver", "-port", port.ToString());
			Play.Until(() => Match != null);

			Assert.Equal(DenialResponse.ErrorCode.IncompatibleVersion, Deny(port, "GraceSpeed", "1.0.9"));
		}

		[Fact]
		public void AClientPausedBeforeItConnectsGoesBackToTheMainMenu()
		{
			Play.Fresh();
			Engine.LoadSceneNow("Space Arena Client");

			UnityEngine.Object.FindObjectOfType<VelocityClient>().gameObject.SendMessage("OnApplicationPause", true);
			Play.Frames(2);
			Assert.StartsWith("Scenes: Main Menu" + Environment.NewLine, UnityPlayer.Player.Dump());
		}

		[Fact]
		public void ATimerStartedAgainAfterItsStopPausesAndCountsEachFrameOnce()
		{
			Play.Fresh();
			var timer = new Timer(new GameObject("Time", typeof(TimeProvider)).GetComponent<TimeProvider>(), 10f);
			timer.Start();
			Play.Frames(2, 0.5f);
			timer.Stop();
			timer.Start();
			timer.Start();
			Play.Frames(2, 0.5f);
			Assert.Equal(2f, timer.ElapsedTime, 3);

			timer.Pause();
			Play.Frames(2, 0.5f);
			Assert.Equal(2f, timer.ElapsedTime, 3);
		}

		[Fact]
		public void AFullRoomIsDenied()
		{
			var port = Host("AdaRacer", () => StateStore.Set("Match Maximum Players", 1));
			Play.Until(() => Joined("AdaRacer"));

			Assert.Equal(DenialResponse.ErrorCode.TooManyConnectedPlayers, Deny(port, "GraceSpeed"));
			Assert.Equal(1, Match.PlayerCount);
		}

		[Fact]
		public void ASecondClientWithTheSameNameIsDenied()
		{
			var port = Host("AdaRacer");
			Play.Until(() => Joined("AdaRacer"));

			Assert.Equal(DenialResponse.ErrorCode.DetectedDuplicatePlayerId, Deny(port, "AdaRacer"));
			Assert.Equal(1, Match.PlayerCount);
		}

		[Fact]
		public void ThePhasesFollowTheirTimers()
		{
			Host("AdaRacer", () => StateStore.Set("Players Joining Phase Seconds", 5));
			var phases = PhasesBegun();
			Play.Until(() => Match != null);
			Assert.Contains("Match phase: PlayersRequired (0 players)", UnityPlayer.Player.Dump());

			Play.Until(() => Joined("AdaRacer"));
			Assert.Equal(new[] { MatchPhase.PlayersJoining }, phases);
			Engine.Step(5f);
			Assert.Equal(MatchPhase.Countdown, Match.Phase);
			Engine.Step(5f);
			Assert.Equal(new[] { MatchPhase.PlayersJoining, MatchPhase.Countdown, MatchPhase.Play }, phases);
			Assert.Contains("Match phase: Play (1 players)", UnityPlayer.Player.Dump());
		}

		[Fact]
		public void ARoomThatFillsSkipsTheJoiningTime()
		{
			Host("AdaRacer", () => StateStore.Set("Match Maximum Players", 1));
			var phases = PhasesBegun();

			Play.Until(() => Joined("AdaRacer"));
			Assert.Equal(new[] { MatchPhase.PlayersJoining, MatchPhase.Countdown }, phases);
		}

		[Fact]
		public void ASummaryRequestIsAnsweredWithTheMatchSummary()
		{
			var port = Host("AdaRacer", () => { StateStore.Set("Match Name", "Lobby"); StateStore.Set("Match Laps", 3); });
			Play.Until(() => Joined("AdaRacer"));
			Play.Until(() => Listed(port)?.playerCount == 1);

			var summary = Summary(port);
			Assert.Equal(Listed(port).gameRoomId.ToString(), summary.matchId);
			Assert.Equal("Lobby", summary.roomName);
			Assert.Equal("PlayersJoining", summary.phase);
			Assert.Equal(-3, summary.secondsRemaining);
			Assert.False(summary.awaitsManualStart);
			Assert.Equal(new[] { "AdaRacer" }, summary.playerNames);
			Assert.Equal(new[] { true }, summary.playerConnectionStates);
			Assert.Equal(new[] { 0 }, summary.playerScores);
		}

		[Fact]
		public void AManualStartWaitsForTheStartRequest()
		{
			var port = Host("AdaRacer", () => StateStore.Set("Players Joining Phase Seconds", -1));
			Play.Until(() => Joined("AdaRacer"));
			Engine.Step(60f);
			Assert.Equal(MatchPhase.PlayersRequired, Match.Phase);
			Assert.True(Summary(port).awaitsManualStart);

			Connect(port).Send(412, new EmptyMessage());
			Play.Until(() => Match.Phase == MatchPhase.Countdown);
			Engine.Step(5f);
			Assert.Equal(MatchPhase.Play, Match.Phase);
		}

		[Fact]
		public void ACountdownWithNobodyConnectedEndsTheMatch()
		{
			var port = FreePort();
			CommandLineTests.StartWith("-batchmode", "-dedserver", "-port", port.ToString(), "-minplayerstostartplay", "-1");
			Play.Until(() => Match != null);

			Connect(port).Send(412, new EmptyMessage());
			Play.Until(() => Match.Phase == MatchPhase.Countdown);
			Engine.Step(5f);
			Assert.Equal(MatchPhase.Over, Match.Phase);
		}
	}
}
