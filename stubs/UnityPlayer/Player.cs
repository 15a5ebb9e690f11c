// Stand-in for the Unity player: the start of both programs; runs the frame loop and reads input commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
	public static class Player
	{
		public static int Main(string[] args)
		{
			var dataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
			if (!string.IsNullOrEmpty(dataPath))
				Application.persistentDataPath = dataPath;
			Engine.SceneBuilder = Scenes.Build;
			Engine.LoadSceneNow("Main Menu");

			var commands = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
					commands.Add(line);
			}) { IsBackground = true }.Start();

			var clock = Stopwatch.StartNew();
			var last = clock.Elapsed.TotalSeconds;
			var resumeCommandsAt = 0.0;
			while (!Engine.QuitRequested)
			{
				string command;
				while (clock.Elapsed.TotalSeconds >= resumeCommandsAt && !Engine.QuitRequested && commands.TryTake(out command))
					resumeCommandsAt = clock.Elapsed.TotalSeconds + Run(command);
				if (Engine.QuitRequested)
					break;
				var frame = 1.0 / (Application.targetFrameRate > 0 ? Math.Min(Application.targetFrameRate, 60) : 60);
				var now = clock.Elapsed.TotalSeconds;
				if (now - last < frame)
					Thread.Sleep(TimeSpan.FromSeconds(frame - (now - last)));
				now = clock.Elapsed.TotalSeconds;
				Engine.Step((float)Math.Min(now - last, 0.1));
				last = now;
			}
			Engine.Quit();
			return 0;
		}

		/// <summary>Runs one input command; answers how many seconds to let the game run before the next.</summary>
		public static double Run(string line)
		{
			var words = line.Trim().Split(new[] { ' ' }, 2);
			var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch (words[0])
			{
				case "":
					return 0;
				case "wait":
					double seconds;
					if (double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
						return seconds;
					break;
				case "dump":
					Console.WriteLine(Dump());
					return 0;
				case "quit":
					Application.Quit();
					return 0;
			}
			Console.WriteLine("Unknown command: " + line);
			return 0;
		}

		/// <summary>What the game shows: the loaded scenes.</summary>
		public static string Dump()
		{
			var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
			return "Scenes: " + string.Join(", ", scenes);
		}
	}
}
