// Stand-in for the Unity engine: UNet's NetworkIdentity and NetworkBehaviour (objects are local: state set by NetworkServer in this process), SyncListInt, NetworkCRC.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
	public sealed class NetworkIdentity : MonoBehaviour
	{
		[NonSerialized] internal NetworkInstanceId netIdValue;
		[NonSerialized] internal bool server, client, clientStarted, localPlayer, destroyNotified;
		[NonSerialized] internal NetworkConnection owner, toServer;
		[NonSerialized] internal short controllerId = -1;

		public NetworkInstanceId netId { get { return netIdValue; } }
		public bool isServer { get { return server && NetworkServer.active; } }
		public bool isClient { get { return client; } }
		public bool isLocalPlayer { get { return localPlayer; } }
		/// <summary>The local player's object on its client; any other object on the server (player objects are taken as localPlayerAuthority).</summary>
		public bool hasAuthority { get { return localPlayer || isServer && owner == null; } }
		public NetworkConnection connectionToClient { get { return owner; } }
		public NetworkConnection connectionToServer { get { return toServer; } }
		public short playerControllerId { get { return controllerId; } }

		internal void ForEach(Action<NetworkBehaviour> action, string what)
		{
			foreach (var behaviour in GetComponents<NetworkBehaviour>())
			{
				try
				{
					action(behaviour);
				}
				catch (Exception e)
				{
					Debug.LogError("Exception in " + what + ":" + e.Message + " " + e.StackTrace);
				}
			}
		}

		/// <summary>This process's client shares the object: OnStartClient, once.</summary>
		internal void StartClient(NetworkConnection connectionToServer)
		{
			toServer = connectionToServer ?? toServer;
			if (clientStarted)
				return;
			client = clientStarted = true;
			ForEach(b => b.OnStartClient(), "OnStartClient");
		}

		/// <summary>Leaves the spawned objects; a client of this process gets OnNetworkDestroy.</summary>
		internal void Unspawn()
		{
			NetworkIdentity known;
			if (NetworkServer.spawned.TryGetValue(netIdValue.Value, out known) && ReferenceEquals(known, this))
				NetworkServer.spawned.Remove(netIdValue.Value);
			if (client && !destroyNotified)
			{
				destroyNotified = true;
				ForEach(b => { if (b != null) b.OnNetworkDestroy(); }, "OnNetworkDestroy");
			}
		}

		void OnDestroy() { Unspawn(); }
	}

	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> commands = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();
		[NonSerialized] NetworkIdentity identity;

		protected NetworkBehaviour() { Weaver.Weave(GetType()); }

		NetworkIdentity View
		{
			get
			{
				if (ReferenceEquals(identity, null))
					identity = GetComponent<NetworkIdentity>();
				return identity;
			}
		}

		/// <summary>
		/// Without a NetworkIdentity these give false, Zero, null or -1; Unity logs an error and
		/// then reads the null identity, so the same call throws there.
		/// </summary>
		public bool isServer { get { return View != null && View.isServer; } }
		public bool isClient { get { return View != null && View.isClient; } }
		public bool isLocalPlayer { get { return View != null && View.isLocalPlayer; } }
		public bool hasAuthority { get { return View != null && View.hasAuthority; } }
		public NetworkInstanceId netId { get { return View == null ? NetworkInstanceId.Zero : View.netId; } }
		public NetworkConnection connectionToClient { get { return View == null ? null : View.connectionToClient; } }
		public NetworkConnection connectionToServer { get { return View == null ? null : View.connectionToServer; } }
		public short playerControllerId { get { return View == null ? (short)-1 : View.playerControllerId; } }

		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnStartAuthority() { }
		public virtual void OnNetworkDestroy() { }
		/// <summary>
		/// Writes nothing; Unity's base writes a packed zero when initialState is false, and its
		/// OnDeserialize reads one back.
		/// </summary>
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
		public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
		public virtual int GetNetworkChannel() { return Channels.DefaultReliable; }
		public virtual float GetNetworkSendInterval() { return 0.1f; }

		/// <summary>The weaver's registration of a command's receiver, by hash.</summary>
		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
		{
			// A repeated hash replaces the earlier entry here; Unity keeps the first one
			// registered.
			commands[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
		}

		internal static bool InvokeCommand(GameObject target, int cmdHash, NetworkReader reader)
		{
			KeyValuePair<Type, CmdDelegate> command;
			if (!commands.TryGetValue(cmdHash, out command))
				return false;
			var behaviour = target.GetComponents<NetworkBehaviour>().FirstOrDefault(b => command.Key.IsInstanceOfType(b));
			if (behaviour == null)
				return false;
			command.Value(behaviour, reader);
			return true;
		}

		/// <summary>The weaver's command send: writer holds [int16 size][int16 msgType][packed cmdHash][netId][arguments]; it goes to the server as a framed message.</summary>
		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			if (!isLocalPlayer && !hasAuthority)
			{
				Debug.LogWarning("Trying to send command for object without authority.");
				return;
			}
			var conn = ClientScene.readyConnection;
			if (conn == null)
			{
				Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
				return;
			}
			// Unity finishes this writer and sends it whole; here the first four header bytes are
			// dropped and the rest is framed anew. msgType is read low byte first, so Command (5)
			// stored as 05 00 gives 5.
			var bytes = writer.ToArray();
			var frame = new NetworkWriter();
			frame.StartMessage((short)(bytes[2] | bytes[3] << 8));
			frame.Write(bytes, 4, bytes.Length - 4);
			frame.FinishMessage();
			conn.SendFrame(frame, channelId);
		}
	}

	/// <summary>
	/// Only holds items; Unity's SyncList also sends each change to clients.
	/// </summary>
	public class SyncList<T> : IList<T>
	{
		readonly List<T> items = new List<T>();

		public int Count { get { return items.Count; } }
		public bool IsReadOnly { get { return false; } }
		public T this[int i] { get { return items[i]; } set { items[i] = value; } }
		public void Add(T item) { items.Add(item); }
		public void Clear() { items.Clear(); }
		public bool Contains(T item) { return items.Contains(item); }
		public void CopyTo(T[] array, int index) { items.CopyTo(array, index); }
		public int IndexOf(T item) { return items.IndexOf(item); }
		public void Insert(int index, T item) { items.Insert(index, item); }
		public bool Remove(T item) { return items.Remove(item); }
		public void RemoveAt(int index) { items.RemoveAt(index); }
		public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	public class SyncListInt : SyncList<int> { }

	/// <summary>Held values only: the weaver's behaviour registrations.</summary>
	public class NetworkCRC
	{
		static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();

		public static void RegisterBehaviour(string name, int channel) { scripts[name] = channel; }
	}
}
