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
			Engine.SceneBuilder = UnityPlayer.Scenes.Build;
			Application.persistentDataPath = Directory.CreateTempSubdirectory("player").FullName;
		}

		public static void Frames(int count, float deltaTime = 1f / 60f)
		{
			for (var i = 0; i < count; i++)
				Engine.Step(deltaTime);
		}
	}
}
