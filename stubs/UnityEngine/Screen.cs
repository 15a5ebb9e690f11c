// Stand-in for the Unity engine: Screen, Cursor and the IMGUI calls the game makes, for a window that is never shown.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>A 1280x720 window on a 1920x1080 display, until SetResolution changes it.</summary>
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public class GUISkin : Object { }

	/// <summary>Immediate-mode GUI: nothing is drawn, so a selection grid keeps its selection.</summary>
	public static class GUI
	{
		public static GUISkin skin { get; set; }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
	}
}
