// Stand-in for the Unity engine: colliders and the character controller (every collider is its axis-aligned world bounds).
using System;

namespace UnityEngine
{
	/// <summary>A collider: its shape is its axis-aligned world bounds. A bare Collider is a unit box.</summary>
	public class Collider : Component
	{
		public Collider() { PhysicsWorld.Hook(); }

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The world box of the collider.</summary>
		public virtual Bounds bounds { get { return BoxBounds(transform, Vector3.zero, Vector3.one); } }

		/// <summary>Enabled, on an active object, not destroyed: it takes part in physics.</summary>
		internal bool Live { get { return !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy; } }

		public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }

		/// <summary>Casts a ray against this collider only (false when the ray starts inside it).</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Physics.Hit(this, ray, maxDistance, out hitInfo);
		}

		/// <summary>The world AABB of a box (center, size) in the transform's local space.</summary>
		internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
		{
			var half = size * 0.5f;
			var result = new Bounds(t.TransformPoint(center), Vector3.zero);
			for (var i = 0; i < 8; i++)
				result.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
			return result;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return BoxBounds(transform, center, size); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds
		{
			get
			{
				var scale = transform.lossyScale;
				var r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
				return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
			}
		}
	}

	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	/// <summary>An upright capsule (as its box) that Move stops on solid colliders.</summary>
	public class CharacterController : Collider
	{
		const float Contact = 0.001f;

		public Vector3 center { get; set; }
		public float height { get; set; } = 2f;
		public float radius { get; set; } = 0.5f;
		public float slopeLimit { get; set; } = 45f;
		public float stepOffset { get; set; } = 0.3f;
		public float skinWidth { get; set; } = 0.08f;

		[NonSerialized] Vector3 velocityValue;
		[NonSerialized] CollisionFlags flags;

		public Vector3 velocity { get { return velocityValue; } }
		public CollisionFlags collisionFlags { get { return flags; } }
		public bool isGrounded { get { return (flags & CollisionFlags.Below) != 0; } }

		public override Bounds bounds
		{
			get
			{
				var scale = transform.lossyScale;
				var r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
				var h = Mathf.Max(height * Mathf.Abs(scale.y), 2f * r);
				return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, h, 2f * r));
			}
		}

		/// <summary>Moves by motion, axis by axis (y, x, z), stopping at the faces of solid colliders it was not already inside.</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			flags = CollisionFlags.None;
			if (!Live)
				return flags;
			var solids = Physics.LiveColliders(false);
			var box = bounds;
			var start = transform.position;
			var moved = Vector3.zero;
			// Overlap recovery (as Unity's): a controller placed inside a solid collider first leaves it the shortest way out.
			foreach (var other in solids)
			{
				if (other == this || other.transform.IsChildOf(transform))
					continue;
				var ob = other.bounds;
				if (!Overlaps(box, ob, 0) || !Overlaps(box, ob, 1) || !Overlaps(box, ob, 2))
					continue;
				var exit = Vector3.zero;
				var shortest = float.PositiveInfinity;
				for (var axis = 0; axis < 3; axis++)
					foreach (var sign in new[] { 1f, -1f })
					{
						var depth = sign > 0f ? Get(ob.max, axis) - Get(box.min, axis) : Get(box.max, axis) - Get(ob.min, axis);
						if (depth < shortest - Contact || axis == 1 && sign > 0f && depth <= shortest + Contact)
						{
							shortest = depth;
							exit = Set(Vector3.zero, axis, sign * depth);
						}
					}
				box.center += exit;
				moved += exit;
			}
			foreach (var axis in new[] { 1, 0, 2 })
			{
				var d = Get(motion, axis);
				if (d == 0f)
					continue;
				foreach (var other in solids)
				{
					if (other == this || other.transform.IsChildOf(transform))
						continue;
					var ob = other.bounds;
					if (!Overlaps(box, ob, (axis + 1) % 3) || !Overlaps(box, ob, (axis + 2) % 3))
						continue;
					if (d > 0f && Get(box.max, axis) <= Get(ob.min, axis) + Contact && Get(box.max, axis) + d > Get(ob.min, axis))
					{
						d = Mathf.Max(0f, Get(ob.min, axis) - Get(box.max, axis));
						flags |= axis == 1 ? CollisionFlags.Above : CollisionFlags.Sides;
					}
					else if (d < 0f && Get(box.min, axis) >= Get(ob.max, axis) - Contact && Get(box.min, axis) + d < Get(ob.max, axis))
					{
						d = Mathf.Min(0f, Get(ob.max, axis) - Get(box.min, axis));
						flags |= axis == 1 ? CollisionFlags.Below : CollisionFlags.Sides;
					}
				}
				var step = Set(Vector3.zero, axis, d);
				box.center += step;
				moved += step;
			}
			// Resting on a solid collider (within the skin) while not rising counts as grounded too.
			if (motion.y <= 0f && (flags & CollisionFlags.Below) == 0)
				foreach (var other in solids)
				{
					if (other == this || other.transform.IsChildOf(transform))
						continue;
					var ob = other.bounds;
					if (Overlaps(box, ob, 0) && Overlaps(box, ob, 2) && box.min.y >= ob.max.y - Contact && box.min.y <= ob.max.y + skinWidth)
					{
						flags |= CollisionFlags.Below;
						break;
					}
				}
			transform.position = start + moved;
			velocityValue = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
			return flags;
		}

		static bool Overlaps(Bounds a, Bounds b, int axis)
		{
			return Get(a.min, axis) < Get(b.max, axis) - Contact && Get(a.max, axis) > Get(b.min, axis) + Contact;
		}

		static float Get(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

		static Vector3 Set(Vector3 v, int axis, float value)
		{
			if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value;
			return v;
		}
	}

	/// <summary>What a collision message carries (nothing in this stand-in sends OnCollisionEnter: there are no rigidbodies).</summary>
	public class Collision
	{
		public Collision(Collider collider) { this.collider = collider; }
		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}
}
