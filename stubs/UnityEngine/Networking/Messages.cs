// Stand-in for the Unity engine: UNet's messages (MessageBase, NetworkMessage, MsgType, the system messages) and NetworkInstanceId.
using System;

namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }
		public virtual void Serialize(NetworkWriter writer) { }
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;
		public int channelId;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { return reader.ReadMessage<TMsg>(); }
		public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase { msg.Deserialize(reader); }
	}

	/// <summary>UNet's message type numbers.</summary>
	public class MsgType
	{
		public const short Command = 5;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Error = 34;
		public const short Ready = 35;
		public const short AddPlayer = 37;
		public const short RemovePlayer = 38;
		public const short Highest = 47;
	}

	public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
	{
		readonly uint value;

		public NetworkInstanceId(uint value) { this.value = value; }

		public uint Value { get { return value; } }
		public bool IsEmpty() { return value == 0; }

		public static NetworkInstanceId Invalid { get { return new NetworkInstanceId(uint.MaxValue); } }
		public static NetworkInstanceId Zero { get { return new NetworkInstanceId(0); } }

		public bool Equals(NetworkInstanceId other) { return value == other.value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId && Equals((NetworkInstanceId)obj); }
		public override int GetHashCode() { return (int)value; }
		public override string ToString() { return value.ToString(); }
		public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.value == b.value; }
		public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.value != b.value; }
	}
}

namespace UnityEngine.Networking.NetworkSystem
{
	public class ErrorMessage : MessageBase
	{
		public int errorCode;

		public override void Deserialize(NetworkReader reader) { errorCode = reader.ReadUInt16(); }
		public override void Serialize(NetworkWriter writer) { writer.Write((ushort)errorCode); }
		public override string ToString() { return "ErrorMessage " + errorCode + " (" + (NetworkError)errorCode + ")"; }
	}

	/// <summary>msgData carries the serialized extra message that ClientScene.AddPlayer was given.</summary>
	public class AddPlayerMessage : MessageBase
	{
		public short playerControllerId;
		public int msgSize;
		public byte[] msgData;

		public override void Deserialize(NetworkReader reader)
		{
			playerControllerId = (short)reader.ReadUInt16();
			msgData = reader.ReadBytesAndSize();
			msgSize = msgData == null ? 0 : msgData.Length;
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((ushort)playerControllerId);
			writer.WriteBytesAndSize(msgData, msgSize);
		}
	}

	public class RemovePlayerMessage : MessageBase
	{
		public short playerControllerId;

		public override void Deserialize(NetworkReader reader) { playerControllerId = (short)reader.ReadUInt16(); }
		public override void Serialize(NetworkWriter writer) { writer.Write((ushort)playerControllerId); }
	}
}
