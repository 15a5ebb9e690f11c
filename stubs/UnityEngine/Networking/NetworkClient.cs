// Stand-in for the Unity engine: UNet's NetworkClient (a TCP connection to a NetworkServer of this or another process), ClientScene and NetworkManager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		static readonly List<NetworkClient> clients = new List<NetworkClient>();
		readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		HostTopology topology;
		volatile int attempt;
		bool connected;
		/// <summary>This end's socket address (ip:port), to be recognised by a server of this process.</summary>
		internal string localEndPoint;

		public NetworkClient() { clients.Add(this); }

		public static List<NetworkClient> allClients { get { return clients; } }
		public static bool active { get; private set; }

		public NetworkConnection connection { get; private set; }
		public string serverIp { get; private set; } = string.Empty;
		public int serverPort { get; private set; }
		public bool isConnected { get { return connected; } }

		public bool Configure(ConnectionConfig config, int maxConnections) { return Configure(new HostTopology(config, maxConnections)); }

		public bool Configure(HostTopology hostTopology)
		{
			topology = hostTopology;
			return true;
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

		public void UnregisterHandler(short msgType) { handlers.Remove(msgType); }

		/// <summary>Connects on a background thread, trying for ConnectTimeout x MaxConnectionAttempt; the Connect handler (or Disconnect, or Error for an unknown host) runs on the frame loop.</summary>
		public void Connect(string serverIp, int serverPort)
		{
			active = true;
			Disconnect();
			this.serverIp = serverIp;
			this.serverPort = serverPort;
			var config = topology == null ? new ConnectionConfig() : topology.DefaultConfig;
			var current = ++attempt;
			var conn = new NetworkConnection();
			conn.Initialize(serverIp, NetworkTransport.AddHost(), 1, topology);
			conn.open = false;
			conn.handlers = handlers;
			connection = conn;
			new Thread(() =>
			{
				TcpClient tcp = null;
				var error = NetworkError.Ok;
				IPAddress address = null;
				try
				{
					// As web requests, a named game host is reached on the machine UNITY_URL_REDIRECT names.
					var redirect = Environment.GetEnvironmentVariable("UNITY_URL_REDIRECT");
					var host = IPAddress.TryParse(serverIp, out address) || string.IsNullOrEmpty(redirect) ? serverIp : new Uri(redirect).Host;
					address = address ?? Dns.GetHostAddresses(host).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).First();
				}
				catch (Exception)
				{
					error = NetworkError.DNSFailure;
				}
				// A refused attempt is tried again a tenth of a second later, until the time is up.
				var deadline = Environment.TickCount + (int)config.ConnectTimeout * Math.Max(1, (int)config.MaxConnectionAttempt);
				while (address != null && current == attempt)
				{
					var candidate = new TcpClient(address.AddressFamily);
					try
					{
						if (candidate.ConnectAsync(address, serverPort).Wait((int)Math.Min(config.ConnectTimeout, Math.Max(1, deadline - Environment.TickCount))))
						{
							tcp = candidate;
							break;
						}
					}
					catch (Exception)
					{
					}
					candidate.Close();
					if (deadline - Environment.TickCount <= 0)
						break;
					Thread.Sleep(100);
				}
				if (tcp == null && error == NetworkError.Ok)
					error = NetworkError.Timeout;
				Engine.Post(() => Connected(current, conn, tcp, error));
			}) { IsBackground = true, Name = "UNet connect " + serverIp + ":" + serverPort }.Start();
		}

		void Connected(int current, NetworkConnection conn, TcpClient tcp, NetworkError error)
		{
			if (current != attempt)
			{
				if (tcp != null)
					tcp.Close();
				return;
			}
			if (tcp == null)
			{
				if (error == NetworkError.DNSFailure)
					conn.InvokeError(error);
				else
					conn.InvokeHandlerNoData(MsgType.Disconnect);
				return;
			}
			NetworkTransport.Link link;
			try
			{
				link = new NetworkTransport.Link(tcp);
			}
			catch (Exception)
			{
				tcp.Close();
				conn.InvokeHandlerNoData(MsgType.Disconnect);
				return;
			}
			NetworkTransport.Add(conn.hostId, conn.connectionId, link);
			conn.address = link.address;
			conn.open = true;
			localEndPoint = link.localEndPoint;
			connected = true;
			link.Start((msgType, payload) =>
			{
				if (current == attempt)
					conn.HandleFrame(msgType, payload);
			}, closeError =>
			{
				NetworkTransport.Remove(conn.hostId, conn.connectionId);
				if (current != attempt)
					return;
				connected = false;
				conn.open = false;
				ClientScene.HandleClientDisconnect(conn);
				if (closeError != NetworkError.Ok)
					conn.InvokeError(closeError);
				conn.InvokeHandlerNoData(MsgType.Disconnect);
			});
			conn.InvokeHandlerNoData(MsgType.Connect);
		}

		public bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, Channels.DefaultReliable); }

		public bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			if (connection == null)
			{
				Debug.LogError("NetworkClient Send with no connection");
				return false;
			}
			if (!connected)
			{
				Debug.LogError("NetworkClient Send when not connected to a server");
				return false;
			}
			return connection.SendByChannel(msgType, msg, channelId);
		}

		/// <summary>Closes the connection at once; no Disconnect handler runs for it (as in UNet).</summary>
		public void Disconnect()
		{
			attempt++;
			connected = false;
			localEndPoint = null;
			if (connection == null)
				return;
			ClientScene.HandleClientDisconnect(connection);
			connection.Disconnect();
			NetworkTransport.Remove(connection.hostId, connection.connectionId);
			connection = null;
		}

		public void Shutdown()
		{
			Disconnect();
			clients.Remove(this);
			if (clients.Count == 0)
				active = false;
		}

		public static void ShutdownAll()
		{
			foreach (var client in clients.ToArray())
				client.Shutdown();
			active = false;
			ClientScene.Shutdown();
		}
	}

	/// <summary>The client's side of players and objects. Objects are the server's of this process (UNet's host), found by netId.</summary>
	public class ClientScene
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static NetworkConnection readyConnection { get; private set; }
		public static bool ready { get; private set; }

		public static void RegisterPrefab(GameObject prefab)
		{
			if (prefab == null || prefab.GetComponent<NetworkIdentity>() == null)
			{
				Debug.LogError("Could not register '" + (prefab == null ? "null" : prefab.name) + "' since it contains no NetworkIdentity component");
				return;
			}
			prefabs[prefab.name] = prefab;
		}

		/// <summary>Sends AddPlayer to the server, with extraMessage serialized into msgData.</summary>
		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
		{
			if (playerControllerId < 0)
			{
				Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
				return false;
			}
			if (readyConn != null)
			{
				ready = true;
				readyConnection = readyConn;
			}
			if (readyConnection == null)
			{
				Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
				return false;
			}
			var msg = new AddPlayerMessage { playerControllerId = playerControllerId };
			if (extraMessage != null)
			{
				var writer = new NetworkWriter();
				extraMessage.Serialize(writer);
				msg.msgData = writer.ToArray();
				msg.msgSize = msg.msgData.Length;
			}
			return readyConnection.Send(MsgType.AddPlayer, msg);
		}

		/// <summary>Asks the server to remove the player; the object is the server's, so it is the server that destroys it.</summary>
		public static bool RemovePlayer(short playerControllerId)
		{
			if (readyConnection == null)
			{
				Debug.LogError("Failed to find player ID " + playerControllerId);
				return false;
			}
			return readyConnection.Send(MsgType.RemovePlayer, new RemovePlayerMessage { playerControllerId = playerControllerId });
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId) { return NetworkServer.FindLocalObject(netId); }

		/// <summary>No client-only objects exist here (objects are the server's of this process, and it keeps them).</summary>
		public static void DestroyAllClientObjects() { }

		internal static void HandleClientDisconnect(NetworkConnection conn)
		{
			if (readyConnection == conn && conn != null)
			{
				ready = false;
				readyConnection = null;
			}
		}

		internal static void Shutdown()
		{
			ready = false;
			readyConnection = null;
		}
	}

	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;

		public List<GameObject> spawnPrefabs = new List<GameObject>();
		public NetworkClient client;

		void Awake() { singleton = this; }

		void OnDestroy()
		{
			if (singleton == this)
				singleton = null;
		}

		public void StopClient()
		{
			if (client != null)
			{
				client.Disconnect();
				client.Shutdown();
			}
			client = null;
			ClientScene.DestroyAllClientObjects();
		}
	}
}
