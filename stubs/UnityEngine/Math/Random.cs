// Stand-in for the Unity engine: UnityEngine.Random, a shared pseudo-random source.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random source = new System.Random();

		// Inclusive of both ends.
		public static float value
		{
			get { lock (source) return (float)(source.Next() / (double)(int.MaxValue - 1)); }
		}

		// Max exclusive; returns min when min == max, and a value in (max, min] when min > max.
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			lock (source) return min < max ? source.Next(min, max) : min - source.Next(0, min - max);
		}

		// Both ends inclusive.
		public static float Range(float min, float max) => min + (max - min) * value;
	}
}
