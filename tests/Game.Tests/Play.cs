using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Starts the game afresh in this process, with the player's scene table, and steps its frames.</summary>
	static class Play
	{
		public static void Fresh()
		{
			Engine.Reset();
			StateStore.Clear();
			UnityPlayer.Player.Install();
			Application.persistentDataPath = Directory.CreateTempSubdirectory("player").FullName;
		}

		/// <summary>Steps frames until the condition holds (web answers arrive on their own time).</summary>
		public static void Until(System.Func<bool> condition, float seconds = 15f)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
				System.Threading.Thread.Sleep(5);
				Engine.Step(1f / 60f);
			}
		}

		public static void Frames(int count, float deltaTime = 1f / 60f)
		{
			for (var i = 0; i < count; i++)
				Engine.Step(deltaTime);
		}
	}
}
