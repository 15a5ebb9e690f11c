// Stand-in for the UNet weaver's redirection: an RPC body runs only where its client is (a ClientRpc on objects this process runs as a client, a TargetRpc on the client of its connection).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Networking
{
	static class Weaver
	{
		static readonly HashSet<Type> woven = new HashSet<Type>();

		/// <summary>Puts the gate before every RPC the type declares, once a type.</summary>
		internal static void Weave(Type type)
		{
			if (Engine.Prefixer == null)
				return;
			lock (woven)
				for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
					if (woven.Add(t))
						foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (method.IsDefined(typeof(ClientRpcAttribute), false))
								Engine.Prefixer(method, typeof(Weaver).GetMethod(nameof(ClientRpcRunsHere)));
							else if (method.IsDefined(typeof(TargetRpcAttribute), false))
								Engine.Prefixer(method, typeof(Weaver).GetMethod(nameof(TargetRpcRunsHere)));
		}

		public static bool ClientRpcRunsHere(NetworkBehaviour __instance) { return __instance.isClient; }

		public static bool TargetRpcRunsHere(object[] __args)
		{
			var connection = __args.Length > 0 ? __args[0] as NetworkConnection : null;
			return connection != null && NetworkServer.ClientOf(connection) != null;
		}
	}
}
