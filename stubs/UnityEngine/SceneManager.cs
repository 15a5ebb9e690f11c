// Stand-in for the Unity engine: scenes, built by the player's scene table through Engine.SceneBuilder.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly Engine.SceneData data;
		internal Scene(Engine.SceneData data) { this.data = data; }

		public string name { get { return data?.name; } }
		public bool isLoaded { get { return data != null && data.loaded; } }
		public bool IsValid() { return data != null; }
		/// <summary>
		/// An invalid scene gives an empty array here, unlike Unity, which throws an
		/// ArgumentException.
		/// </summary>
		public GameObject[] GetRootGameObjects() { return data == null ? new GameObject[0] : data.roots.Where(g => !g.destroyed).ToArray(); }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;

		public static int sceneCount { get { return Engine.scenes.Count(s => s.name != "DontDestroyOnLoad"); } }
		public static Scene GetActiveScene() { return new Scene(Engine.activeScene); }
		public static Scene GetSceneAt(int index) { return new Scene(Engine.scenes.Where(s => s.name != "DontDestroyOnLoad").ElementAt(index)); }

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var operation = new AsyncOperation();
			Engine.QueueLoad(sceneName, mode, operation);
			return operation;
		}

		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
		internal static void RaiseUnloaded(Scene scene) { sceneUnloaded?.Invoke(scene); }
		internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; }
	}
}
