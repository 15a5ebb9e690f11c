// Stand-in for the Unity engine: particle systems (nothing is drawn; an emitting one casts its forward ray each fixed step, see PhysicsWorld).
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public ParticleSystem() { PhysicsWorld.Hook(); }

		[NonSerialized] bool? playing;
		bool emissionEnabled = true;

		/// <summary>Whether it plays from the start (held; it plays until Stop unless this is false).</summary>
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying { get { return !destroyed && gameObject.activeInHierarchy && (playing ?? playOnAwake); } }
		public bool isStopped { get { return !isPlaying; } }
		public bool isEmitting { get { return isPlaying && emissionEnabled; } }

		[Obsolete("enableEmission property is deprecated. Use emission.enabled instead.")]
		public bool enableEmission { get { return emissionEnabled; } set { emissionEnabled = value; } }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { ForEach(withChildren, p => p.playing = true); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { ForEach(withChildren, p => p.playing = false); }

		void ForEach(bool withChildren, Action<ParticleSystem> action)
		{
			foreach (var system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
				action(system);
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
		}
	}

	/// <summary>The legacy particle emitter: emits while emit is true.</summary>
	public sealed class ParticleEmitter : Component
	{
		public ParticleEmitter() { PhysicsWorld.Hook(); }

		public bool enabled { get; set; } = true;
		public bool emit { get; set; } = true;
		public float emitterVelocityScale { get; set; } = 0.05f;
	}
}
