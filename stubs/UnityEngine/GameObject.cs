// Stand-in for the Unity engine: GameObject, its components, activation, tags and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal Engine.SceneData sceneData;
		[NonSerialized] bool activeSelfValue = true;
		[NonSerialized] Transform transformComponent;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transformComponent = new Transform();
			Attach(transformComponent);
			Engine.Register(this);
			foreach (var type in components)
				AddComponent(type);
		}

		internal void Attach(Component component)
		{
			component.gameObjectValue = this;
			components.Add(component);
		}

		internal void ReplaceTransform(Transform replacement)
		{
			var old = transformComponent;
			replacement.CopyHierarchyFrom(old);
			components[components.IndexOf(old)] = replacement;
			replacement.gameObjectValue = this;
			transformComponent = replacement;
			old.destroyed = true;
		}

		public Transform transform { get { return transformComponent; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted here, and CompareTag only compares the text; Unity rejects
		/// assigning or comparing against a tag that is not defined in the tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy { get { return !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public Scene scene { get { return new Scene(transform.root.gameObject.sceneData); } }

		public void SetActive(bool value)
		{
			if (activeSelfValue == value)
				return;
			activeSelfValue = value;
			Engine.RefreshLifecycle(this);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// DisallowMultipleComponent is not checked here, so a second copy is always added; Unity
		/// refuses it, logs an error and returns null.
		/// </summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
					if (required != null && GetComponent(required) == null)
						AddComponent(required);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type != transform.GetType())
					ReplaceTransform((Transform)Activator.CreateInstance(type));
				return transform;
			}
			var component = (Component)Activator.CreateInstance(type, true);
			Attach(component);
			Engine.ComponentAdded(component);
			return component;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }

		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }

		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return transform.SelfAndDescendants()
				.Where(t => includeInactive || t.gameObject.activeInHierarchy)
				.SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }

		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			var found = new List<Component>();
			for (var t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					found.AddRange(t.gameObject.GetComponents(type));
			return found.ToArray();
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			var received = false;
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
				received |= Engine.Invoke(behaviour, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public static GameObject Find(string name)
		{
			var path = name.TrimStart('/').Split('/');
			foreach (var root in Engine.LiveGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
			{
				if (root.name != path[0])
					continue;
				var found = path.Length == 1 ? root.transform : root.transform.Find(string.Join("/", path.Skip(1)));
				if (found != null && found.gameObject.activeInHierarchy)
					return found.gameObject;
			}
			if (path.Length == 1)
				return Engine.LiveGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
		/// a UnityException.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.LiveGameObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}
}
