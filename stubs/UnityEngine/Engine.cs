// Stand-in for the Unity engine: the object registry, the lifecycle, the frame loop and scene loading that the player drives.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>The host's handle on the engine: the player (and tests) build scenes and step frames through it.</summary>
	public static class Engine
	{
		/// <summary>
		/// Engine keeps every GameObject, coroutine, pending Invoke, delayed destroy and queued
		/// scene load in static lists, and Step runs one frame over them: posted actions, fixed
		/// steps, Start, Update, coroutines, Invokes, LateUpdate, end-of-frame coroutines, due
		/// destroys, then queued loads. Scenes are built through SceneBuilder while new components
		/// are collected and held back from the lifecycle. They are then given blank serialized
		/// fields and brought live together. Reset clears all of this for a fresh run.
		/// </summary>
		internal sealed class SceneData
		{
			public string name;
			public bool persistent;
			public bool loaded = true;
			public readonly List<GameObject> roots = new List<GameObject>();
		}

		internal sealed class Routine
		{
			public MonoBehaviour owner;
			public Coroutine handle;
			public IEnumerator root;
			public string methodName;
			public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public object waitingOn;
			public float resumeAt;
			public bool finished;
		}

		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string methodName;
			public float dueAt, repeatRate;
		}

		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Action> loadQueue = new List<Action>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
		internal static readonly List<SceneData> scenes = new List<SceneData>();
		static readonly SceneData persistentScene = new SceneData { name = "DontDestroyOnLoad", persistent = true };
		internal static SceneData activeScene;
		static List<Component> building;
		static float fixedAccumulator;
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		static GameObject assetRoot;

		/// <summary>Builds the named scene's objects; answers false for a scene it doesn't know.</summary>
		public static Func<string, bool> SceneBuilder { get; set; }

		/// <summary>Makes the asset that Resources holds at a path, where no data file is (a prefab, blank art); null for none.</summary>
		public static Func<string, Type, Object> AssetBuilder { get; set; }

		/// <summary>The host's weaver: puts a static method answering whether to run before a method (UNet's RPC redirection).</summary>
		public static Action<MethodInfo, MethodInfo> Prefixer { get; set; }

		/// <summary>Runs each fixed step after FixedUpdate (physics).</summary>
		public static event Action FixedStepped;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>The player's -host (UNet's StartHost): this process's server has its local client from its start.</summary>
		public static bool Hosting { get; set; }

		/// <summary>Asked by Application.Quit: true when the player took the quit on itself (a host's server ends, not the program).</summary>
		public static Func<bool> QuitHandler { get; set; }

		/// <summary>Runs an action on the frame loop, from any thread.</summary>
		public static void Post(Action action) { mainThreadQueue.Enqueue(action); }

		/// <summary>Loads a scene now, as the frame's end would.</summary>
		public static void LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single, bool persistent = false)
		{
			if (mode == LoadSceneMode.Single)
				foreach (var scene in scenes.Where(s => !s.persistent).ToArray())
					Unload(scene);
			var data = new SceneData { name = name, persistent = persistent };
			scenes.Add(data);
			var previous = activeScene;
			activeScene = data;
			Debug.Log(string.Format("Loading scene \"{0}\"", name));
			building = new List<Component>();
			bool known;
			try
			{
				known = SceneBuilder != null && SceneBuilder(name);
			}
			finally
			{
				var built = building;
				building = null;
				foreach (var component in built)
					FillSerializedFields(component, 1);
				foreach (var root in data.roots.ToArray())
					RefreshLifecycle(root);
			}
			// An unknown scene still gets an empty entry here, and it is made active and raises
			// sceneLoaded; in Single mode the old scenes are already gone. Unity logs the error
			// and loads nothing.
			if (!known)
				Debug.LogError(string.Format("Scene '{0}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.", name));
			if (mode == LoadSceneMode.Additive && previous != null && previous.loaded)
				activeScene = previous;
			SceneManager.RaiseLoaded(new Scene(data), mode);
		}

		/// <summary>Unloads the loaded scenes of that name now, persistent ones too, destroying what they hold.</summary>
		public static void UnloadSceneNow(string name)
		{
			foreach (var scene in scenes.Where(s => s.name == name).ToArray())
				Unload(scene);
		}

		static void Unload(SceneData scene)
		{
			foreach (var root in scene.roots.ToArray())
				DestroyNow(root);
			scene.loaded = false;
			scenes.Remove(scene);
			SceneManager.RaiseUnloaded(new Scene(scene));
		}

		internal static void QueueLoad(string name, LoadSceneMode mode, AsyncOperation operation)
		{
			loadQueue.Add(() => { LoadSceneNow(name, mode); operation.isDone = true; });
		}

		/// <summary>Runs one frame of deltaTime seconds.</summary>
		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			while (mainThreadQueue.TryDequeue(out var action))
				Guard(action);
			fixedAccumulator += deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				foreach (var behaviour in LiveBehaviours())
					Invoke(behaviour, "FixedUpdate", null, false);
				FixedStepped?.Invoke();
				Time.inFixedStep = false;
			}
			// A behaviour that became live this frame gets FixedUpdate before its Start here,
			// since Start runs after the fixed steps; Unity calls Start first.
			foreach (var behaviour in LiveBehaviours().Where(b => !b.started))
			{
				behaviour.started = true;
				Invoke(behaviour, "Start", null, false);
			}
			foreach (var behaviour in LiveBehaviours())
				Invoke(behaviour, "Update", null, false);
			ResumeRoutines(false);
			RunInvocations();
			foreach (var behaviour in LiveBehaviours())
				Invoke(behaviour, "LateUpdate", null, false);
			ResumeRoutines(true);
			foreach (var due in destroyQueue.Where(d => d.Value <= Time.time).ToArray())
			{
				destroyQueue.Remove(due);
				DestroyNow(due.Key);
			}
			var loads = loadQueue.ToArray();
			loadQueue.Clear();
			foreach (var load in loads)
				load();
		}

		/// <summary>Sends OnApplicationQuit to every behaviour (the player calls it when it stops).</summary>
		public static void Quit()
		{
			foreach (var behaviour in LiveBehaviours())
				Invoke(behaviour, "OnApplicationQuit", null, false);
			PlayerPrefs.Save();
		}

		/// <summary>Destroys everything and forgets all state, for a fresh start in the same process.</summary>
		public static void Reset()
		{
			Networking.NetworkServer.Shutdown();
			Networking.NetworkClient.ShutdownAll();
			foreach (var go in gameObjects.ToArray())
				if (go.transform.parent == null)
					DestroyNow(go);
			gameObjects.Clear();
			routines.Clear();
			invocations.Clear();
			destroyQueue.Clear();
			loadQueue.Clear();
			scenes.Clear();
			persistentScene.roots.Clear();
			assets.Clear();
			assetRoot = null;
			activeScene = null;
			QuitRequested = Hosting = false;
			SceneManagement.SceneManager.ClearEvents();
			fixedAccumulator = 0f;
			while (mainThreadQueue.TryDequeue(out _)) { }
			Time.Restart();
			Input.Clear();
		}

		internal static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		#region Objects

		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
			AttachRoot(go);
		}

		internal static void AttachRoot(GameObject go)
		{
			if (activeScene == null)
			{
				activeScene = new SceneData { name = "Untitled" };
				scenes.Add(activeScene);
			}
			go.sceneData = activeScene;
			activeScene.roots.Add(go);
		}

		internal static void DetachRoot(GameObject go)
		{
			go.sceneData?.roots.Remove(go);
			go.sceneData = null;
		}

		internal static void MakePersistent(GameObject root)
		{
			DetachRoot(root);
			if (!scenes.Contains(persistentScene))
				scenes.Add(persistentScene);
			root.sceneData = persistentScene;
			persistentScene.roots.Add(root);
		}

		internal static IEnumerable<GameObject> LiveGameObjects() { return gameObjects.Where(g => !g.destroyed).ToArray(); }

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type == typeof(GameObject))
				return LiveGameObjects().Where(g => includeInactive || g.activeInHierarchy);
			return LiveGameObjects().Where(g => includeInactive || g.activeInHierarchy)
				.SelectMany(g => g.components)
				.Where(c => !c.destroyed && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour) || ((Behaviour)c).enabled));
		}

		static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			return gameObjects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().Where(b => b.live && !b.destroyed).ToArray();
		}

		internal static void ComponentAdded(Component component)
		{
			if (building != null)
			{
				// A scene's components hold the defaults the editor gave them when added (Reset).
				building.Add(component);
				if (component is MonoBehaviour)
					Invoke((MonoBehaviour)component, "Reset", null, false);
			}
			else
				RefreshLifecycle(component.gameObject);
		}

		/// <summary>Brings every behaviour under go in line with its active and enabled state: Awake, OnEnable, OnDisable.</summary>
		internal static void RefreshLifecycle(GameObject go)
		{
			if (building != null || go.destroyed)
				return;
			foreach (var t in go.transform.SelfAndDescendants())
			{
				var active = t.gameObject.activeInHierarchy;
				foreach (var component in t.gameObject.components.ToArray())
				{
					if (component.destroyed || !active && !component.live)
						continue;
					if (active && !component.awoken)
					{
						component.awoken = true;
						if (component is MonoBehaviour)
							Invoke((MonoBehaviour)component, "Awake", null, false);
						// Awake may deactivate its object: then it is neither enabled nor started.
						active = t.gameObject.activeInHierarchy;
					}
					var behaviour = component as Behaviour;
					var shouldLive = active && (behaviour == null || behaviour.enabled) && !component.destroyed;
					if (shouldLive == component.live)
						continue;
					component.live = shouldLive;
					if (!active)
						StopCoroutines(component as MonoBehaviour, r => true);
					if (component is MonoBehaviour)
						Invoke((MonoBehaviour)component, shouldLive ? "OnEnable" : "OnDisable", null, false);
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float at) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			var go = obj as GameObject;
			if (go == null)
			{
				var component = obj as Component;
				if (component == null)
				{
					obj.destroyed = true;
					return;
				}
				DestroyComponent(component);
				return;
			}
			foreach (var t in go.transform.SelfAndDescendants().Reverse().ToArray())
			{
				foreach (var component in t.gameObject.components.ToArray())
					DestroyComponent(component);
				t.gameObject.destroyed = true;
				gameObjects.Remove(t.gameObject);
			}
			if (go.transform.parent != null)
				go.transform.parent.children.Remove(go.transform);
			else
				DetachRoot(go);
		}

		static void DestroyComponent(Component component)
		{
			var behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				if (behaviour.live)
					Invoke(behaviour, "OnDisable", null, false);
				behaviour.live = false;
				if (behaviour.awoken)
					Invoke(behaviour, "OnDestroy", null, false);
				StopCoroutines(behaviour, r => true);
				CancelInvokes(behaviour, null);
			}
			component.live = false;
			component.destroyed = true;
			if (!(component is Transform))
				component.gameObject.components.Remove(component);
		}

		#endregion

		#region Messages

		internal static MethodInfo FindMethod(Type type, string name)
		{
			var key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo method;
			if (!methods.TryGetValue(key, out method))
			{
				for (var t = type; t != null && method == null; t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
						.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
				methods[key] = method;
			}
			return method;
		}

		/// <summary>Calls a message method (Awake, Update, OnTriggerEnter...) if the behaviour has one; an IEnumerator result runs as a coroutine.</summary>
		public static bool Invoke(MonoBehaviour behaviour, string name, object argument, bool withArgument)
		{
			var method = FindMethod(behaviour.GetType(), name);
			if (method == null)
				return false;
			try
			{
				var parameters = method.GetParameters();
				var result = method.Invoke(behaviour, parameters.Length == 0 ? null : new[] { argument });
				if (result is IEnumerator)
					StartCoroutine(behaviour, (IEnumerator)result, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static void ScheduleInvoke(MonoBehaviour owner, string name, float delay, float repeatRate)
		{
			invocations.Add(new Invocation { owner = owner, methodName = name, dueAt = Time.time + delay, repeatRate = repeatRate });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string name)
		{
			invocations.RemoveAll(i => i.owner == owner && (name == null || i.methodName == name));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string name)
		{
			return invocations.Any(i => i.owner == owner && i.methodName == name);
		}

		static void RunInvocations()
		{
			foreach (var invocation in invocations.Where(i => i.dueAt <= Time.time).ToArray())
			{
				if (invocation.repeatRate > 0f)
					invocation.dueAt += invocation.repeatRate;
				else
					invocations.Remove(invocation);
				if (invocation.owner.live)
					Invoke(invocation.owner, invocation.methodName, null, false);
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var state = new Routine { owner = owner, root = routine, methodName = methodName };
			state.handle = new Coroutine(state);
			state.stack.Push(routine);
			routines.Add(state);
			Advance(state);
			return state.handle;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Routine, bool> which)
		{
			if (owner == null)
				return;
			foreach (var routine in routines.Where(r => r.owner == owner && which(r)).ToArray())
			{
				routine.finished = true;
				routines.Remove(routine);
			}
		}

		static void Advance(Routine routine)
		{
			while (routine.stack.Count > 0 && !routine.finished)
			{
				var top = routine.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					moved = false;
					routine.stack.Clear();
				}
				if (routine.finished)
					return;
				if (!moved)
				{
					if (routine.stack.Count > 0)
						routine.stack.Pop();
					continue;
				}
				var yielded = top.Current;
				if (yielded is IEnumerator && !(yielded is CustomYieldInstruction))
				{
					routine.stack.Push((IEnumerator)yielded);
					continue;
				}
				routine.waitingOn = yielded;
				var seconds = yielded as WaitForSeconds;
				if (seconds != null)
					routine.resumeAt = Time.time + seconds.seconds;
				return;
			}
			routine.finished = true;
			routines.Remove(routine);
		}

		static bool Ready(Routine routine, bool endOfFrame)
		{
			var waitingOn = routine.waitingOn;
			if (waitingOn is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			if (waitingOn is WaitForSeconds)
				return Time.time >= routine.resumeAt;
			if (waitingOn is CustomYieldInstruction)
				return !((CustomYieldInstruction)waitingOn).keepWaiting;
			if (waitingOn is AsyncOperation)
				return ((AsyncOperation)waitingOn).isDone;
			if (waitingOn is Coroutine)
				return ((Coroutine)waitingOn).routine.finished;
			return true;
		}

		static void ResumeRoutines(bool endOfFrame)
		{
			foreach (var routine in routines.ToArray())
				if (!routine.finished && !routine.owner.destroyed && Ready(routine, endOfFrame))
					Advance(routine);
		}

		#endregion

		#region Serialized fields and cloning

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (field.DeclaringType.Assembly == typeof(Engine).Assembly)
				return true;
			return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(field) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
						yield return field;
		}

		/// <summary>Gives each null serialized field of a game component a blank object, as a scene holds one (but for fields hidden from the Inspector).</summary>
		static void FillSerializedFields(Component component, int depth)
		{
			if (component.destroyed || component.GetType().Assembly == typeof(Engine).Assembly)
				return;
			foreach (var field in SerializedFields(component.GetType()))
			{
				var type = field.FieldType;
				// A field the Inspector hides can't have been given an object in a scene file.
				if (field.GetValue(component) != null || field.IsDefined(typeof(HideInInspector), false))
					continue;
				if (type == typeof(string))
					field.SetValue(component, string.Empty);
				else if (type.IsArray)
					field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
					field.SetValue(component, Activator.CreateInstance(type));
				else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				{
					if (depth < 0)
						continue;
					var child = new GameObject(field.Name);
					child.transform.SetParent(component.transform, false);
					var holder = type == typeof(GameObject) ? null : child.AddComponent(type);
					field.SetValue(component, (object)holder ?? child);
					if (holder != null)
						FillSerializedFields(holder, depth - 1);
				}
				else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
					field.SetValue(component, Activator.CreateInstance(type));
			}
		}

		/// <summary>The asset the AssetBuilder makes for a Resources path, made once; a prefab is kept dormant under an inactive, persistent root, its blank fields filled as a scene's.</summary>
		internal static Object LoadAsset(string path, Type type)
		{
			Object asset;
			if (!assets.TryGetValue(path, out asset) || asset == null)
			{
				if (AssetBuilder == null)
					return null;
				var wasBuilding = building;
				building = new List<Component>();
				try
				{
					asset = AssetBuilder(path, type);
					var prefab = asset as GameObject;
					if (prefab != null)
					{
						// In Unity a loaded prefab belongs to no scene. Here it is an inactive
						// object in the DontDestroyOnLoad scene, so FindObjects with
						// includeInactive also returns its objects.
						if (assetRoot == null)
						{
							assetRoot = new GameObject("Resources");
							assetRoot.SetActive(false);
							MakePersistent(assetRoot);
						}
						prefab.transform.SetParent(assetRoot.transform, false);
					}
				}
				finally
				{
					var built = building;
					building = wasBuilding;
					foreach (var component in built)
						FillSerializedFields(component, 1);
				}
				if (asset == null)
					return null;
				assets[path] = asset;
			}
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		internal static Object Clone(Object original, Action<Transform> place)
		{
			var source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>();
			var wasBuilding = building;
			building = building ?? new List<Component>();
			GameObject copy;
			try
			{
				copy = CloneHierarchy(source, null, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component && !(pair.Key is Transform))
						foreach (var field in SerializedFields(pair.Key.GetType()))
							field.SetValue(pair.Value, CloneValue(field.GetValue(pair.Key), map));
				copy.name = source.name + "(Clone)";
				place?.Invoke(copy.transform);
			}
			finally
			{
				building = wasBuilding;
			}
			RefreshLifecycle(copy);
			return original is GameObject ? (Object)copy : (Object)map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			copy.SetActive(source.activeSelf);
			if (source.transform.GetType() != typeof(Transform))
				copy.AddComponent(source.transform.GetType());
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (var field in SerializedFields(source.transform.GetType()).Where(f => f.DeclaringType != typeof(Transform)))
				field.SetValue(copy.transform, field.GetValue(source.transform));
			if (parent != null)
				copy.transform.SetParent(parent, false);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source.components.Where(c => !(c is Transform) && !c.destroyed))
			{
				var clone = (Component)Activator.CreateInstance(component.GetType(), true);
				copy.Attach(clone);
				map[component] = clone;
			}
			foreach (var child in source.transform.children.ToArray())
				CloneHierarchy(child.gameObject, copy.transform, map);
			return copy;
		}

		static object CloneValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum)
				return value;
			object mapped;
			if (value is Object)
				return map.TryGetValue(value, out mapped) ? mapped : value;
			var type = value.GetType();
			if (type.IsArray)
			{
				var array = (Array)value;
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (var i = 0; i < array.Length; i++)
					copy.SetValue(CloneValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList && type.IsGenericType)
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
					list.Add(CloneValue(item, map));
				return list;
			}
			// A field holding a non-serializable class keeps the original's reference in the
			// clone; Unity doesn't serialize such a field, so its clone would not share it.
			if (type.IsValueType || !type.IsSerializable)
				return value;
			var instance = Activator.CreateInstance(type, true);
			foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!field.IsDefined(typeof(NonSerializedAttribute), false))
					field.SetValue(instance, CloneValue(field.GetValue(value), map));
			return instance;
		}

		#endregion
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Engine.Routine routine;
		internal Coroutine(Engine.Routine routine) { this.routine = routine; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress jumps from 0 to 1, and allowSceneActivation is stored but never read, so a
		/// queued load finishes at the end of the frame that queued it; in Unity progress climbs,
		/// and a false flag halts the load at 0.9.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
	}
}
