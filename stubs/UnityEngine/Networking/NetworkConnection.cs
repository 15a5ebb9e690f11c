// Stand-in for the Unity engine: UNet's NetworkConnection (one end of a framed TCP link; handlers run on the frame loop).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class PlayerController
	{
		public short playerControllerId = -1;
		public NetworkIdentity unetView;
		public GameObject gameObject;

		public PlayerController() { }

		public PlayerController(GameObject go, short playerControllerId)
		{
			gameObject = go;
			unetView = go.GetComponent<NetworkIdentity>();
			this.playerControllerId = playerControllerId;
		}

		public bool IsValid { get { return playerControllerId != -1; } }
	}

	public class NetworkConnection
	{
		internal Dictionary<short, NetworkMessageDelegate> handlers;
		/// <summary>On a server, the peer's socket address (ip:port); how a client of this same process is recognised.</summary>
		internal string remoteEndPoint;
		internal bool open;

		public int hostId = -1;
		public int connectionId = -1;
		public bool isReady;
		public string address;
		public float lastMessageTime;
		public readonly List<PlayerController> playerControllers = new List<PlayerController>();

		/// <summary>
		/// Also false once this connection has been closed, whereas UNet's isConnected looks only
		/// at hostId.
		/// </summary>
		public bool isConnected { get { return hostId != -1 && open; } }

		public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
		{
			// hostTopology is ignored here; UNet builds the connection's per-channel buffers from
			// its config.
			address = networkAddress;
			hostId = networkHostId;
			connectionId = networkConnectionId;
			open = true;
		}

		/// <summary>Closes the socket; a server then runs its Disconnect handler for this connection.</summary>
		public void Disconnect()
		{
			isReady = false;
			ClientScene.HandleClientDisconnect(this);
			if (hostId == -1 || !open)
				return;
			open = false;
			byte error;
			NetworkTransport.Disconnect(hostId, connectionId, out error);
		}

		public virtual bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, Channels.DefaultReliable); }

		public virtual bool SendUnreliable(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, Channels.DefaultUnreliable); }

		public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			var writer = new NetworkWriter();
			writer.StartMessage(msgType);
			msg.Serialize(writer);
			writer.FinishMessage();
			return SendFrame(writer, channelId);
		}

		internal bool SendFrame(NetworkWriter frame, int channelId)
		{
			byte error;
			if (TransportSend(frame.AsArray(), frame.Length, channelId, out error))
				return true;
			Debug.LogError(string.Format("SendToTransport failed. error:{0} channel:{1} bytesToSend:{2}", (NetworkError)error, channelId, frame.Length));
			return false;
		}

		public virtual bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			return NetworkTransport.Send(hostId, connectionId, channelId, bytes, numBytes, out error);
		}

		internal bool InvokeHandler(short msgType, NetworkReader reader)
		{
			NetworkMessageDelegate handler;
			if (handlers == null || !handlers.TryGetValue(msgType, out handler))
				return false;
			// channelId is always DefaultReliable in this stub, whatever channel carried the
			// frame; UNet passes on the channel the message arrived on.
			handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = Channels.DefaultReliable });
			return true;
		}

		internal bool InvokeHandlerNoData(short msgType) { return InvokeHandler(msgType, new NetworkReader()); }

		/// <summary>A data frame from the peer: its handler, or UNet's error for an unknown type.</summary>
		internal void HandleFrame(short msgType, byte[] payload)
		{
			lastMessageTime = Time.time;
			if (!InvokeHandler(msgType, new NetworkReader(payload)))
				Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
		}

		internal void InvokeError(NetworkError error)
		{
			var writer = new NetworkWriter();
			new NetworkSystem.ErrorMessage { errorCode = (int)error }.Serialize(writer);
			InvokeHandler(MsgType.Error, new NetworkReader(writer));
		}

		public override string ToString()
		{
			return string.Format("hostId: {0} connectionId: {1} isReady: {2} address: {3}", hostId, connectionId, isReady, address);
		}
	}
}
