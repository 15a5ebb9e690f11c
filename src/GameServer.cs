using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Base for the match server. One TCP/WebSocket NetworkServer and one UDP RelayServer listen on the
/// same port. A player is kept in exactly one of the two states, active or disconnected.
/// </summary>
public abstract class GameServer :
	MonoBehaviour
{

	#region Instance Fields

	/// <summary>
	/// Must match the message type the client listens on for denials.
	/// </summary>
	const short ServerDeniedPlayerMessageType = 49;

	protected TimeProvider time;
	protected RelayServer udpRelayServer;

	[SerializeField]
	GameObject matchPrefab;

	[SerializeField]
	float secondsBeforeRetryingFailedInitialization;

	protected string matchPassword;

	#endregion

	#region Instance Properties

	/// <summary>
	/// The two active maps are kept in step: each approved player has one entry in each, keyed by
	/// connection and by name.
	/// </summary>
	public IDictionary<NetworkConnection, Player> ActivePlayersByConnection { get; protected set; }
	public IDictionary<string, NetworkConnection> ActiveConnectionsByGameName { get; protected set; }
	/// <summary>
	/// Keeps departed players by name so the same player can be matched when they rejoin; removed
	/// again on approval.
	/// </summary>
	public IDictionary<string, Player> DisconnectedPlayersByGameName { get; protected set; }

	#endregion

	#region Instance Methods

	// event hooks

	protected virtual void Awake ()
	{
		this.time = GameObject.FindObjectOfType<TimeProvider>();

		this.ActivePlayersByConnection = new Dictionary<NetworkConnection, Player>(16);
		this.ActiveConnectionsByGameName = new Dictionary<string, NetworkConnection>(16);
		this.DisconnectedPlayersByGameName = new Dictionary<string, Player>(16);
	}

	protected virtual void Start ()
	{
	}

	// initialization

	protected void InitializeServer ()
	{
		// Read only to report it if initialization fails.
		var address = Network.player.ipAddress;
		var port = StateStore.Get<int>("Match Port", 28005);
		var capacity = StateStore.Get<int>("Match Maximum Players", 16);
		this.matchPassword = StateStore.Get<string>("Match Password", string.Empty);

		if(this.InitializeServer(port, capacity))
		{
			UnityEngine.Debug.LogFormat("Server initialized on port {0} for {1} players on first attempt.", port, capacity);
			return;
		}
		
		UnityEngine.Debug.LogWarningFormat("Server initialization failed for port {0} on first attempt. Retrying in {1} seconds.", port, this.secondsBeforeRetryingFailedInitialization);

		// Only one retry is made; after that the subclass is told through
		// OnServerInitializationFailed.
		this.AfterSeconds(this.secondsBeforeRetryingFailedInitialization, () =>
		{
			if(this.InitializeServer(port, capacity))
				UnityEngine.Debug.LogFormat("Server initialized on port {0} for {1} players on second attempt.", port, capacity);
			else
			{
				UnityEngine.Debug.LogErrorFormat("Server initialization failed for port {0} on second attempt. No more attempts will be made.", port);

				this.OnServerInitializationFailed(address, port);
			}
		});
	}

	bool InitializeServer (int port, int capacity)
	{
		// configure TCP server
		NetworkServer.Configure(NetworkSettings.CreateConnectionConfig(), capacity * 2);
		NetworkServer.useWebSockets = true;
		
		// listen for matches on TCP server
		this.RegisterServerHandlers();
		var listening = NetworkServer.Listen(port);

		// configure and listen for incoming connections on UDP relay server
		this.udpRelayServer = new RelayServer
			(
				connection => {}, // do nothing on incoming connections
				disconnection => // remove the player on disconnect
				{
					if(this.ActivePlayersByConnection.ContainsKey(disconnection))
						this.OnPlayerDisconnect(disconnection, this.ActivePlayersByConnection[disconnection]);
				}
			);
		this.udpRelayServer.useWebSockets = false;
		this.udpRelayServer.Configure(NetworkSettings.CreateConnectionConfig(), capacity * 2);
		// Relay connections use their own connection class, unlike the TCP server.
		this.udpRelayServer.SetNetworkConnectionClass<OffsettedNetworkConnection>();
		var listeningUdp = this.udpRelayServer.Listen(port);

		UnityEngine.Debug.LogFormat("TCP server is {1} on port {0}.\nUDP server is {3} on port {2}.",
			NetworkServer.listenPort, NetworkServer.active ? "active" : "inactive", 
			this.udpRelayServer.listenPort, listeningUdp ? "active" : "inactive");

		
		// Both servers must be listening. If either fails, both are shut down so the retry starts
		// from scratch.
		if(listening && listeningUdp)
		{
			NetworkServer.SpawnObjects();
			
			var matchObject = GameObject.Instantiate(this.matchPrefab);
			// The match is set up before it is spawned, so clients receive it already set up.
			this.InitializeMatch(matchObject.GetComponent<Match>());
			NetworkServer.Spawn(matchObject);

			return true;
		}

		// Also stops whichever server did start, freeing the port for the retry.
		this.FinalizeServer();

		return false;
	}

	/// <summary>
	/// Registers message handlers for all available NetworkServer messages.
	/// </summary>
	protected virtual void RegisterServerHandlers ()
	{
		NetworkServer.RegisterHandler(MsgType.Error, networkMessage =>
			{
				UnityEngine.Debug.LogFormat("Network error at {0}.\n{1}", 
					networkMessage.conn, networkMessage.ReadMessage<ErrorMessage>());
			});


		NetworkServer.RegisterHandler(MsgType.Connect, networkMessage =>
			{
				UnityEngine.Debug.LogFormat("Established connection with {0}.", networkMessage.conn);
			});
		
		NetworkServer.RegisterHandler(MsgType.Ready, networkMessage =>
			{
				UnityEngine.Debug.LogFormat("Client readied at {0}.", networkMessage.conn);
			});

		NetworkServer.RegisterHandler(MsgType.AddPlayer, networkMessage =>
			{
				var addPlayerMessage = networkMessage.ReadMessage<AddPlayerMessage>();
				// The client packs its PlayerRequestMessage into AddPlayer's data, so it is read
				// twice: first the envelope, then the payload.
				var request = new NetworkReader(addPlayerMessage.msgData).ReadMessage<PlayerRequestMessage>();
				
				this.OnPlayerConnect(networkMessage.conn, request);
			});

		NetworkServer.RegisterHandler(MsgType.RemovePlayer, networkMessage =>
			{
				// RemovePlayer and Disconnect both lead here. The ContainsKey check makes the
				// second one do nothing once the player is gone.
				if(this.ActivePlayersByConnection.ContainsKey(networkMessage.conn))
					this.OnPlayerDisconnect(networkMessage.conn, this.ActivePlayersByConnection[networkMessage.conn]);
			});

		NetworkServer.RegisterHandler(MsgType.Disconnect, networkMessage =>
			{
				if(this.ActivePlayersByConnection.ContainsKey(networkMessage.conn))
					this.OnPlayerDisconnect(networkMessage.conn, this.ActivePlayersByConnection[networkMessage.conn]);
			});
	}

	protected abstract void OnServerInitializationFailed (string ipAddress, int port);

	// event loop

	protected virtual void Update ()
	{
		// The relay only pumps its messages while the TCP server is active.
		if(NetworkServer.active)
			this.udpRelayServer.Update();
	}

	protected abstract void InitializeMatch (Match match);

	// player event handling
	
	void OnPlayerConnect(NetworkConnection connection, PlayerRequestMessage message)
	{
		var denialReason = this.OnPlayerRequest(connection, message);
		// any error code other than no error denies the player
		if(denialReason != DenialResponse.ErrorCode.NoError)
		{
			this.OnPlayerDenial(connection, message, denialReason);

			var denial = new DenialResponse();
			denial.code = denialReason;
			connection.Send(ServerDeniedPlayerMessageType, denial);

			// The denial is sent first and the disconnect is delayed 3 seconds so the message can
			// reach the client. The check skips connections that have already closed.
			this.AfterSeconds(3.0f, () => {
				if(connection.isConnected)
				{
					try
					{
						connection.Disconnect();
					}
					catch(Exception exception)
					{
						UnityEngine.Debug.LogFormat("[{0}] Exception thrown while disconnecting denied player: {1}", DateTime.Now, exception);
					}
				}
			});
			return;
		}

		var player = this.OnPlayerApproval(connection, message);

		// Add throws if the connection or name is already active, for example a duplicate game
		// name, and then the player object is never added.
		this.ActivePlayersByConnection.Add(connection, player);
		this.ActiveConnectionsByGameName.Add(player.Name, connection);
		// Clears any earlier disconnected record so a returning player is kept in only one state.
		this.DisconnectedPlayersByGameName.Remove(player.Name);

		NetworkServer.AddPlayerForConnection(connection, player.Avatar.gameObject, 0);
		this.OnPlayerInitialized(connection, player);
	}
	
	void OnPlayerDisconnect (NetworkConnection connection, Player player)
	{
		this.ActivePlayersByConnection.Remove(connection);
		this.ActiveConnectionsByGameName.Remove(player.Name);
		// Add throws if that name is already in the disconnected map, and then OnPlayerRemoval and
		// the cleanup below do not run.
		this.DisconnectedPlayersByGameName.Add(player.Name, player);
		
		this.OnPlayerRemoval(connection, player);
			
		NetworkServer.DestroyPlayersForConnection(connection);

		// A player removed by RemovePlayer may still be connected, so the connection is closed
		// here too.
		if(connection.isConnected)
			connection.Disconnect();
	}

	/// <summary>
	/// Shut the server down and close all associated network connections.
	/// </summary>
	protected virtual void FinalizeServer()
	{
		// Relay connections are closed before the servers stop.
		udpRelayServer.DisconnectAllConnections();
		NetworkServer.Shutdown();
		udpRelayServer.Stop();
	}

	protected void Quit ()
	{
		Application.Quit();
	}

	/// <summary>
	/// Gets the connection of the active player with the given game name.
	/// </summary>
	/// <returns>The connection, or <c>null</c> if no active player has the name.</returns>
	/// <param name="playerName">Game name of the player.</param>
	public NetworkConnection GetConnection (string playerName)
	{
		// This is a linear scan, where a direct key lookup would have the same result because
		// names are unique keys.
		return ActiveConnectionsByGameName
			.Where( pair => pair.Key == playerName )
			.Select( pair => pair.Value )
			.FirstOrDefault();
	}

	// subclass behaviour hooks

	/// <summary>
	/// Denies or approves a player's request to join, providing information to members via chat,
	/// scoreboard and so forth.
	/// </summary>
	/// <returns>The reason the request is denied, or no error if it is approved.</returns>
	/// <param name="connection">Network connection requesting.</param>
	/// <param name="request">Request message as sent by the network connection.</param>
	protected abstract DenialResponse.ErrorCode OnPlayerRequest (NetworkConnection connection, PlayerRequestMessage request);

	/// <summary>
	/// Approve requests from players encountering no trouble with their connection.
	/// </summary>
	/// <param name="connection">The conection requesting to join.</param>
	/// <param name="request">The request message sent by the player.</param>
	protected abstract Player OnPlayerApproval (NetworkConnection connection, PlayerRequestMessage request);

	/// <summary>
	/// Deny requests from players encountering trouble with their connection.
	/// </summary>
	/// <param name="connection">The conection requesting to join.</param>
	/// <param name="request">The request message sent by the player.</param>
	/// <param name="denialReason">The reason the request is denied.</param>
	protected abstract void OnPlayerDenial (NetworkConnection connection, PlayerRequestMessage request, DenialResponse.ErrorCode denialReason);

	/// <summary>
	/// Provides information to members via chat, scoreboard and so forth about
	/// players joining the game.
	/// </summary>
	/// <param name="connection">Connection.</param>
	/// <param name="player">Player.</param>
	protected abstract void OnPlayerInitialized (NetworkConnection connection, Player player);

	/// <summary>
	/// Prepares the game for a potential return of the departed player.
	/// </summary>
	/// <param name="connection">Connection.</param>
	/// <param name="player">Player.</param>
	protected abstract void OnPlayerRemoval (NetworkConnection connection, Player player);

	#endregion

}
