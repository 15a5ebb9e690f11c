// Stand-in for the Unity engine: UNet's NetworkWriter and NetworkReader (real little-endian binary, UNet's string and packed-integer layouts).
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		const int MaxStringLength = 1024 * 32;
		static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);
		byte[] buffer;
		int position;

		public NetworkWriter() { buffer = new byte[64]; }
		public NetworkWriter(byte[] buffer) { this.buffer = buffer; }

		internal int Length { get { return position; } }
		internal byte[] AsArray() { return buffer; }

		public byte[] ToArray()
		{
			var copy = new byte[position];
			Array.Copy(buffer, copy, position);
			return copy;
		}

		public void SeekZero() { position = 0; }

		void Reserve(int count)
		{
			if (position + count <= buffer.Length)
				return;
			var grown = new byte[Math.Max(buffer.Length * 2, position + count)];
			Array.Copy(buffer, grown, position);
			buffer = grown;
		}

		void WriteLittleEndian(ulong value, int bytes)
		{
			Reserve(bytes);
			for (var i = 0; i < bytes; i++)
				buffer[position++] = (byte)(value >> (8 * i));
		}

		public void Write(byte value) { WriteLittleEndian(value, 1); }
		public void Write(sbyte value) { WriteLittleEndian((byte)value, 1); }
		public void Write(char value) { WriteLittleEndian((byte)value, 1); }
		public void Write(bool value) { WriteLittleEndian(value ? 1UL : 0UL, 1); }
		public void Write(short value) { WriteLittleEndian((ushort)value, 2); }
		public void Write(ushort value) { WriteLittleEndian(value, 2); }
		public void Write(int value) { WriteLittleEndian((uint)value, 4); }
		public void Write(uint value) { WriteLittleEndian(value, 4); }
		public void Write(long value) { WriteLittleEndian((ulong)value, 8); }
		public void Write(ulong value) { WriteLittleEndian(value, 8); }
		public void Write(float value) { WriteLittleEndian(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0), 4); }
		public void Write(double value) { WriteLittleEndian((ulong)BitConverter.DoubleToInt64Bits(value), 8); }

		/// <summary>UInt16 byte count, then UTF-8; null is written as "".</summary>
		public void Write(string value)
		{
			if (value == null)
			{
				Write((ushort)0);
				return;
			}
			var bytes = encoding.GetBytes(value);
			if (bytes.Length >= MaxStringLength)
				throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
			Write((ushort)bytes.Length);
			Write(bytes, 0, bytes.Length);
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			Reserve(count);
			Array.Copy(buffer, offset, this.buffer, position, count);
			position += count;
		}

		/// <summary>UInt16 count, then the bytes; null or empty is a count of 0.</summary>
		public void WriteBytesAndSize(byte[] buffer, int count)
		{
			if (buffer == null || count == 0)
			{
				Write((ushort)0);
				return;
			}
			// A count above 65535 is cut to its low 16 bits here, but all count bytes are still
			// written. UNet logs an error in that case and writes nothing.
			Write((ushort)count);
			Write(buffer, 0, count);
		}

		/// <summary>UNet's variable-length layout: 1 byte up to 240, up to 5 bytes.</summary>
		public void WritePackedUInt32(uint value)
		{
			if (value <= 240)
				Write((byte)value);
			else if (value <= 2287)
			{
				Write((byte)((value - 240) / 256 + 241));
				Write((byte)((value - 240) % 256));
			}
			else if (value <= 67823)
			{
				Write((byte)249);
				Write((byte)((value - 2288) / 256));
				Write((byte)((value - 2288) % 256));
			}
			else if (value <= 16777215)
			{
				Write((byte)250);
				WriteLittleEndian(value, 3);
			}
			else
			{
				Write((byte)251);
				WriteLittleEndian(value, 4);
			}
		}

		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }
		public void Write(Vector2 value) { Write(value.x); Write(value.y); }
		public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
		public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
		public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
		public void Write(MessageBase msg) { msg.Serialize(this); }

		/// <summary>Starts a frame: a payload length filled in by FinishMessage, then the message type.</summary>
		internal void StartMessage(short msgType)
		{
			SeekZero();
			// The length slot here is a four-byte int, so the header is six bytes and
			// FinishMessage stores the position minus 6. UNet writes a two-byte length before the
			// two-byte type, which makes a four-byte header.
			Write(0);
			Write(msgType);
		}

		internal void FinishMessage()
		{
			var end = position;
			position = 0;
			Write(end - 6);
			position = end;
		}
	}

	public class NetworkReader
	{
		const int MaxStringLength = 1024 * 32;
		static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);
		readonly byte[] buffer;
		int position;

		public NetworkReader() : this(new byte[0]) { }
		public NetworkReader(byte[] buffer) { this.buffer = buffer; }
		public NetworkReader(NetworkWriter writer) { buffer = writer.ToArray(); }

		public uint Position { get { return (uint)position; } }
		public int Length { get { return buffer.Length; } }
		public void SeekZero() { position = 0; }

		ulong ReadLittleEndian(int bytes)
		{
			if (position + bytes > buffer.Length)
				throw new IndexOutOfRangeException("NetworkReader: read out of range: " + ToString());
			ulong value = 0;
			for (var i = 0; i < bytes; i++)
				value |= (ulong)buffer[position++] << (8 * i);
			return value;
		}

		public byte ReadByte() { return (byte)ReadLittleEndian(1); }
		public sbyte ReadSByte() { return (sbyte)ReadLittleEndian(1); }
		public char ReadChar() { return (char)ReadByte(); }
		public bool ReadBoolean() { return ReadByte() == 1; }
		public short ReadInt16() { return (short)ReadLittleEndian(2); }
		public ushort ReadUInt16() { return (ushort)ReadLittleEndian(2); }
		public int ReadInt32() { return (int)ReadLittleEndian(4); }
		public uint ReadUInt32() { return (uint)ReadLittleEndian(4); }
		public long ReadInt64() { return (long)ReadLittleEndian(8); }
		public ulong ReadUInt64() { return ReadLittleEndian(8); }
		public float ReadSingle() { return BitConverter.ToSingle(BitConverter.GetBytes((uint)ReadLittleEndian(4)), 0); }
		public double ReadDouble() { return BitConverter.Int64BitsToDouble((long)ReadLittleEndian(8)); }

		public string ReadString()
		{
			var count = ReadUInt16();
			if (count == 0)
				return string.Empty;
			if (count >= MaxStringLength)
				throw new IndexOutOfRangeException("ReadString() too long: " + count);
			return encoding.GetString(ReadBytes(count));
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0 || position + count > buffer.Length)
				throw new IndexOutOfRangeException("NetworkReader: ReadBytes out of range: (" + count + ") " + ToString());
			var bytes = new byte[count];
			Array.Copy(buffer, position, bytes, 0, count);
			position += count;
			return bytes;
		}

		/// <summary>A count of 0 reads as null.</summary>
		public byte[] ReadBytesAndSize()
		{
			var count = ReadUInt16();
			return count == 0 ? null : ReadBytes(count);
		}

		public uint ReadPackedUInt32()
		{
			var a0 = ReadByte();
			if (a0 < 241)
				return a0;
			var a1 = ReadByte();
			if (a0 <= 248)
				return (uint)(240 + 256 * (a0 - 241) + a1);
			var a2 = ReadByte();
			if (a0 == 249)
				return (uint)(2288 + 256 * a1 + a2);
			var a3 = ReadByte();
			if (a0 == 250)
				return (uint)(a1 + (a2 << 8) + (a3 << 16));
			var a4 = ReadByte();
			if (a0 == 251)
				return (uint)(a1 + (a2 << 8) + (a3 << 16) + (a4 << 24));
			throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
		}

		public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }
		public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }
		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
		public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
		public Color ReadColor() { return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			var msg = new TMsg();
			msg.Deserialize(this);
			return msg;
		}

		public override string ToString() { return string.Format("NetBuf sz:{0} pos:{1}", buffer.Length, position); }
	}
}
