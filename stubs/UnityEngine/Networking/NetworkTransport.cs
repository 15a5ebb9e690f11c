// Stand-in for the Unity engine: UNet transport (real framed TCP messages on 127.0.0.1) and its held connection settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
	public enum NetworkError { Ok, WrongHost, WrongConnection, WrongChannel, NoResources, BadMessage, Timeout, MessageToLong, WrongOperation, VersionMismatch, CRCMismatch, DNSFailure }

	public enum QosType { Unreliable = 0, Reliable = 3, ReliableFragmented = 4, StateUpdate = 6 }

	public enum ConnectionAcksType { Acks32 = 1, Acks64 = 2, Acks96 = 3, Acks128 = 4 }

	/// <summary>Held values only (the socket is TCP whatever they say), but for ConnectTimeout x MaxConnectionAttempt, the time a client keeps trying to connect.</summary>
	public class ConnectionConfig
	{
		internal readonly List<QosType> channels = new List<QosType>();

		public ushort PacketSize { get; set; } = 1440;
		public ushort FragmentSize { get; set; } = 500;
		public uint ResendTimeout { get; set; } = 1200;
		public uint DisconnectTimeout { get; set; } = 2000;
		public uint ConnectTimeout { get; set; } = 2000;
		public uint MinUpdateTimeout { get; set; } = 10;
		public uint PingTimeout { get; set; } = 500;
		public uint AllCostTimeout { get; set; } = 20;
		public byte NetworkDropThreshold { get; set; } = 5;
		public byte OverflowDropThreshold { get; set; } = 5;
		public byte MaxConnectionAttempt { get; set; } = 10;
		public uint AckDelay { get; set; } = 33;
		public uint SendDelay { get; set; } = 10;
		public ushort MaxCombinedReliableMessageSize { get; set; } = 100;
		public ushort MaxCombinedReliableMessageCount { get; set; } = 10;
		public ushort MaxSentMessageQueueSize { get; set; } = 512;
		public ConnectionAcksType AcksType { get; set; } = ConnectionAcksType.Acks32;
		public bool UsePlatformSpecificProtocols { get; set; }
		public uint InitialBandwidth { get; set; }
		public float BandwidthPeakFactor { get; set; } = 2f;
		public ushort WebSocketReceiveBufferMaxSize { get; set; }
		public uint UdpSocketReceiveBufferMaxSize { get; set; }
		public string SSLCertFilePath { get; set; }
		public string SSLPrivateKeyFilePath { get; set; }
		public string SSLCAFilePath { get; set; }

		public byte AddChannel(QosType value)
		{
			channels.Add(value);
			return (byte)(channels.Count - 1);
		}
	}

	public class HostTopology
	{
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
			// No check of the arguments, unlike UNet, which throws on a null config or on a
			// connection count of zero or below.
			DefaultConfig = defaultConfig;
			MaxDefaultConnections = maxDefaultConnections;
		}

		public ConnectionConfig DefaultConfig { get; private set; }
		public int MaxDefaultConnections { get; private set; }
	}

	/// <summary>The sockets, by host id and connection id. Frames are [int32 payload length][int16 msgType][payload], little-endian.</summary>
	public static class NetworkTransport
	{
		internal const int MaxPayload = 16 * 1024 * 1024;
		static readonly Dictionary<long, Link> links = new Dictionary<long, Link>();
		static int lastHostId = -1;

		static long Key(int hostId, int connectionId) { return ((long)hostId << 32) | (uint)connectionId; }

		internal static int AddHost() { return Interlocked.Increment(ref lastHostId); }

		internal static void Add(int hostId, int connectionId, Link link) { lock (links) links[Key(hostId, connectionId)] = link; }

		internal static void Remove(int hostId, int connectionId) { lock (links) links.Remove(Key(hostId, connectionId)); }

		static Link Find(int hostId, int connectionId)
		{
			Link link;
			lock (links)
				return links.TryGetValue(Key(hostId, connectionId), out link) ? link : null;
		}

		/// <summary>Writes an already framed message to the connection's socket.</summary>
		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			// channelId and its QoS are ignored: every message goes over the one TCP stream,
			// reliable and in order, and no size check gives MessageToLong as UNet can.
			var link = Find(hostId, connectionId);
			error = (byte)(link == null ? NetworkError.WrongConnection : NetworkError.Ok);
			if (link != null && !link.Write(buffer, size))
				error = (byte)NetworkError.WrongConnection;
			return error == 0;
		}

		/// <summary>Closes the socket; the host learns of it on the frame loop, as from a peer's close.</summary>
		public static bool Disconnect(int hostId, int connectionId, out byte error)
		{
			var link = Find(hostId, connectionId);
			error = (byte)(link == null ? NetworkError.WrongConnection : NetworkError.Ok);
			if (link != null)
				link.Close();
			return link != null;
		}

		public static int GetNetworkTimestamp() { return Environment.TickCount; }

		/// <summary>One TCP socket: a background thread reads frames and posts them to the frame loop.</summary>
		internal sealed class Link
		{
			readonly TcpClient tcp;
			readonly NetworkStream stream;
			readonly object gate = new object();
			int closed;

			public Link(TcpClient tcp)
			{
				this.tcp = tcp;
				tcp.NoDelay = true;
				stream = tcp.GetStream();
				var remote = (IPEndPoint)tcp.Client.RemoteEndPoint;
				address = remote.Address.ToString();
				remoteEndPoint = remote.ToString();
				localEndPoint = tcp.Client.LocalEndPoint.ToString();
			}

			public readonly string address, remoteEndPoint, localEndPoint;

			/// <summary>onFrame and onClosed run on the frame loop; onClosed once, after the last frame.</summary>
			public void Start(Action<short, byte[]> onFrame, Action<NetworkError> onClosed)
			{
				new Thread(() =>
				{
					var error = NetworkError.Ok;
					try
					{
						var header = new byte[6];
						while (ReadExactly(header))
						{
							var length = header[0] | header[1] << 8 | header[2] << 16 | header[3] << 24;
							var msgType = (short)(header[4] | header[5] << 8);
							if (length < 0 || length > MaxPayload)
							{
								error = NetworkError.BadMessage;
								break;
							}
							var payload = new byte[length];
							if (!ReadExactly(payload))
								break;
							Engine.Post(() => onFrame(msgType, payload));
						}
					}
					catch (Exception)
					{
					}
					Close();
					Engine.Post(() => onClosed(error));
				}) { IsBackground = true, Name = "UNet " + remoteEndPoint }.Start();
			}

			bool ReadExactly(byte[] buffer)
			{
				for (var read = 0; read < buffer.Length;)
				{
					var n = stream.Read(buffer, read, buffer.Length - read);
					if (n <= 0)
						return false;
					read += n;
				}
				return true;
			}

			public bool Write(byte[] buffer, int size)
			{
				lock (gate)
				{
					try
					{
						stream.Write(buffer, 0, size);
						return true;
					}
					catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
					{
						Close();
						return false;
					}
				}
			}

			public void Close()
			{
				if (Interlocked.Exchange(ref closed, 1) != 0)
					return;
				try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
				tcp.Close();
			}
		}
	}
}
