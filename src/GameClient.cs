#pragma warning disable 162
#pragma warning disable 219
#pragma warning disable 414

using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Base for the match client. A connection attempt that fails before a game report exists is
/// retried until the retry timer stops; a denial from the server is never retried.
/// </summary>
public abstract class GameClient :
	MonoBehaviour
{

	#region Change Events

	public event EventHandler Connected;
	public event EventHandler<DisconnectedEventArgs> Disconnected;
	public event EventHandler<JoinMatchFailedEventArgs> JoinFailed;
	public event EventHandler<CurriculumSelectedEventArgs> CurriculumSelected;

	#endregion

	#region Instance Fields & Properties

	/// <summary>
	/// Must match the message type the server sends its denial on, or denials arrive unhandled and
	/// the client waits for a disconnect instead.
	/// </summary>
	const short ServerDeniedPlayerMessageType = 49;

	NetworkClient client;
	GameService service;

	[SerializeField]
	float maxSecondsRetryingConnection;

	[SerializeField]
	float maxSecondsDisconnecting;

	[SerializeField]
	GameObject[] spawnablePrefabs;

	Timer connectionRetryTimer;
	Timer disconnectionTimer;

	bool retryConnection;



	/// <summary>
	/// Gets the controls with which the player is interacting with the game.
	/// </summary>
	public Controls Controls { get; protected set; }

	/// <summary>
	/// Gets the most recent scheme of input method and control layout checked by the game.
	/// </summary>
	public IControlScheme ControlScheme { get; protected set; }

	/// <summary>
	/// Gets the curriculum currently selected by the player.
	/// </summary>
	public Curriculum SelectedCurriculum { get; protected set; }

	/// <summary>
	/// Gets information about the currently played game.
	/// </summary>
	public GameReport GameReport { get; protected set; }

	/// <summary>
	/// Gets the currently active circumstance preventing the player from directing their avatar directly.
	/// </summary>
	public Availability ControlsLock { get; protected set; }

	/// <summary>
	/// Gets information about the local player.
	/// </summary>
	public PlayerProfile LocalPlayerProfile { get; protected set; }

	/// <summary>
	/// Gets the identifier of which connection the client is associated with.
	/// </summary>
	public int HostId { get { return client.connection.hostId; } }

	/// <summary>
	/// Gets the connection Id assigned to the local client instance.
	/// </summary>
	public int ConnectionId { get { return client.connection.connectionId; } }

	#endregion

	#region Class Methods

	/// <summary>
	/// Gets the version of the client sent with its join request.
	/// </summary>
	/// <returns>The version.</returns>
	protected abstract Version GetVersion ();

	#endregion

	#region Instance Methods

	/// <summary>
	/// Awake is called when the script instance is being loaded.
	/// </summary>
	protected virtual void Awake ()
	{
		this.LocalPlayerProfile = GameObject.FindObjectOfType<PlayerProfile>();
		this.service = GameObject.FindObjectOfType<GameService>();
	}

	/// <summary>
	/// Start is called just before the first frame update.
	/// </summary>
	protected virtual void Start ()
	{
		var timeProvider = GameObject.FindObjectOfType<TimeProvider>();
		// Port and host are read again in Connect(); both places need the same keys and defaults
		// so retries go to the same address as the first attempt.
		var port = StateStore.Get<int>("Join Port", 28005);
		var host = StateStore.Get<string>("Join Host", this.service.GameplayHost);

		this.connectionRetryTimer = 
			new Timer(timeProvider, maxSecondsRetryingConnection);
		// Once the retry window runs out, the next failed join logs an error instead of
		// reconnecting.
		this.connectionRetryTimer.Stopped +=
			( sender, e ) => this.retryConnection = false;

		this.disconnectionTimer =
			new Timer(timeProvider, maxSecondsDisconnecting);
		// Runs only when the server has not closed the connection within maxSecondsDisconnecting
		// after Disconnect(). When the server does close it, the Disconnect handler clears this
		// timer first.
		this.disconnectionTimer.Stopped +=
			( sender, e ) =>
			{
				if(client.isConnected)
				{
					UnityEngine.Debug.LogWarning("Forcibly disconnecting (server has not responded)");

					client.Disconnect();

					this.OnDisconnected(new DisconnectedEventArgs(NetworkPeer.Client));

					ClientScene.DestroyAllClientObjects();
					NetworkManager.singleton.StopClient();
				}
			};
		
		this.JoinFailed +=
			( sender, e ) =>
			{
				// Any real denial code ends the attempt. NoError here means a transport-level
				// failure, which is the only case that can be retried.
				if(e.ErrorCode != DenialResponse.ErrorCode.NoError)
				{
					UnityEngine.Debug.LogErrorFormat("Player denied with code: {0}.", e.ErrorCode);
					return;
				}

				if(this.retryConnection)
				{
					// Every retry builds a fresh NetworkClient and registers its handlers again,
					// so retries do not stack handlers on one client.
					Connect(host, port);
					return;
				}

				UnityEngine.Debug.LogError("Exhausted retry attempts.");
			};
	}

	/// <summary>
	/// Initiates the client.
	/// </summary>
	public void Connect ()
	{
		var port = StateStore.Get<int>("Join Port", 28005);
		var host = StateStore.Get<string>("Join Host", this.service.GameplayHost);

		// The flag must be set before the timer restarts so the first failure inside the window is
		// retried.
		this.retryConnection = true;
		this.connectionRetryTimer.StartOver();

		Connect(host, port);
	}

	void Connect (string host, int port)
	{
		// register spawnable prefabs
		foreach(var prefab in spawnablePrefabs)
			ClientScene.RegisterPrefab(prefab);
		
		this.client = new NetworkClient();
		// The client is configured but still not connected here; the handlers below must be
		// registered before Connect is called, or early Connect and Error messages are missed.
		this.client.Configure(NetworkSettings.CreateConnectionConfig(), 4);
		
		this.client.RegisterHandler(MsgType.Connect, networkMessage => 
		{
			var request = new PlayerRequestMessage();
			request.version = this.GetVersion().ToString();
			request.password = StateStore.Get<string>("Join Password", string.Empty);
			request.gameName = this.LocalPlayerProfile.GameName;
			request.teamName = StateStore.Get<string>("Join Team", string.Empty);

			try
			{
				// Suit is split on '_'. Index 1 gives the model and index 2 the suit. "_2" is
				// first turned into " 2" so a trailing "_2" stays with the last part and does not
				// start a fourth one. A suit with fewer than three parts throws, and the join goes
				// ahead without model and suit.
				var components = this.LocalPlayerProfile.Suit.Replace("_2", " 2").Split('_');
				request.model = components[1];
				request.suit = components[2];
			}
			catch(Exception exception)
			{
				UnityEngine.Debug.LogErrorFormat("Failed to retrieve model and skin selections; connecting without them.\n{0}", exception);
			}


			try
			{
				request.appearanceRewardIds = this.LocalPlayerProfile.EquippedRewardIds.ToArray();
			}
			catch(Exception exception)
			{
				UnityEngine.Debug.LogErrorFormat("Failed to retrieve equipped rewards; connecting without them.\n{0}", exception);
			}

			// The join request travels as the AddPlayer payload, and the server reads it back as a
			// PlayerRequestMessage.
			ClientScene.AddPlayer(networkMessage.conn, 0, request);
		});

		this.client.RegisterHandler(MsgType.Disconnect, networkMessage => 
		{
			// No game report means the game never started, so a disconnect counts as a failed join
			// and may be retried. With a report it is a normal server-side disconnect.
			if(this.GameReport == null)
				this.OnJoinFailed(new JoinMatchFailedEventArgs("Disconnected", this.retryConnection, DenialResponse.ErrorCode.NoError));
			else
			{
				this.disconnectionTimer.Clear();
				this.OnDisconnected(new DisconnectedEventArgs(NetworkPeer.Server));

				ClientScene.DestroyAllClientObjects();
				NetworkManager.singleton.StopClient();
			}
		});

		this.client.RegisterHandler(MsgType.Error, networkMessage => 
		{
			if(this.GameReport == null)
				this.OnJoinFailed(new JoinMatchFailedEventArgs("Error code {0}".Format(networkMessage.ReadMessage<ErrorMessage>().errorCode), this.retryConnection, DenialResponse.ErrorCode.NoError));
			else
				UnityEngine.Debug.LogErrorFormat("Client encountered error {0}.", networkMessage.ReadMessage<ErrorMessage>().errorCode);
		});

		this.client.RegisterHandler(ServerDeniedPlayerMessageType, networkMessage =>
		{
			// The client closes its end at once, so the server's disconnect that follows raises no
			// second JoinFailed, which would be retried: a denial is reported once.
			this.client.Disconnect();
			this.OnJoinFailed(new JoinMatchFailedEventArgs("Denied", false, networkMessage.ReadMessage<DenialResponse>().code));
		});

		// connect
		this.client.Connect(host, port);
	}

	/// <summary>
	/// Removes the local player and starts disconnecting from the server.
	/// </summary>
	public void Disconnect ()
	{
		if(this.client == null)	return;
		
		Debug.Log("Disconnecting from server.");
		// Only asks the server to remove the player. The socket is closed by the server's
		// Disconnect message or, failing that, when the disconnection timer stops.
		ClientScene.RemovePlayer(0);

		this.disconnectionTimer.Start();
	}

	/// <summary>
	/// This function is called when the object becomes disabled or inactive.
	/// </summary>
	protected virtual void OnDisable ()
	{
		// Shuts down every NetworkClient in the process, not only this one.
		NetworkClient.ShutdownAll();
	}

	/// <summary>
	/// Disconnect the client when the game quits.
	/// </summary>
	void OnApplicationQuit ()
	{
		Disconnect();
	}

	/// <summary>
	/// Sends the message to the server communicated with to this peer.
	/// </summary>
	/// <param name="messageType">The server message type to send.</param>
	/// <param name="message">The message or payload to be sent to the server.</param>
	public void SendMessage (short messageType, MessageBase message)
	{
		this.client.Send(messageType, message);
	}

	/// <summary>
	/// Registers a new handler for a specific server message type.
	/// </summary>
	/// <param name="messageType">The server message type to handle.</param>
	/// <param name="handler">The message handler.</param>
	public void RegisterHandler (short messageType, NetworkMessageDelegate handler)
	{
		this.client.RegisterHandler(messageType, handler);
	}

	/// <summary>
	/// Raises the curriculum selected event.
	/// </summary>
	/// <param name="e">Event info, contains selected curriculum.</param>
	void OnCurriculumSelected (CurriculumSelectedEventArgs e)
	{
		if(this.CurriculumSelected != null)
			this.CurriculumSelected(this, e);
	}

	void OnDisconnected (DisconnectedEventArgs e)
	{
		if(this.Disconnected != null)
			this.Disconnected(this, e);
	}

	void OnJoinFailed (JoinMatchFailedEventArgs e)
	{
		if(this.JoinFailed != null)
			this.JoinFailed(this, e);
	}

	#endregion

	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			// Closes the connection at once, without the timed removal that Disconnect() uses;
			// there is none to close if Connect was never called.
			if(this.client != null)
				this.client.Disconnect();

			UnityEngine.SceneManagement.SceneManager.LoadScene("Main Menu");
		}
	}

}
