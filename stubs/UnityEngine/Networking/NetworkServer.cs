// Stand-in for the Unity engine: UNet's NetworkServer (the TCP host, its handlers, and the spawned objects of this process).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		sealed class Host : NetworkServerSimple
		{
			public override void OnConnected(NetworkConnection conn) { AddConnection(conn); conn.InvokeHandlerNoData(MsgType.Connect); }
			public override void OnDisconnected(NetworkConnection conn) { conn.InvokeHandlerNoData(MsgType.Disconnect); connectionList.Remove(conn); }
		}

		static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		static readonly List<NetworkConnection> connectionList = new List<NetworkConnection>();
		internal static readonly SortedDictionary<uint, NetworkIdentity> spawned = new SortedDictionary<uint, NetworkIdentity>();
		static Host host;
		static HostTopology topology;
		static uint lastNetId;

		public static bool active { get; private set; }
		public static bool useWebSockets { get; set; }
		public static int listenPort { get { return host == null ? 0 : host.listenPort; } }
		public static int serverHostId { get { return host == null ? -1 : host.serverHostId; } }
		public static ReadOnlyCollection<NetworkConnection> connections { get { return connectionList.AsReadOnly(); } }

		/// <summary>A client of this same process is connected and ready: it shares the server's objects (UNet's host).</summary>
		public static bool localClientActive { get { return connectionList.Any(c => c.isReady && c.isConnected && ClientOf(c) != null); } }

		public static bool Configure(ConnectionConfig config, int maxConnections) { return Configure(new HostTopology(config, maxConnections)); }

		public static bool Configure(HostTopology hostTopology)
		{
			topology = hostTopology;
			return true;
		}

		public static bool Listen(int serverPort)
		{
			var listening = new Host { tcpHost = true, handlers = handlers };
			if (topology != null)
				listening.Configure(topology);
			if (!listening.Listen(serverPort))
				return false;
			if (host != null)
				host.Stop();
			host = listening;
			// Only Ready, RemovePlayer and Command get built-in handlers in this stub; UNet also
			// registers ones for player transforms, client authority and animation.
			RegisterDefault(MsgType.Ready, netMsg => SetClientReady(netMsg.conn));
			RegisterDefault(MsgType.RemovePlayer, OnRemovePlayerMessage);
			RegisterDefault(MsgType.Command, OnCommandMessage);
			active = true;
			return true;
		}

		static void RegisterDefault(short msgType, NetworkMessageDelegate handler)
		{
			if (!handlers.ContainsKey(msgType))
				handlers[msgType] = handler;
		}

		/// <summary>Stops listening, drops every connection without events, forgets the handlers and spawned objects.</summary>
		public static void Shutdown()
		{
			if (host != null)
				host.Stop();
			host = null;
			foreach (var conn in connectionList.ToArray())
				conn.Disconnect();
			connectionList.Clear();
			handlers.Clear();
			spawned.Clear();
			active = false;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

		public static void UnregisterHandler(short msgType) { handlers.Remove(msgType); }

		public static void ClearHandlers() { handlers.Clear(); }

		static void AddConnection(NetworkConnection conn)
		{
			if (!connectionList.Contains(conn))
				connectionList.Add(conn);
		}

		/// <summary>A connection accepted elsewhere (the relay) joins this server, under this server's handlers.</summary>
		public static bool AddExternalConnection(NetworkConnection conn)
		{
			if (connectionList.Any(c => c.connectionId == conn.connectionId))
			{
				Debug.LogWarning("AddExternalConnection failed, already connection for id:" + conn.connectionId);
				return false;
			}
			conn.handlers = handlers;
			connectionList.Add(conn);
			return true;
		}

		public static bool RemoveExternalConnection(int connectionId) { return connectionList.RemoveAll(c => c.connectionId == connectionId) > 0; }

		public static bool SendToAll(short msgType, MessageBase msg)
		{
			var sent = true;
			foreach (var conn in connectionList.ToArray())
				sent &= conn.Send(msgType, msg);
			return sent;
		}

		public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
		{
			var conn = connectionList.FirstOrDefault(c => c.connectionId == connectionId);
			if (conn != null)
				return conn.Send(msgType, msg);
			Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
			return false;
		}

		public static bool SendToClientOfPlayer(GameObject player, short msgType, MessageBase msg)
		{
			var conn = connectionList.FirstOrDefault(c => c.playerControllers.Any(p => p.gameObject == player && player != null));
			if (conn != null)
				return conn.Send(msgType, msg);
			Debug.LogError("Failed to send message to player object '" + (player == null ? "null" : player.name) + ", not found in connection list");
			return false;
		}

		// Objects: they live in this process; a client of this process shares them (OnStartClient...).

		/// <summary>The NetworkClient of this process at the other end of a server connection, if any.</summary>
		internal static NetworkClient ClientOf(NetworkConnection conn)
		{
			return conn.remoteEndPoint == null ? null : NetworkClient.allClients.FirstOrDefault(c => c.isConnected && c.localEndPoint == conn.remoteEndPoint);
		}

		static NetworkClient LocalReadyClient()
		{
			return connectionList.Where(c => c.isReady && c.isConnected).Select(ClientOf).FirstOrDefault(c => c != null);
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			NetworkIdentity identity;
			return spawned.TryGetValue(netId.Value, out identity) && identity != null ? identity.gameObject : null;
		}

		public static void Spawn(GameObject obj)
		{
			if (!active)
			{
				Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return;
			}
			var identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
				return;
			}
			if (identity.server)
				return;
			// No spawn message goes to any remote connection here; UNet sends each ready observer
			// an ObjectSpawn message, while this stub only starts the object for a client of this
			// process.
			identity.netIdValue = new NetworkInstanceId(++lastNetId);
			identity.server = true;
			spawned[identity.netIdValue.Value] = identity;
			// With its local client active (ready, or a host's from its start), the object is a client already as its OnStartServer runs.
			var client = LocalReadyClient();
			identity.client = client != null || Engine.Hosting;
			identity.ForEach(b => b.OnStartServer(), "OnStartServer");
			if (identity.client)
				identity.StartClient(client == null ? null : client.connection);
			if (identity.owner == null)
				identity.ForEach(b => b.OnStartAuthority(), "OnStartAuthority");
		}

		/// <summary>Spawns the active scene objects that have a NetworkIdentity and aren't spawned yet.</summary>
		public static bool SpawnObjects()
		{
			if (!active)
				return false;
			// FindObjectsOfType sees only active objects, so disabled scene objects stay
			// unspawned; UNet's SpawnObjects activates them before spawning.
			foreach (var identity in Object.FindObjectsOfType<NetworkIdentity>().Where(i => !i.server).ToArray())
				Spawn(identity.gameObject);
			return true;
		}

		public static void SetClientReady(NetworkConnection conn)
		{
			if (conn.isReady)
				return;
			conn.isReady = true;
			var client = ClientOf(conn);
			// A connection from another process gets none of the spawned objects when it turns
			// ready; UNet sends it each of them.
			if (client != null)
				foreach (var identity in spawned.Values.Where(i => i != null).ToArray())
					identity.StartClient(client.connection);
		}

		/// <summary>Makes player the connection's player: readies the connection, spawns the object; for a client of this process it becomes the local player.</summary>
		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			var identity = player == null ? null : player.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
				return false;
			}
			if (conn.playerControllers.Any(p => p.playerControllerId == playerControllerId && p.gameObject != null))
			{
				Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
				return false;
			}
			conn.playerControllers.RemoveAll(p => p.playerControllerId == playerControllerId);
			conn.playerControllers.Add(new PlayerController(player, playerControllerId));
			identity.owner = conn;
			identity.controllerId = playerControllerId;
			SetClientReady(conn);
			Spawn(player);
			// No Owner message reaches a remote client, as UNet would send, so only a client of
			// this process learns it owns the player.
			var client = ClientOf(conn);
			if (client != null)
			{
				identity.StartClient(client.connection);
				identity.localPlayer = true;
				identity.ForEach(b => b.OnStartAuthority(), "OnStartAuthority");
				identity.ForEach(b => b.OnStartLocalPlayer(), "OnStartLocalPlayer");
			}
			return true;
		}

		public static void Destroy(GameObject obj)
		{
			if (obj == null)
				return;
			var identity = obj.GetComponent<NetworkIdentity>();
			// Observers get no ObjectDestroy message from this stub, unlike UNet; the object is
			// only unspawned and destroyed in this process.
			if (identity != null)
				identity.Unspawn();
			Object.Destroy(obj);
		}

		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (var player in conn.playerControllers.ToArray())
				if (player.gameObject != null)
					Destroy(player.gameObject);
			conn.playerControllers.Clear();
		}

		static void OnRemovePlayerMessage(NetworkMessage netMsg)
		{
			var msg = netMsg.ReadMessage<RemovePlayerMessage>();
			var player = netMsg.conn.playerControllers.FirstOrDefault(p => p.playerControllerId == msg.playerControllerId);
			if (player == null)
			{
				Debug.LogError("Received remove player message but could not find the player ID: " + msg.playerControllerId);
				return;
			}
			netMsg.conn.playerControllers.Remove(player);
			Destroy(player.gameObject);
		}

		/// <summary>A command sent by NetworkBehaviour.SendCommandInternal: [packed cmdHash][netId][arguments].</summary>
		static void OnCommandMessage(NetworkMessage netMsg)
		{
			var cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			var netId = netMsg.reader.ReadNetworkId();
			var target = FindLocalObject(netId);
			if (target == null)
			{
				Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
				return;
			}
			if (target.GetComponent<NetworkIdentity>().owner != netMsg.conn)
			{
				Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
				return;
			}
			if (!NetworkBehaviour.InvokeCommand(target, cmdHash, netMsg.reader))
				Debug.LogError("Found no receiver for incoming command [" + cmdHash + "] on " + target + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
		}
	}
}
