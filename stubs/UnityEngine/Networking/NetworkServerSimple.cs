// Stand-in for the Unity engine: UNet's NetworkServerSimple (a TCP listener on 127.0.0.1; the UDP relay, useWebSockets = false, listens without a socket).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
	public class NetworkServerSimple
	{
		internal Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		/// <summary>Set for NetworkServer's own host, which listens on TCP whatever useWebSockets says.</summary>
		internal bool tcpHost;
		readonly Dictionary<int, NetworkConnection> byTransportId = new Dictionary<int, NetworkConnection>();
		readonly List<NetworkConnection> connectionList = new List<NetworkConnection>();
		Type connectionClass = typeof(NetworkConnection);
		TcpListener listener;
		int lastConnectionId;

		public int listenPort { get; set; }
		public int serverHostId { get; private set; } = -1;
		public bool useWebSockets { get; set; }
		public HostTopology hostTopology { get; private set; }
		public ReadOnlyCollection<NetworkConnection> connections { get { return connectionList.AsReadOnly(); } }

		public bool Configure(ConnectionConfig config, int maxConnections) { return Configure(new HostTopology(config, maxConnections)); }

		public bool Configure(HostTopology topology)
		{
			hostTopology = topology;
			return true;
		}

		public void SetNetworkConnectionClass<T>() where T : NetworkConnection { connectionClass = typeof(T); }

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

		public void UnregisterHandler(short msgType) { handlers.Remove(msgType); }

		public bool Listen(int serverListenPort)
		{
			if (!useWebSockets && !tcpHost)
			{
				// The UDP relay: no socket of its own; every client reaches the TCP host on the same port.
				serverHostId = NetworkTransport.AddHost();
				listenPort = serverListenPort;
				return true;
			}
			var socket = new TcpListener(IPAddress.Loopback, serverListenPort);
			try
			{
				socket.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError(string.Format("NetworkServer listen on port {0} failed: {1}", serverListenPort, e.Message));
				return false;
			}
			listener = socket;
			serverHostId = NetworkTransport.AddHost();
			// The bound port is kept, so port 0 yields the one the system chose; UNet keeps the
			// number it was passed.
			listenPort = ((IPEndPoint)socket.LocalEndpoint).Port;
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var tcp = socket.AcceptTcpClient();
						Engine.Post(() => Accept(socket, tcp));
					}
				}
				catch (Exception)
				{
					// the listener was stopped
				}
			}) { IsBackground = true, Name = "UNet listener " + listenPort }.Start();
			return true;
		}

		void Accept(TcpListener from, TcpClient tcp)
		{
			var max = hostTopology == null ? int.MaxValue : hostTopology.MaxDefaultConnections;
			if (from != listener || byTransportId.Count >= max)
			{
				tcp.Close();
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
				return;
			}
			var transportId = ++lastConnectionId;
			var conn = (NetworkConnection)Activator.CreateInstance(connectionClass);
			conn.Initialize(link.address, serverHostId, transportId, hostTopology);
			conn.handlers = handlers;
			conn.remoteEndPoint = link.remoteEndPoint;
			byTransportId[transportId] = conn;
			connectionList.Add(conn);
			NetworkTransport.Add(serverHostId, transportId, link);
			link.Start((msgType, payload) =>
			{
				if (from == listener && byTransportId.ContainsKey(transportId))
					conn.HandleFrame(msgType, payload);
			}, error => Closed(from, transportId, error));
			OnConnected(conn);
		}

		void Closed(TcpListener from, int transportId, NetworkError error)
		{
			NetworkConnection conn;
			if (from != listener || !byTransportId.TryGetValue(transportId, out conn))
				return;
			byTransportId.Remove(transportId);
			connectionList.Remove(conn);
			NetworkTransport.Remove(serverHostId, transportId);
			conn.open = false;
			if (error != NetworkError.Ok)
				OnDisconnectError(conn, (byte)error);
			OnDisconnected(conn);
		}

		/// <summary>Events are delivered on the frame loop as they arrive; nothing to pump.</summary>
		public void Update() { }

		public void DisconnectAllConnections()
		{
			foreach (var conn in connectionList.ToArray())
				conn.Disconnect();
		}

		/// <summary>Stops listening and closes every connection, without Disconnect events.</summary>
		public void Stop()
		{
			var socket = listener;
			listener = null;
			if (socket != null)
				socket.Stop();
			foreach (var pair in byTransportId.ToArray())
			{
				byte error;
				pair.Value.open = false;
				NetworkTransport.Disconnect(serverHostId, pair.Key, out error);
				NetworkTransport.Remove(serverHostId, pair.Key);
			}
			byTransportId.Clear();
			connectionList.Clear();
		}

		public virtual void OnConnected(NetworkConnection conn) { conn.InvokeHandlerNoData(MsgType.Connect); }

		public virtual void OnDisconnected(NetworkConnection conn) { conn.InvokeHandlerNoData(MsgType.Disconnect); }

		public virtual void OnDisconnectError(NetworkConnection conn, byte error) { conn.InvokeError((NetworkError)error); }
	}
}
