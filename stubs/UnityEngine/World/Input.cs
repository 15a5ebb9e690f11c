// Stand-in for the Unity engine: keyboard, mouse, axis and gyroscope state that the player's input commands set (Input.Press, PressMouse, SetAxis...).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		LeftCommand = 310, LeftWindows = 311, RightCommand = 309, RightWindows = 312,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; internal set; } = Quaternion.identity;
	}

	/// <summary>
	/// Input state set by the player's commands. A press set during frame F is down from frame F+1 (GetKeyDown true
	/// on that frame only), held while Time.time is below its start time plus the seconds given (at least one frame),
	/// and up (GetKeyUp true) on the first frame after that.
	/// </summary>
	public static class Input
	{
		sealed class Hold
		{
			public int downFrame, upFrame = -1;
			public float until;
			public float value;
		}

		static readonly Dictionary<KeyCode, Hold> keys = new Dictionary<KeyCode, Hold>();
		static readonly Dictionary<string, Hold> axes = new Dictionary<string, Hold>();
		static readonly Gyroscope gyroscope = new Gyroscope();
		static int refreshedFrame = -1;

		static Input() { Engine.FixedStepped += Refresh; }

		// ---- The player's API ----

		/// <summary>Holds a key for that many seconds of game time (a tap when 0: down one frame, up the next).</summary>
		public static void Press(KeyCode key, float seconds = 0f) { Start(keys, key, seconds, 1f); }

		/// <summary>Holds a mouse button (0 left, 1 right, 2 middle) for that many seconds of game time.</summary>
		public static void PressMouse(int button, float seconds = 0f) { Press(KeyCode.Mouse0 + button, seconds); }

		/// <summary>Sets an axis ("Horizontal", "Vertical", "Mouse X", "Mouse Y", "Mouse ScrollWheel"...) to a value for that many seconds; 0 after.</summary>
		public static void SetAxis(string axisName, float value, float seconds = 0f) { Start(axes, axisName, seconds, value); }

		/// <summary>Places the mouse pointer, in screen pixels from the bottom left.</summary>
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		/// <summary>Sets the device attitude that Input.gyro reports.</summary>
		public static void SetGyroAttitude(Quaternion attitude) { gyroscope.attitude = attitude; }

		/// <summary>Releases every key, button and axis at once (up on the next frame).</summary>
		public static void ReleaseAll()
		{
			foreach (var hold in Holds())
				hold.until = float.NegativeInfinity;
		}

		/// <summary>Forgets every hold, as a fresh start of the game (Engine.Reset restarts the frame count they are timed by).</summary>
		internal static void Clear()
		{
			keys.Clear();
			axes.Clear();
			refreshedFrame = -1;
		}

		// ---- Unity's API ----

		public static Vector3 mousePosition { get; private set; }
		public static Gyroscope gyro { get { return gyroscope; } }

		public static bool GetKey(KeyCode key) { return Held(Find(keys, key)); }
		public static bool GetKeyDown(KeyCode key) { return Down(Find(keys, key)); }
		public static bool GetKeyUp(KeyCode key) { return Up(Find(keys, key)); }
		public static bool GetKey(string name) { return GetKey(ToKeyCode(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(ToKeyCode(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(ToKeyCode(name)); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static float GetAxis(string axisName)
		{
			var hold = Find(axes, axisName);
			return Held(hold) ? hold.value : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			var value = GetAxis(axisName);
			return axisName.StartsWith("Mouse", StringComparison.Ordinal) ? value : Math.Sign(value);
		}

		// ---- State ----

		static void Start<T>(Dictionary<T, Hold> table, T name, float seconds, float value)
		{
			Refresh();
			Hold hold;
			var until = Time.time + Math.Max(0f, seconds);
			if (table.TryGetValue(name, out hold) && hold.upFrame < 0)
			{
				hold.until = Math.Max(hold.until, until);
				hold.value = value;
				return;
			}
			table[name] = new Hold { downFrame = Time.frameCount + 1, until = until, value = value };
		}

		static Hold Find<T>(Dictionary<T, Hold> table, T name)
		{
			Refresh();
			Hold hold;
			return table.TryGetValue(name, out hold) ? hold : null;
		}

		// Marks the frame each hold ends on; runs at each fixed step and each query, so every frame that reads input sees it.
		static void Refresh()
		{
			var frame = Time.frameCount;
			if (frame == refreshedFrame)
				return;
			refreshedFrame = frame;
			foreach (var hold in Holds())
				if (hold.upFrame < 0 && frame > hold.downFrame && Time.time >= hold.until)
					hold.upFrame = frame;
		}

		static IEnumerable<Hold> Holds()
		{
			foreach (var hold in keys.Values)
				yield return hold;
			foreach (var hold in axes.Values)
				yield return hold;
		}

		static bool Held(Hold hold) { return hold != null && Time.frameCount >= hold.downFrame && (hold.upFrame < 0 || Time.frameCount < hold.upFrame); }
		static bool Down(Hold hold) { return hold != null && Time.frameCount == hold.downFrame; }
		static bool Up(Hold hold) { return hold != null && Time.frameCount == hold.upFrame; }

		// Unity's key names: "a", "1", "space", "left shift", "[1]", "enter", "up"...
		static KeyCode ToKeyCode(string name)
		{
			var key = name.Trim().ToLowerInvariant();
			if (key.Length == 1 && key[0] >= '0' && key[0] <= '9')
				return KeyCode.Alpha0 + (key[0] - '0');
			if (key.Length == 3 && key[0] == '[' && key[2] == ']' && char.IsDigit(key[1]))
				return KeyCode.Keypad0 + (key[1] - '0');
			switch (key)
			{
				case "enter": return KeyCode.KeypadEnter;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "/": return KeyCode.Slash;
				case "?": return KeyCode.Question;
			}
			KeyCode code;
			if (Enum.TryParse(key.Replace(" ", string.Empty), true, out code))
				return code;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
