// Stand-in for the Unity engine: the legacy Network.player address, and the UNet namespaces Types and Match that the game imports.
namespace UnityEngine
{
	public struct NetworkPlayer
	{
		/// <summary>Servers listen on the loopback address only.</summary>
		public string ipAddress { get { return "127.0.0.1"; } }
	}

	public class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}
}

namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong { Invalid = ulong.MaxValue }
}

namespace UnityEngine.Networking.Match
{
	/// <summary>Present so that the game's import of this namespace resolves; matchmaking isn't used.</summary>
	public class MatchInfo { }
}
