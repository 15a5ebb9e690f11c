// Stand-in for the engine's scene files: scene "Main Menu".
using UnityEngine;

namespace UnityPlayer
{
	public static partial class Scenes
	{
		static void MainMenu()
		{
			Make("Command Line Arguments", null, typeof(CommandLineArguments));
			Make("Provider", null, typeof(TimeProvider), typeof(PlayerProfile), typeof(VelocityService), typeof(CurriculumProvider)).tag = "Provider";
			Make("Rewards Service", null, typeof(RewardsService));
		}
	}
}
