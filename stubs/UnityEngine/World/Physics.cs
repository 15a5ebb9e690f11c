// Stand-in for the Unity engine: plain physics (colliders are their axis-aligned bounds): raycasts, layers, trigger and particle messages each fixed step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity physics with every collider reduced to its axis-aligned world bounds.
	/// Raycasts test those boxes against the layer mask and the trigger setting. Once a particle
	/// component hooks PhysicsWorld, each fixed step sends trigger Enter/Stay/Exit messages and
	/// casts one forward ray per emitting system to send OnParticleCollision.
	/// </summary>
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
		}

		/// <summary>The nearest collider whose bounds the ray enters within maxDistance; colliders holding the origin are skipped.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
		}

		/// <summary>Every hit along the ray, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide || queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
			var hits = new List<RaycastHit>();
			foreach (var collider in LiveColliders(triggers))
			{
				RaycastHit hit;
				if ((layerMask & (1 << collider.gameObject.layer)) != 0 && Hit(collider, ray, maxDistance, out hit))
					hits.Add(hit);
			}
			// Sorted nearest first, whereas Unity's RaycastAll returns its hits in no set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		/// <summary>Every enabled collider on an active object (triggers too when asked).</summary>
		internal static List<Collider> LiveColliders(bool withTriggers)
		{
			return Object.FindObjectsOfType<Collider>().Where(c => c.Live && (withTriggers || !c.isTrigger)).ToList();
		}

		internal static bool Hit(Collider collider, Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			// Only the collider's axis-aligned world bounds are tested, so a sphere, capsule or
			// rotated box is hit at its box's face rather than at its real surface as in Unity.
			var box = collider.bounds;
			float distance;
			if (!box.IntersectRay(ray, out distance) || distance < 0f || distance > maxDistance)
				return false;
			var point = ray.GetPoint(distance);
			hit = new RaycastHit { collider = collider, distance = distance, point = point, normal = FaceNormal(box, point, ray.direction) };
			return true;
		}

		// The outward normal of the face the point lies on (the one the ray meets head-on).
		static Vector3 FaceNormal(Bounds box, Vector3 point, Vector3 direction)
		{
			Vector3 lo = box.min, hi = box.max;
			var faces = new[]
			{
				new KeyValuePair<float, Vector3>(Mathf.Abs(point.x - lo.x) - (direction.x > 0f ? 1e-3f : 0f), Vector3.left),
				new KeyValuePair<float, Vector3>(Mathf.Abs(point.x - hi.x) - (direction.x < 0f ? 1e-3f : 0f), Vector3.right),
				new KeyValuePair<float, Vector3>(Mathf.Abs(point.y - lo.y) - (direction.y > 0f ? 1e-3f : 0f), Vector3.down),
				new KeyValuePair<float, Vector3>(Mathf.Abs(point.y - hi.y) - (direction.y < 0f ? 1e-3f : 0f), Vector3.up),
				new KeyValuePair<float, Vector3>(Mathf.Abs(point.z - lo.z) - (direction.z > 0f ? 1e-3f : 0f), Vector3.back),
				new KeyValuePair<float, Vector3>(Mathf.Abs(point.z - hi.z) - (direction.z < 0f ? 1e-3f : 0f), Vector3.forward),
			};
			return faces.OrderBy(f => f.Key).First().Value;
		}
	}

	public struct LayerMask
	{
		static readonly string[] names = new string[32];

		static LayerMask()
		{
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
		}

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		/// <summary>The layer of a name; a name not yet known takes the next free user layer (8-31), as the project's layer list would hold it.</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			var index = Array.IndexOf(names, layerName);
			if (index >= 0)
				return index;
			// Unity returns -1 for a name missing from the project's layer list. Here an unknown
			// name claims the first free layer from 8 to 31, so GetMask of a new name also yields
			// a bit instead of skipping it.
			for (var layer = 8; layer < 32; layer++)
				if (names[layer] == null)
				{
					names[layer] = layerName;
					return layer;
				}
			return -1;
		}

		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] ?? string.Empty : string.Empty; }

		public static int GetMask(params string[] layerNames)
		{
			var mask = 0;
			foreach (var name in layerNames)
			{
				var layer = NameToLayer(name);
				if (layer >= 0)
					mask |= 1 << layer;
			}
			return mask;
		}
	}

	/// <summary>Each fixed step: trigger overlaps (Enter/Stay/Exit) and the forward rays of emitting particle systems.</summary>
	internal static class PhysicsWorld
	{
		static bool hooked;
		static HashSet<KeyValuePair<Collider, Collider>> overlaps = new HashSet<KeyValuePair<Collider, Collider>>();

		internal static void Hook()
		{
			if (hooked)
				return;
			hooked = true;
			Engine.FixedStepped += Step;
		}

		static void Step()
		{
			StepTriggers();
			StepParticles();
		}

		// A trigger and another collider overlapping it, one of the two being a CharacterController (the only moving body here).
		static void StepTriggers()
		{
			var live = Physics.LiveColliders(true);
			var bounds = live.ToDictionary(c => c, c => c.bounds);
			var now = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (var trigger in live.Where(c => c.isTrigger))
				foreach (var other in live)
				{
					// Unity also fires triggers when either side has a Rigidbody. Here a pair
					// fires only when one side is a CharacterController.
					if (other == trigger || !(trigger is CharacterController || other is CharacterController))
						continue;
					if (!bounds[trigger].Intersects(bounds[other]))
						continue;
					var pair = trigger.GetInstanceID() < other.GetInstanceID() ? Pair(trigger, other) : Pair(other, trigger);
					now.Add(pair);
				}
			var before = overlaps;
			overlaps = now;
			foreach (var pair in now.ToArray())
				Send(pair, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			// An overlap ends with Exit only while both colliders still live (Unity sends none for a disabled or destroyed one).
			foreach (var pair in before.Where(p => !now.Contains(p) && p.Key.Live && p.Value.Live).ToArray())
				Send(pair, "OnTriggerExit");
		}

		static KeyValuePair<Collider, Collider> Pair(Collider a, Collider b) { return new KeyValuePair<Collider, Collider>(a, b); }

		static void Send(KeyValuePair<Collider, Collider> pair, string message)
		{
			SendTo(pair.Key.gameObject, message, pair.Value);
			SendTo(pair.Value.gameObject, message, pair.Key);
		}

		internal static void SendTo(GameObject target, string message, object argument)
		{
			if (target == null)
				return;
			foreach (var behaviour in target.GetComponents<MonoBehaviour>())
				if (!behaviour.destroyed)
					Engine.Invoke(behaviour, message, argument, true);
		}

		// An emitting particle system hits the first solid collider along its forward ray: both sides get OnParticleCollision.
		static void StepParticles()
		{
			var emitters = Object.FindObjectsOfType<ParticleSystem>().Where(p => p.isEmitting).Cast<Component>()
				.Concat(Object.FindObjectsOfType<ParticleEmitter>().Where(p => p.enabled && p.emit)).ToArray();
			if (emitters.Length == 0)
				return;
			var solids = Physics.LiveColliders(false);
			foreach (var emitter in emitters)
			{
				// Unity sends OnParticleCollision only for simulated particles whose collision
				// module sends messages. Here every emitting system collides along a single
				// unlimited ray from its position along its forward axis.
				var ray = new Ray(emitter.transform.position, emitter.transform.forward);
				Collider first = null;
				var nearest = float.PositiveInfinity;
				foreach (var collider in solids)
				{
					RaycastHit hit;
					if (Physics.Hit(collider, ray, nearest, out hit) && hit.distance < nearest)
					{
						nearest = hit.distance;
						first = collider;
					}
				}
				if (first == null)
					continue;
				SendTo(emitter.gameObject, "OnParticleCollision", first.gameObject);
				SendTo(first.gameObject, "OnParticleCollision", emitter.gameObject);
			}
		}
	}
}
