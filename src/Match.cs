/*
 * Keeps a networked match's phase, timing, curriculum, players and teams in step between the
 * server and its clients using UNet SyncVars and RPCs. On the server, Initialize seeds the synced
 * fields and teams, and SetPhase moves between phases. The timer's Ticked handler pushes elapsed
 * and match seconds, while player and team changes go out through SendUpdatedPlayer and
 * SendUpdatedTeam. On clients, SyncVar hooks rebuild Phase, the timer and the curriculum, and RPCs
 * create or update Player and Team records and raise join, leave and team-change events.
 * Subclasses supply Ready, player creation and phase lengths, and Ready runs only after the base
 * handlers are attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public abstract class Match : NetworkBehaviour {

	// Fields serialized from within the Inspector.
	#pragma warning disable CS0649
	[SerializeField]
	protected GameObject playerPrefab;
	[SerializeField]
	protected string[] teamNames;
	#pragma warning restore CS0649

	// Synchronized fields, automatically updated from the server.

	[SyncVar(hook = "SyncPhaseName")]
	string phaseName;
	[SyncVar(hook = "SyncSecondsInCurrentPhase")]
	float secondsInCurrentPhase;
	[SyncVar(hook = "SyncSecondsElapsedInCurrentPhase")]
	float secondsElapsedInCurrentPhase;
	[SyncVar]
	float matchSeconds;
	[SyncVar]
	int teamCapacity;
	[SyncVar]
	int playerCapacity;
	[SyncVar(hook = "SyncMatchCurriculum")]
	string matchCurriculum;
	[SyncVar]
	GameRoom gameRoom;

	/// <summary>
	/// Set on clients by the PlayerJoined handler from OnStartClient; it stays empty on a server
	/// with no client, leaving LocalPlayer null.
	/// </summary>
	string localPlayerName;
	/// <summary>
	/// Server-only and zero until Play begins, which stops the tick handler from counting match
	/// seconds before then.
	/// </summary>
	float matchStartTime;

	public MatchPhase Phase { get; protected set; }
	public float MatchSeconds {
		get { return matchSeconds; }
	}
	public float SecondsRemainingInCurrentPhase {
		// For example, a 60-second phase with 15 seconds elapsed gives 45, and a phase with no
		// limit gives infinity.
		get { return FloatExtensions.IsFinite(secondsInCurrentPhase) ? secondsInCurrentPhase - secondsElapsedInCurrentPhase : float.PositiveInfinity; }
	}
	public Timer CurrentPhaseTimer { get; protected set; }

	public IDictionary<string, Team> TeamsByName { get; protected set; }
	public int TeamCount {
		get { return TeamsByName.Count; }
	}
	public int TeamCapacity {
		get { return teamCapacity; }
	}
	public bool HasTeams {
		// Initialize creates the four teams only when the room type is above zero, so this also
		// tells whether TeamsByName is filled.
		get { return gameRoom.roomType > 0; }
	}

	public IDictionary<string, Player> PlayersByName { get; protected set; }
	public Player LocalPlayer {
		// The dictionary indexer throws if the local name has not yet been added to PlayersByName.
		get { return string.IsNullOrEmpty(localPlayerName) ? null : PlayersByName[localPlayerName]; }
	}
	public IEnumerable<Player> RemotePlayers {
		// The query is evaluated lazily, and LocalPlayer is looked up again for each player.
		get { return PlayersByName.Values.Where(player => player != LocalPlayer); }
	}
	public int PlayerCount {
		get { return PlayersByName.Count; }
	}
	public int PlayerCapacity {
		get { return playerCapacity; }
	}
	public Curriculum MatchCurriculum { get; protected set; }

	public GameRoom GameRoom {
		get { return gameRoom; }
	}

	public event EventHandler MatchStarted;
	public event EventHandler MatchEnded;
	public event EventHandler<MatchPhaseChangedEventArgs> PhaseChanged;
	public event EventHandler<PlayerJoinedEventArgs> PlayerJoined;
	public event EventHandler<PlayerLeavingEventArgs> PlayerLeaving;
	public event EventHandler<PlayerLeftEventArgs> PlayerLeft;
	public event EventHandler<PlayerTeamChangedEventArgs> PlayerTeamChanged;

	protected virtual void Awake() {
		// The collections are built here so that Initialize, the start callbacks and early RPCs
		// can all use them.
		CurrentPhaseTimer = new Timer(FindObjectOfType<TimeProvider>());
		TeamsByName = new Dictionary<string, Team>(4);
		PlayersByName = new Dictionary<string, Player>(16);
	}

	[Server]
	protected void Initialize(GameRoom room, Curriculum curriculum, MatchPhase startingPhase) {
		Phase = startingPhase;
		phaseName = Phase.ToString();
		float? phaseNullableSeconds = GetPhaseSeconds(Phase);
		secondsInCurrentPhase = phaseNullableSeconds ?? float.PositiveInfinity;
		secondsElapsedInCurrentPhase = 0f;
		matchSeconds = 0f;
		playerCapacity = room.maxPlayers;
		MatchCurriculum = curriculum;
		// The object is kept for server code, while the text form goes to clients.
		matchCurriculum = curriculum != null ? curriculum.ToString() : string.Empty;

		gameRoom = room;

		if (room.roomType > 0) {
			// Team capacity equals the full player capacity, so a single team may hold every
			// player.
			teamCapacity = PlayerCapacity;
			// These team names must always be set first, in this order, when HasTeams if true.
			foreach (string teamName in new [] { "Blue", "Red", "Green", "Yellow" }) {
				TeamsByName.Add(teamName, new Team(teamName));
			}
		}

		// Finally, reset the timer.
		CurrentPhaseTimer.Reset(secondsInCurrentPhase);
	}

	public override void OnStartServer() {
		// Ticked feeds the synced elapsed time, and it adds match seconds only after Play has
		// started and until the match is Over.
		CurrentPhaseTimer.Ticked += (sender, e) => {
			secondsElapsedInCurrentPhase = CurrentPhaseTimer.ElapsedTime;
			if (matchStartTime > 0f && Phase != MatchPhase.Over)
				matchSeconds = Time.time - matchStartTime;
		};
		PhaseChanged += (sender, e) => {
			// Play records the start time, and Over freezes the match length at the moment the
			// match ends.
			switch (e.PhaseBegan) {
				case MatchPhase.Play:
					matchStartTime = Time.time;
					break;
				case MatchPhase.Over:
					matchSeconds = Time.time - matchStartTime;
					break;
			}
		};

		// Ready must invoke match setup event handlers to set up phases.
		Ready();
		// Send the initial Team objects.
		this.AfterFrame(() => {
			// Each team goes out through RpcUpdateTeam, which creates the team on any client that
			// lacks it.
			foreach (Team team in TeamsByName.Values)
				SendUpdatedTeam(team);
		});
	}

	public override void OnStartClient() {
		// Retrieve SyncVars sent during initialization.
		SyncPhaseName(phaseName);
		// These explicit calls pass the initial SyncVar values through the same hooks that later
		// updates use.
		SyncSecondsInCurrentPhase(secondsInCurrentPhase);
		SyncSecondsElapsedInCurrentPhase(secondsElapsedInCurrentPhase);
		SyncMatchCurriculum(matchCurriculum);

		// This handler is attached before Ready, so the first local-player join already sets
		// localPlayerName.
		PlayerJoined += (sender, e) => {
			if (e.IsLocalPlayer)
				localPlayerName = e.Player.Name;
		};

		// Ready will process the initial SyncVars.
		Ready();
	}

	/// <summary>
	/// Both start paths call this last, after the base event handlers are attached.
	/// </summary>
	protected abstract void Ready();

	// Operations on match players.

	[Server]
	public Player AddPlayer(string gameName, string preferredTeamName, string avatarName, string skinName, int[] appearanceRewardIds) {
		// The room's player count and client name list below are read from PlayersByName right
		// after InitializePlayer returns.
		Player player = InitializePlayer(gameName, preferredTeamName, avatarName, skinName, appearanceRewardIds);
		GameRoom room = GameRoom;
		room.playerCount = PlayersByName.Count;
		// For example, the players "Ann" and "Bo" give "Ann,Bo".
		room.clientNames = PlayersByName.Keys.JoinWith(",");
		gameRoom = room;

		// On the server no player counts as local, so isLocalPlayer is false.
		OnPlayerJoined(new PlayerJoinedEventArgs(player, isLocalPlayer: false));

		// Both RPCs are deferred by one frame through AfterFrame, and the team update is sent only
		// if the player was placed on a team.
		this.AfterFrame(() => {
			SendUpdatedPlayer(player);
			if (!string.IsNullOrEmpty(player.TeamName))
				SendUpdatedTeam(TeamsByName[player.TeamName]);
		});

		return player;
	}

	protected abstract Player InitializePlayer(string gameName, string preferredTeamName, string avatarName, string skinName, int[] appearanceRewardIds);

	[Server]
	public void RemovePlayer(string gameName) {
		// An unknown name throws here, and the player stays in PlayersByName after leaving.
		Player player = PlayersByName[gameName];
		OnPlayerLeaving(new PlayerLeavingEventArgs(player));
		player.Avatar = null; // null avatar reference indicates a departed player
		// Clients see the avatar ID turn Invalid and raise their own leaving and left events in
		// RpcUpdatePlayer.
		SendUpdatedPlayer(player);
		OnPlayerLeft(new PlayerLeftEventArgs(player));
	}

	protected abstract void FinalizePlayer(string gameName);

	[Server]
	public void SendPlayersAndTeams(NetworkConnection connection) {
		// The arrays below are parallel, each built by enumerating the same Values collection, so
		// index i in every player array describes one player.
		ICollection<Player> players = PlayersByName.Values;
		ICollection<Team> teams = TeamsByName.Values;
		TargetInitializePlayersAndTeams(connection,
			players.Select(player => player.Name).ToArray(),
			players.Select(player => player.Avatar != null ? player.Avatar.netId : NetworkInstanceId.Invalid).ToArray(),
			players.Select(player => player.Score).ToArray(),
			players.Select(player => player.TeamName).ToArray(),
			teams.Select(team => team.Name).ToArray(),
			teams.Select(team => team.Score).ToArray());
	}

	[TargetRpc]
	void TargetInitializePlayersAndTeams(NetworkConnection connection, string[] playerNames, NetworkInstanceId[] avatarIds, int[] playerScores, string[] playerTeams, string[] teamNames, int[] teamScores) {
		// Length mismatches are only logged, and the loops still run on playerNames and teamNames
		// lengths.
		if (new[] { playerNames.Length, avatarIds.Length, playerScores.Length, playerTeams.Length }.Any(quantity => quantity != playerNames.Length))
			Debug.LogErrorFormat("Mismatched player initialization.\n{0} names {1}\n{2} avatar IDs {3}\n{4} scores {5}\n{6} teams {7}", playerNames.Length, playerNames.ToEnumeratedString(), avatarIds.Length, avatarIds.ToEnumeratedString(), playerScores.Length, playerScores.ToEnumeratedString(), playerTeams.Length, playerTeams.ToEnumeratedString());
		if (teamNames.Length != teamScores.Length)
			Debug.LogErrorFormat("Mismatched team initialization.\n{0} names {1}\n{2} scores {3}", teamNames.Length, teamNames.ToEnumeratedString(), teamScores.Length, teamScores.ToEnumeratedString());

		// The client's whole view is replaced instead of merged.
		PlayersByName.Clear();
		for (int i = 0; i < playerNames.Length; ++i) {
			Avatar avatar = avatarIds[i] == NetworkInstanceId.Invalid ? null : ClientScene.FindLocalObject(avatarIds[i]).GetComponent<Avatar>();
			Player player = new Player(playerNames[i], avatar, playerScores[i], playerTeams[i]);
			PlayersByName.Add(player.Name, player);
		}

		TeamsByName.Clear();
		for (int i = 0; i < teamNames.Length; ++i) {
			// Rosters are rebuilt from each player's TeamName rather than being sent separately.
			IEnumerable<string> playerNamesForTeam = PlayersByName.Values.Where(player => player.TeamName == teamNames[i]).Select(player => player.Name);
			Team team = new Team(teamNames[i], playerNamesForTeam, teamScores[i]);
			TeamsByName.Add(team.Name, team);
		}

		// The event is raised only for the connected player whose avatar is local, and First
		// throws if no player matches.
		OnPlayerJoined(new PlayerJoinedEventArgs(PlayersByName.Values.First(player => player.IsConnected && player.Avatar.isLocalPlayer), isLocalPlayer: true));
	}

	[Server]
	public void SendUpdatedPlayer(Player player) {
		// NetworkInstanceId.Invalid encodes a player with no avatar, meaning a player who has
		// departed.
		RpcUpdatePlayer(player.Name, player.Avatar != null ? player.Avatar.netId : NetworkInstanceId.Invalid, player.Score, player.TeamName);
	}

	[ClientRpc]
	void RpcUpdatePlayer(string name, NetworkInstanceId avatarId, int score, string teamName) {
		// The avatar's network ID is resolved to this client's local object.
		Avatar avatar = avatarId == NetworkInstanceId.Invalid ? null : ClientScene.FindLocalObject(avatarId).GetComponent<Avatar>();
		Player player;
		if (PlayersByName.TryGetValue(name, out player)) {
			// If the player previously had but no longer has an avatar, the player is leaving.
			bool isLeaving = player.Avatar != null && avatar == null;
			if (isLeaving)
				OnPlayerLeaving(new PlayerLeavingEventArgs(player));

			// If the player was previously on a team and has switched, the player is changing teams.
			bool isChangingTeams = player.TeamName != null && player.TeamName != teamName;
			string previousTeamName = player.TeamName;

			// Leaving is raised before these fields change, so its handlers see the old avatar,
			// while Left and TeamChanged handlers see the new state.
			player.Avatar = avatar;
			player.Score = score;
			player.TeamName = teamName;

			// If the player had an avatar previously but no longer has one, the player has left.
			if (isLeaving)
				OnPlayerLeft(new PlayerLeftEventArgs(player));
			else if (isChangingTeams)
				OnPlayerTeamChanged(new PlayerTeamChangedEventArgs(player, TeamsByName[previousTeamName], string.IsNullOrEmpty(player.TeamName) ? null : TeamsByName[player.TeamName]));
		} else {
			// An unknown name is treated as a new player joining this client.
			player = new Player(name, avatar, score, teamName);
			PlayersByName.Add(name, player);
			OnPlayerJoined(new PlayerJoinedEventArgs(player, isLocalPlayer: avatar.isLocalPlayer));
		}
	}

	[Server]
	public void SetPlayerTeam(string playerName, string teamName) {
		// The old team's roster is updated and sent before the new team's, and the player update
		// goes out last.
		Player player = PlayersByName[playerName];
		string previousTeamName = player.TeamName;

		// If the player previously had a team, remove the player name from its roster.
		if (!string.IsNullOrEmpty(player.TeamName)) {
			Team previousTeam = TeamsByName[player.TeamName];
			previousTeam.PlayerNames.Remove(player.Name);
			SendUpdatedTeam(previousTeam);
		}

		// If the player's new team is named, add the player name to its roster.
		if (!string.IsNullOrEmpty(teamName)) {
			Team newTeam = TeamsByName[teamName];
			newTeam.PlayerNames.Add(player.Name);
			SendUpdatedTeam(newTeam);

			player.TeamName = newTeam.Name;
		} else
			player.TeamName = null;

		// Update the player to all clients.
		SendUpdatedPlayer(player);
		// A host's client shares this player record, so its RpcUpdatePlayer sees no change.
		if (isClient && previousTeamName != null && previousTeamName != player.TeamName)
			OnPlayerTeamChanged(new PlayerTeamChangedEventArgs(player, TeamsByName[previousTeamName], string.IsNullOrEmpty(player.TeamName) ? null : TeamsByName[player.TeamName]));
	}

	// Operations on match teams.

	[Server]
	protected void SendUpdatedTeam(Team team) {
		// The full roster is sent every time, and clients replace their copy with it.
		RpcUpdateTeam(team.Name, team.PlayerNames.ToArray(), team.Score);
	}

	[ClientRpc]
	void RpcUpdateTeam(string name, string[] playerNames, int score) {
		Team team;
		if (TeamsByName.TryGetValue(name, out team)) {
			// Clearing before AddRange makes the client roster exactly match the server's.
			team.PlayerNames.Clear();
			team.PlayerNames.AddRange(playerNames);
			team.Score = score;
		} else {
			team = new Team(name, playerNames, score);
			TeamsByName.Add(name, team);
		}
	}

	[Server]
	public void SetGameRoomId(int roomId) {
		GameRoom room = GameRoom;
		room.gameRoomId = roomId;
		gameRoom = room;
	}

	[Server]
	public void SetGameRoomStatus(int status) {
		GameRoom room = GameRoom;
		room.status = status;
		gameRoom = room;
	}

	[Server]
	public void SetGameRoomComplete() {
		GameRoom room = GameRoom;
		room.isComplete = true;
		room.completedLengthInSeconds = MatchSeconds;
		gameRoom = room;
	}

	protected Team GetSmallestAvailableTeam() {
		// The seed count is TeamCapacity + 1, so any team that is not over capacity beats it, and
		// the strict < keeps the first smallest team in enumeration order. With capacity 8 and
		// counts Blue 2, Red 1, Green 1, Yellow 3, the result is Red. With no teams, the key stays
		// empty and the lookup throws.
		KeyValuePair<string, int> smallestTeamCount = TeamsByName.Values.Aggregate(new KeyValuePair<string, int>(string.Empty, TeamCapacity + 1), (namedTeamCount, team) => team.PlayerNames.Count < namedTeamCount.Value ? new KeyValuePair<string, int>(team.Name, team.PlayerNames.Count) : namedTeamCount);
		return TeamsByName[smallestTeamCount.Key];
	}

	// Operations on Match phases.

	[Server]
	protected void SetPhase(MatchPhase phase) {
		// The old phase is kept so that PhaseChanged can report both ends of the change.
		MatchPhase phaseEnded = Phase;
		Phase = phase;
		phaseName = phase.ToString();
		float? nullableSecondsInPhase = GetPhaseSeconds(Phase);
		secondsInCurrentPhase = nullableSecondsInPhase ?? float.PositiveInfinity;
		secondsElapsedInCurrentPhase = 0f;

		// Over does not restart the timer and instead marks the room complete.
		if (Phase != MatchPhase.Over) {
			CurrentPhaseTimer.Reset(nullableSecondsInPhase);
			CurrentPhaseTimer.Start();
		} else
			SetGameRoomComplete();

		// PhaseChanged always fires first, followed by MatchStarted for Play or MatchEnded for
		// Over.
		OnPhaseChanged(new MatchPhaseChangedEventArgs(phaseEnded, Phase));
		if (Phase == MatchPhase.Play)
			OnMatchStarted(EventArgs.Empty);
		else if (Phase == MatchPhase.Over)
			OnMatchEnded(EventArgs.Empty);
	}

	/// <summary>
	/// Returning null means the phase has no time limit, which is stored as infinity.
	/// </summary>
	protected abstract float? GetPhaseSeconds(MatchPhase phase);

	// Networked field setters.

	void SyncPhaseName(string newValue) {
		// The hook assigns the field itself and then rebuilds Phase from the name.
		phaseName = newValue;

		MatchPhase phaseEnded = Phase;
		Phase = (MatchPhase)Enum.Parse(typeof(MatchPhase), phaseName);

		// The events run one frame later and read Phase at that time.
		this.AfterFrame(() => {
			OnPhaseChanged(new MatchPhaseChangedEventArgs(phaseEnded, Phase));

			if (Phase == MatchPhase.Play)
				OnMatchStarted(EventArgs.Empty);
			else if (Phase == MatchPhase.Over)
				OnMatchEnded(EventArgs.Empty);
		});
	}

	void SyncSecondsInCurrentPhase(float newValue) {
		secondsInCurrentPhase = newValue;

		// Infinity is turned back into null, the form Timer.Reset receives for an unlimited phase
		// in SetPhase.
		CurrentPhaseTimer.Reset(FloatExtensions.IsFinite(secondsInCurrentPhase) ? secondsInCurrentPhase : default(float?));
		CurrentPhaseTimer.Start();
	}

	void SyncSecondsElapsedInCurrentPhase(float newValue) {
		secondsElapsedInCurrentPhase = newValue;

		// The server's elapsed seconds are passed to StartOver so that the client timer follows
		// the server value.
		CurrentPhaseTimer.StartOver(secondsElapsedInCurrentPhase);
	}

	void SyncMatchCurriculum(string newValue) {
		matchCurriculum = newValue;
		// Curriculum.Parse reverses the ToString text set in Initialize.
		MatchCurriculum = string.IsNullOrEmpty(matchCurriculum) ? null : Curriculum.Parse(matchCurriculum);
	}

	// Event invocations.

	void OnMatchStarted(EventArgs e) {
		// Each invoker checks for subscribers before raising, so an event with no handlers does
		// nothing.
		if (MatchStarted != null)
			MatchStarted(this, e);
	}

	void OnMatchEnded(EventArgs e) {
		if (MatchEnded != null)
			MatchEnded(this, e);
	}

	void OnPhaseChanged(MatchPhaseChangedEventArgs e) {
		if (PhaseChanged != null)
			PhaseChanged(this, e);
	}

	void OnPlayerJoined(PlayerJoinedEventArgs e) {
		if (PlayerJoined != null)
			PlayerJoined(this, e);
	}

	void OnPlayerLeaving(PlayerLeavingEventArgs e) {
		if (PlayerLeaving != null)
			PlayerLeaving(this, e);
	}

	void OnPlayerLeft(PlayerLeftEventArgs e) {
		if (PlayerLeft != null)
			PlayerLeft(this, e);
	}

	void OnPlayerTeamChanged(PlayerTeamChangedEventArgs e) {
		if (PlayerTeamChanged != null)
			PlayerTeamChanged(this, e);
	}

}
