// Stand-in for the engine's scene files: scenes "Space Arena Server" and "Space Arena Client".
using UnityEngine;

namespace UnityPlayer
{
	public static partial class Scenes
	{
		static void SpaceArenaServer()
		{
			Make("Provider", null, typeof(TimeProvider));
		}

		static void SpaceArenaClient()
		{
			Make("Provider", null, typeof(TimeProvider));
		}
	}
}
