/*
 * Accepts connections on a separate simple server and registers each one with the main
 * NetworkServer as an external connection, reporting connects and disconnects through the
 * callbacks given at construction.
 */
using System;
using UnityEngine.Networking;

public class RelayServer : NetworkServerSimple
{
	private Action<NetworkConnection> relayConnection;
	private Action<NetworkConnection> relayDisconnection;

	public RelayServer(Action<NetworkConnection> onConnect, Action<NetworkConnection> onDisconnect)
	{
		relayConnection = onConnect;
		relayDisconnection = onDisconnect;
	}

	public override void OnConnected(NetworkConnection conn)
	{
		NetworkServer.AddExternalConnection(conn);
		// The connection is added first, so the callback sees it registered.
		relayConnection(conn);
	}

	public override void OnDisconnected(NetworkConnection conn)
	{
		// On disconnect the callback runs before removal, while the connection is still
		// registered.
		relayDisconnection(conn);
		NetworkServer.RemoveExternalConnection(conn.connectionId);
	}
}
