// Stand-in for the Unity engine: UNet's attributes, plain markers (a call runs where it is made, as on a UNet host).
using System;

namespace UnityEngine.Networking
{
	public static class Channels
	{
		public const int DefaultReliable = 0;
		public const int DefaultUnreliable = 1;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ServerAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ClientAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SyncVarAttribute : Attribute { public string hook; }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CommandAttribute : Attribute { public int channel; }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ClientRpcAttribute : Attribute { public int channel; }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class TargetRpcAttribute : Attribute { public int channel; }
}
