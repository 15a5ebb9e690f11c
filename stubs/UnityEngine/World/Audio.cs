// Stand-in for the Unity engine: audio sources (nothing is heard; a clip counts as playing for its length, or until Stop when looping).
using System;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }

		[NonSerialized] float playingUntil = float.NegativeInfinity;
		[NonSerialized] float oneShotsUntil = float.NegativeInfinity;

		/// <summary>True while the played clip (or a one-shot) lasts, and from Play until Stop when looping.</summary>
		public bool isPlaying
		{
			get { return isActiveAndEnabled && (Time.time < playingUntil || Time.time < oneShotsUntil); }
		}

		public void Play()
		{
			if (clip == null)
				return;
			playingUntil = loop ? float.PositiveInfinity : Time.time + Length(clip);
		}

		public void Stop()
		{
			playingUntil = float.NegativeInfinity;
			oneShotsUntil = float.NegativeInfinity;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
				oneShotsUntil = Math.Max(oneShotsUntil, Time.time + Length(clip));
		}

		float Length(AudioClip played) { return played.length / Math.Max(Math.Abs(pitch), 0.01f); }
	}
}
