// Stand-in for the Unity engine: legacy Animation (held state: which clips play, their time, speed and weight, by game time; nothing moves).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public sealed class AnimationClip : Object
	{
		/// <summary>Seconds (settable here, as the scene table states it).</summary>
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
	}

	[Serializable]
	public sealed class AnimationState
	{
		internal Animation animation;
		float baseTime, anchoredAt;
		bool enabledValue;
		float speedValue = 1f;

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public WrapMode wrapMode { get; set; }
		public float weight { get; set; } = 1f;
		public int layer { get; set; }
		public float length { get { return clip == null ? 0f : clip.length; } }

		/// <summary>Whether it plays (it stops by itself at its end unless it loops or clamps forever).</summary>
		public bool enabled
		{
			get { Settle(); return enabledValue; }
			set { Settle(); baseTime = RawTime(); anchoredAt = Time.time; enabledValue = value; }
		}

		public float speed
		{
			get { return speedValue; }
			set { Settle(); baseTime = RawTime(); anchoredAt = Time.time; speedValue = value; }
		}

		public float time
		{
			get { Settle(); return RawTime(); }
			set { baseTime = value; anchoredAt = Time.time; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		WrapMode Wrap { get { return wrapMode != WrapMode.Default ? wrapMode : animation != null ? animation.wrapMode : WrapMode.Default; } }

		float RawTime() { return enabledValue ? baseTime + (Time.time - anchoredAt) * speedValue : baseTime; }

		// A once-playing state that has run past its end stops and rewinds, as Unity's does.
		void Settle()
		{
			if (!enabledValue)
				return;
			var wrap = Wrap;
			if (wrap == WrapMode.Loop || wrap == WrapMode.PingPong || wrap == WrapMode.ClampForever)
				return;
			var t = RawTime();
			if (speedValue >= 0f ? t >= length : t <= 0f)
			{
				enabledValue = false;
				baseTime = 0f;
			}
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();

		/// <summary>The default clip (a blank placeholder until set, as missing art is).</summary>
		public AnimationClip clip { get; set; } = new AnimationClip();
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }

		/// <summary>The named state, or null (as Unity) when no clip of that name was added.</summary>
		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }

		public int GetClipCount() { return states.Count; }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			states.Add(new AnimationState { animation = this, clip = clip, name = newName, wrapMode = clip == null ? WrapMode.Default : clip.wrapMode });
		}

		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

		public bool isPlaying { get { return states.Any(s => s.enabled); } }
		public bool IsPlaying(string name) { var state = this[name]; return state != null && state.enabled; }

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		public bool Play(PlayMode mode)
		{
			if (clip == null)
				return false;
			var state = states.FirstOrDefault(s => s.clip == clip);
			if (state == null)
			{
				AddClip(clip, clip.name);
				state = states[states.Count - 1];
			}
			return Play(state.name, mode);
		}

		/// <summary>Plays the named state, stopping the others; one already playing is not rewound.</summary>
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			var state = this[animation];
			if (state == null)
			{
				Debug.LogWarning(string.Format("The animation state {0} could not be played because it couldn't be found!", animation));
				return false;
			}
			foreach (var other in states.Where(s => s != state && (mode == PlayMode.StopAll || s.layer == state.layer)))
				Stop(other);
			if (!state.enabled)
				state.enabled = true;
			state.weight = 1f;
			return true;
		}

		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }

		/// <summary>Plays the named state beside the others at the target weight.</summary>
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			var state = this[animation];
			if (state == null)
				return;
			if (!state.enabled)
				state.enabled = true;
			state.weight = targetWeight;
		}

		public void Stop()
		{
			foreach (var state in states)
				Stop(state);
		}

		public void Stop(string name)
		{
			var state = this[name];
			if (state != null)
				Stop(state);
		}

		static void Stop(AnimationState state)
		{
			state.enabled = false;
			state.time = 0f;
		}

		public void Rewind()
		{
			foreach (var state in states)
				state.time = 0f;
		}

		public void Rewind(string name)
		{
			var state = this[name];
			if (state != null)
				state.time = 0f;
		}

		public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }
	}
}
