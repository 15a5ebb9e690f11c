// Stand-in for the Unity player: the start of both programs; runs the frame loop and reads input commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityPlayer
{
	public static class Player
	{
		static readonly Harmony weaver = new Harmony("UnityPlayer.Weaver");

		/// <summary>Hands the engine what the player holds: the scene table, the assets, and the weaver's method patching.</summary>
		public static void Install()
		{
			Engine.SceneBuilder = Scenes.Build;
			Engine.AssetBuilder = Scenes.Asset;
			Engine.Prefixer = (method, prefix) => weaver.Patch(method, prefix: new HarmonyMethod(prefix));
			// A host's server that quits ends the hosted server at the next frame, not the program; the quit command ends it.
			Engine.FixedStepped -= StartHostedServer;
			Engine.QuitHandler = () =>
			{
				if (!Engine.Hosting || quitCommanded)
					return false;
				Engine.Post(EndHosting);
				return true;
			};
		}

		static bool quitCommanded;

		/// <summary>-host: the first match scene that loads runs the server scene beside it.</summary>
		public static void Host()
		{
			SceneManager.sceneLoaded += Host;
			SceneManager.sceneUnloaded += EndHosting;
		}

		public static int Main(string[] args)
		{
			var dataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
			if (!string.IsNullOrEmpty(dataPath))
				Application.persistentDataPath = dataPath;
			Install();
			Engine.LoadSceneNow("Main Menu");
			if (args.Contains("-host"))
				Host();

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

		/// <summary>-host: the first client scene that loads joins a server of this process; a later one (the rematch) joins where the game says.</summary>
		static void Host(Scene scene, LoadSceneMode mode)
		{
			if (scene.name != "Space Arena Client")
				return;
			SceneManager.sceneLoaded -= Host;
			StateStore.Set("Join Host", "127.0.0.1");
			StateStore.Set("Join Port", StateStore.Get("Match Port", 28005));
			Engine.Hosting = true;
			Engine.FixedStepped += StartHostedServer;
		}

		/// <summary>Once the client is connecting (its local client is then active before the server's objects start, as on UNet's host), the server scene joins the client's
		/// (persistent, after it, so the client's providers are the ones found). The server's spectator camera stays off: Space is the local player's jump.</summary>
		static void StartHostedServer()
		{
			if (!NetworkClient.allClients.Any(c => c.serverPort == StateStore.Get("Join Port", 0)))
				return;
			Engine.FixedStepped -= StartHostedServer;
			Engine.Post(() =>
			{
				Engine.LoadSceneNow("Space Arena Server", LoadSceneMode.Additive, true);
				Object.FindObjectOfType<CameraCycle>().gameObject.SetActive(false);
			});
		}

		/// <summary>The host's server ends when its client leaves the match scene, before the next scene wakes.</summary>
		static void EndHosting(Scene scene)
		{
			if (scene.name == "Space Arena Client")
				EndHosting();
		}

		static void EndHosting()
		{
			Engine.FixedStepped -= StartHostedServer;
			if (!Engine.Hosting)
				return;
			Engine.Hosting = false;
			UnityEngine.Debug.Log("The hosted server ends.");
			NetworkServer.Shutdown();
			Engine.UnloadSceneNow("Space Arena Server");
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
				case "click":
					Report(Click(argument), "click", argument);
					return 0;
				case "type":
					var parts = argument.Split(new[] { ' ' }, 2);
					var field = Find<InputField>(parts[0]);
					Report(field != null && field.TypeText(parts.Length > 1 ? parts[1] : string.Empty), "type", parts[0]);
					return 0;
				case "slide":
					var values = argument.Split(' ');
					float position;
					var slider = Find<Slider>(string.Join(" ", values.Take(values.Length - 1)));
					Report(slider != null && float.TryParse(values.Last(), NumberStyles.Float, CultureInfo.InvariantCulture, out position) && slider.SlideTo(position), "slide", argument);
					return 0;
				case "load":
					SceneManager.LoadScene(argument.Trim('"'));
					return 0;
				case "move":
					Move(argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
					return 0;
				case "key":
				case "mouse":
				case "axis":
					return Hold(words[0], argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				case "tilt":
					var angles = Numbers(argument, 3);
					if (angles == null)
						Console.WriteLine("Usage: tilt X Y Z");
					else
						Input.SetGyroAttitude(Quaternion.Euler(angles[0], angles[1], angles[2]));
					return 0;
				case "pointer":
					var at = Numbers(argument, 2);
					if (at == null)
						Console.WriteLine("Usage: pointer X Y");
					else
						Input.SetMousePosition(new Vector3(at[0] * Screen.width, at[1] * Screen.height, 0f));
					return 0;
				case "dump":
					Console.WriteLine(Dump());
					return 0;
				case "quit":
					quitCommanded = true;
					Application.Quit();
					return 0;
			}
			Console.WriteLine("Unknown command: " + line);
			return 0;
		}

		/// <summary>key KEYCODE [SECONDS], mouse BUTTON [SECONDS], axis NAME VALUE [SECONDS].</summary>
		static double Hold(string kind, string[] values)
		{
			// An axis name may hold spaces ("Mouse X"): it is every word before the numbers.
			float number;
			var numbers = values.Reverse().TakeWhile(v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out number)).Count();
			if (kind == "axis" && numbers >= 1 && values.Length - Math.Min(numbers, 2) >= 1)
				values = new[] { string.Join(" ", values.Take(values.Length - Math.Min(numbers, 2))) }.Concat(values.Skip(values.Length - Math.Min(numbers, 2))).ToArray();
			var count = kind == "axis" ? 2 : 1;
			float seconds = 0f, value = 0f;
			if (values.Length < count || values.Length > count + 1
				|| kind == "axis" && !float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)
				|| values.Length > count && !float.TryParse(values[count], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
			{
				Console.WriteLine("Usage: key KEYCODE [SECONDS] | mouse BUTTON [SECONDS] | axis NAME VALUE [SECONDS]");
				return 0;
			}
			KeyCode key;
			int button;
			if (kind == "key" && Enum.TryParse(values[0], true, out key))
				Input.Press(key, seconds);
			else if (kind == "mouse" && int.TryParse(values[0], out button))
				Input.PressMouse(button, seconds);
			else if (kind == "axis")
				Input.SetAxis(values[0], value, seconds);
			else
				Console.WriteLine("Unknown " + kind + ": " + values[0]);
			return 0;
		}

		/// <summary>count numbers, or null.</summary>
		static float[] Numbers(string argument, int count)
		{
			var values = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var numbers = new float[values.Length];
			for (var i = 0; i < values.Length; i++)
				if (!float.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
					return null;
			return numbers.Length == count ? numbers : null;
		}

		static void Report(bool done, string command, string name)
		{
			if (!done)
				Console.WriteLine(string.Format("Cannot {0} {1}: no such active, interactable control", command, name));
		}

		/// <summary>The active component of type T on the GameObject of that name.</summary>
		static T Find<T>(string name) where T : Component
		{
			return Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
		}

		/// <summary>Presses a UI control, or a ColliderButton as the mouse would: pointed at through the main camera and pressed.</summary>
		static bool Click(string name)
		{
			var selectable = Find<Selectable>(name);
			if (selectable != null)
				return selectable.Press();
			var button = Find<ColliderButton>(name);
			if (button == null || Camera.main == null)
				return false;
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(button.GetComponent<Collider>().bounds.center));
			Input.PressMouse(0, 0f);
			return true;
		}

		/// <summary>move [GAMENAME] X Y Z: puts the local player's avatar, or the named player's, there, standing in for its movement updates.</summary>
		static void Move(string[] values)
		{
			float x = 0f, y = 0f, z = 0f;
			var named = values.Length == 4;
			if (values.Length < 3 || values.Length > 4
				|| !float.TryParse(values[values.Length - 3], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				|| !float.TryParse(values[values.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
				|| !float.TryParse(values[values.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
			{
				Console.WriteLine("Usage: move [GAMENAME] X Y Z");
				return;
			}
			var avatar = Object.FindObjectsOfType<Avatar>().FirstOrDefault(a => named ? a.GameName == values[0] : a.isLocalPlayer);
			if (avatar == null)
				Console.WriteLine("No such avatar: " + (named ? values[0] : "local player"));
			else
				avatar.transform.position = new Vector3(x, y, z);
		}

		/// <summary>What the game shows: the loaded scenes, the match phase, the avatars' places, the enabled cameras, and every active Text, Button, Toggle, InputField, Slider and 3D menu button.</summary>
		public static string Dump()
		{
			var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
			var lines = new System.Collections.Generic.List<string> { "Scenes: " + string.Join(", ", scenes) };
			var match = Object.FindObjectOfType<Match>();
			if (match != null)
				lines.Add(string.Format("Match phase: {0} ({1} players)", match.Phase, match.PlayerCount));
			foreach (var avatar in Object.FindObjectsOfType<Avatar>())
				lines.Add(string.Format(CultureInfo.InvariantCulture, "Avatar {0} at {1:F1} {2:F1} {3:F1}", avatar.GameName, avatar.transform.position.x, avatar.transform.position.y, avatar.transform.position.z));
			foreach (var camera in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
				lines.Add("Camera: " + (camera.GetComponentInParent<Avatar>() == null ? camera.name : camera.GetComponentInParent<Avatar>().GameName + "'s camera"));
			foreach (var component in Object.FindObjectsOfType<Component>())
			{
				if (component is Text)
					lines.Add(string.Format("Text {0}: {1}", component.name, ((Text)component).text.Replace("\n", " / ")));
				else if (component is Toggle)
					lines.Add(string.Format("Toggle {0}: {1}", component.name, ((Toggle)component).isOn ? "on" : "off"));
				else if (component is InputField)
					lines.Add(string.Format("InputField {0}: {1}", component.name, ((InputField)component).text));
				else if (component is Slider)
					lines.Add(string.Format("Slider {0}: {1}", component.name, ((Slider)component).value.ToString(CultureInfo.InvariantCulture)));
				else if (component is ColliderButton)
					lines.Add(string.Format("{0} {1}", component is StarButton ? "StarButton" : "ColliderButton", component.name));
				else if (component is Button)
					lines.Add(string.Format("Button {0}{1}", component.name, ((Button)component).interactable ? string.Empty : " (not interactable)"));
			}
			return string.Join(Environment.NewLine, lines);
		}
	}
}
