/*
 * Converts arrays and game room records to and from UNET network messages, with a writer and a
 * reader for each shape. Every array goes out as a UInt16 element count followed by its elements
 * in index order, and each reader consumes exactly that layout. So a writer and a reader must
 * agree on the element type. Integers use the packed variable-length encoding, while strings and
 * booleans use the plain Write overloads. A null array is written as count 0 and read back as an
 * empty array, not null. The game room methods write and read its fields in one fixed sequence
 * that both sides must keep.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
    /// <summary>
    /// Holds only static helpers and no fields, so no call depends on an earlier one.
    /// </summary>
    public class GeneratedNetworkCode
    {
        /// <summary>
        /// Reads a UInt16 count and then that many strings, matching _WriteArrayString_None and the
        /// numbered WriteStringArray methods. For example, a count of 3 consumes the prefix plus
        /// three strings.
        /// </summary>
        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            // ReadUInt16 widens to int, so len ranges from 0 to 65535 and can never be negative.
            int len = reader.ReadUInt16();
            // Zero returns a fresh empty array, which is also how a null array from a matching
            // writer comes back.
            if (len == 0)
                return new string[0];
            string[] value = new string[len];
            for (int i = 0; i < len; i++)
            {
                string item = reader.ReadString();
                value[i] = item;
            }
            return value;
        }

        /// <summary>
        /// Uses the same count-then-items layout, with each item decoded by ReadNetworkId; it pairs
        /// with _WriteArrayNetworkInstanceId_None.
        /// </summary>
        public static NetworkInstanceId[] _ReadArrayNetworkInstanceId_None(NetworkReader reader)
        {
            int len = reader.ReadUInt16();
            if (len == 0)
                return new NetworkInstanceId[0];
            NetworkInstanceId[] value = new NetworkInstanceId[len];
            for (int i = 0; i < len; i++)
            {
                NetworkInstanceId item = reader.ReadNetworkId();
                value[i] = item;
            }
            return value;
        }

        /// <summary>
        /// Pairs with the Int32 array writers. Each packed unsigned value is cast back to int, so a
        /// written -1, sent as 4294967295, reads back as -1.
        /// </summary>
        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            int len = reader.ReadUInt16();
            if (len == 0)
                return new int[0];
            int[] value = new int[len];
            for (int i = 0; i < len; i++)
            {
                int item = (int)reader.ReadPackedUInt32();
                value[i] = item;
            }
            return value;
        }

        /// <summary>
        /// Writes a UInt16 count and then each string in order. The null branch still writes a
        /// count, so the reader finds the prefix it expects.
        /// </summary>
        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            // The count prefix is 16 bits wide, the same width the readers consume with
            // ReadUInt16.
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Instance ids use the same prefix and null handling; only the per-item Write overload
        /// differs.
        /// </summary>
        public static void _WriteArrayNetworkInstanceId_None(NetworkWriter writer, NetworkInstanceId[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Each int is cast to UInt32 and packed, so small non-negative values take few bytes,
        /// while negatives become large unsigned values with the longest encoding.
        /// </summary>
        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.WritePackedUInt32((UInt32)value[j]);
            }
        }

        /// <summary>
        /// Produces the same bytes as _WriteArrayString_None, so _ReadArrayString_None decodes its
        /// output.
        /// </summary>
        public static void WriteStringArray1(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Identical to WriteStringArray1; _ReadArrayString_None reads its output.
        /// </summary>
        public static void WriteStringArray2(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Uses the same encoding as _WriteArrayInt32_None and is readable with
        /// _ReadArrayInt32_None.
        /// </summary>
        public static void WriteInt32Array1(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.WritePackedUInt32((UInt32)value[j]);
            }
        }

        /// <summary>
        /// Another copy of the string array writer, with the same count prefix and null rule.
        /// </summary>
        public static void WriteStringArray3(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Writes the room's fields in a fixed order with no count or tags. Adding, removing or
        /// reordering a field here without the same change in _ReadGameRoom_None shifts every later
        /// read. Int fields are packed, while strings and bools use plain Write.
        /// </summary>
        public static void _WriteGameRoom_None(NetworkWriter writer, GameRoom value)
        {
            writer.WritePackedUInt32((UInt32)value.gameRoomId);
            writer.Write(value.roomName);
            writer.WritePackedUInt32((UInt32)value.roomType);
            writer.Write(value.passwordProtected);
            writer.WritePackedUInt32((UInt32)value.status);
            writer.Write(value.dedServer);
            writer.WritePackedUInt32((UInt32)value.playerCount);
            writer.WritePackedUInt32((UInt32)value.maxPlayers);
            // clientNames is sent as a single string, not through the string array helpers.
            writer.Write(value.clientNames);
            writer.WritePackedUInt32((UInt32)value.gameLengthInMinutes);
            writer.WritePackedUInt32((UInt32)value.worldId);
            writer.Write(value.mission);
            writer.WritePackedUInt32((UInt32)value.topicId);
            writer.Write(value.levelId);
            writer.Write(value.internalAddress);
            writer.WritePackedUInt32((UInt32)value.port);
            writer.Write(value.gameName);
            writer.Write(value.isComplete);
            // This value is read back with ReadSingle, so it travels as a fixed four-byte float
            // rather than a packed integer.
            writer.Write(value.completedLengthInSeconds);
            writer.Write(value.externalAddress);
        }

        /// <summary>
        /// Builds a new GameRoom and fills it in exactly the order _WriteGameRoom_None wrote,
        /// casting packed values back to int.
        /// </summary>
        public static GameRoom _ReadGameRoom_None(NetworkReader reader)
        {
            GameRoom o = new GameRoom();
            o.gameRoomId = (int)reader.ReadPackedUInt32();
            o.roomName = reader.ReadString();
            o.roomType = (int)reader.ReadPackedUInt32();
            o.passwordProtected = reader.ReadBoolean();
            o.status = (int)reader.ReadPackedUInt32();
            o.dedServer = reader.ReadBoolean();
            o.playerCount = (int)reader.ReadPackedUInt32();
            o.maxPlayers = (int)reader.ReadPackedUInt32();
            o.clientNames = reader.ReadString();
            o.gameLengthInMinutes = (int)reader.ReadPackedUInt32();
            o.worldId = (int)reader.ReadPackedUInt32();
            o.mission = reader.ReadString();
            o.topicId = (int)reader.ReadPackedUInt32();
            o.levelId = reader.ReadString();
            o.internalAddress = reader.ReadString();
            o.port = (int)reader.ReadPackedUInt32();
            o.gameName = reader.ReadString();
            o.isComplete = reader.ReadBoolean();
            o.completedLengthInSeconds = reader.ReadSingle();
            o.externalAddress = reader.ReadString();
            return o;
        }

        /// <summary>
        /// Same packed Int32 layout as WriteInt32Array1.
        /// </summary>
        public static void WriteInt32Array2(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.WritePackedUInt32((UInt32)value[j]);
            }
        }

        /// <summary>
        /// Same string array layout as WriteStringArray1.
        /// </summary>
        public static void WriteStringArray4(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Booleans use the same count prefix and null-as-zero rule and are read back by
        /// _ReadArrayBoolean_None.
        /// </summary>
        public static void _WriteArrayBoolean_None(NetworkWriter writer, bool[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Another packed Int32 array writer, decoded by _ReadArrayInt32_None.
        /// </summary>
        public static void WriteInt32Array3(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.WritePackedUInt32((UInt32)value[j]);
            }
        }

        /// <summary>
        /// Same string array layout, decoded by _ReadArrayString_None.
        /// </summary>
        public static void WriteStringArray5(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Same string array layout, decoded by _ReadArrayString_None.
        /// </summary>
        public static void WriteStringArray6(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.Write(value[j]);
            }
        }

        /// <summary>
        /// Same packed Int32 layout as the other Int32 writers.
        /// </summary>
        public static void WriteInt32Array4(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.WritePackedUInt32((UInt32)value[j]);
            }
        }

        /// <summary>
        /// Reads the UInt16 count and then one ReadBoolean per element; a count of 0 gives an empty
        /// array.
        /// </summary>
        public static bool[] _ReadArrayBoolean_None(NetworkReader reader)
        {
            int len = reader.ReadUInt16();
            if (len == 0)
                return new bool[0];
            bool[] value = new bool[len];
            for (int i = 0; i < len; i++)
            {
                bool item = reader.ReadBoolean();
                value[i] = item;
            }
            return value;
        }

        /// <summary>
        /// Same packed Int32 layout, decoded by _ReadArrayInt32_None.
        /// </summary>
        public static void WriteInt32Array5(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.WritePackedUInt32((UInt32)value[j]);
            }
        }

        /// <summary>
        /// Same packed Int32 layout, decoded by _ReadArrayInt32_None.
        /// </summary>
        public static void WriteInt32Array6(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 j = 0; j < value.Length; j++)
            {
                writer.WritePackedUInt32((UInt32)value[j]);
            }
        }
    }
}
