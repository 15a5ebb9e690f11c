/// <summary>
/// Define the roles of network peers.
/// </summary>
public enum NetworkPeer { Unknown, Server, Client }
