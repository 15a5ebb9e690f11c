using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	[Collection("services")]
	public class CommandLineTests
	{
		/// <summary>The player's first scene, given this command line (its own is the test host's).</summary>
		internal static void StartWith(params string[] arguments)
		{
			Play.Fresh();
			Engine.LoadSceneNow("Main Menu");
			var component = Object.FindObjectOfType<CommandLineArguments>();
			// The first entry is taken as the program's name, as a command line carries it first,
			// so the test's own arguments start after it.
			typeof(CommandLineArguments).GetMethod("StoreCommandLineConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(component, new object[] { new[] { "player" }.Concat(arguments).ToArray() });
			// Two frames let the scene change the arguments ask for happen before anything is
			// asserted.
			Play.Frames(2);
		}

		[Fact]
		public void DedicatedServerStoresItsSettingsAndLoadsTheServerScene()
		{
			// The spaces and the empty entry in "4, 5,,6" are dropped, "-1" leaves no room name
			// stored, and "-oops" is not recognized, yet the arguments around it are still read.
			StartWith("-batchmode", "-dedserver", "-port", "28005", "-teammode", "team", "-maxplayers", "8", "-map", "Space Arena",
				"-packid", "3", "-topicid", "7", "-skillids", "4, 5,,6", "-gameroomname", "-1", "-oops", "1");

			Assert.Equal(28005, StateStore.Get<int>("Match Port"));
			Assert.Equal((int)MatchTeams.TeamBased, StateStore.Get<int>("Match Teams"));
			Assert.Equal(8, StateStore.Get<int>("Match Maximum Players"));
			var curriculum = StateStore.Get<Curriculum>("Match Curriculum");
			Assert.Equal(3, curriculum.PackId);
			Assert.Equal(7, curriculum.TopicId);
			Assert.Equal(new[] { 4, 5, 6 }, curriculum.SkillIds);
			Assert.False(StateStore.TryGetValue("Match Name", out string _));
			Assert.Equal("Space Arena Server", StateStore.Get<string>("Match Map"));
			Assert.Equal("Space Arena Server", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void ABadValueIsSkippedAndTheClientStaysInTheMainMenu()
		{
			// "abc" is no port and is skipped, but the next argument is still read; without
			// -dedserver the client stays in the menu.
			StartWith("-batchmode", "-port", "abc", "-maxplayers", "4");

			Assert.False(StateStore.TryGetValue("Match Port", out int _));
			Assert.Equal(4, StateStore.Get<int>("Match Maximum Players"));
			Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void ThePlayerStartsTheDedicatedServer()
		{
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var argument in new[] { "exec", Path.Combine(System.AppContext.BaseDirectory, "UnityPlayer.dll"), "-batchmode", "-dedserver", "-port", "abc" })
				start.ArgumentList.Add(argument);
			// A fresh data directory keeps this player from reading prefs saved by earlier runs.
			start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Directory.CreateTempSubdirectory("player").FullName;
			using (var player = Process.Start(start))
			{
				player.StandardInput.WriteLine("wait 0.2");
				player.StandardInput.WriteLine("dump");
				player.StandardInput.WriteLine("quit");
				var output = player.StandardOutput.ReadToEnd();
				Assert.True(player.WaitForExit(30000));

				Assert.Contains("Failed to parse command line argument", output);
				// -port still counts as recognized, though its value was refused.
				Assert.Contains("with 3 recognized command line arguments", output);
				Assert.Contains("Scenes: Space Arena Server", output);
			}
		}
	}
}
