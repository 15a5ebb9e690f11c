// Stand-in for the Unity engine: renderers (materials and bounds held; nothing is drawn).
using System;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared = { new Material() };
		[NonSerialized] bool instanced;

		public bool enabled { get; set; } = true;

		/// <summary>The mesh's box in local space (a unit cube unless set): bounds is its world box.</summary>
		public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
		public Bounds bounds { get { return Collider.BoxBounds(transform, localBounds.center, localBounds.size); } }

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
		}

		/// <summary>This renderer's own copy of its first material, made on first use (as Unity does).</summary>
		public Material material
		{
			get { return Instance().FirstOrDefault(); }
			set { sharedMaterial = value; instanced = true; }
		}

		public Material[] materials
		{
			get { return (Material[])Instance().Clone(); }
			set { sharedMaterials = value; instanced = true; }
		}

		Material[] Instance()
		{
			if (!instanced)
			{
				shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
				instanced = true;
			}
			return shared;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }
}
