/*
 * Runs the dedicated server for one Velocity match and ties its life to a discovery service. Awake
 * reads settings from StateStore and starts an idle-quit timer, then waits for the match to be
 * provided before wiring the match events and starting a repeating discovery update. Start fetches
 * requirements XML and then initializes the server, and InitializeMatch builds the GameRoom the
 * match reports. Join requests pass through OnPlayerRequest, and two custom message handlers serve
 * match summaries and manual starts. The process quits when it sits idle, when the last player
 * leaves, or a set time after the match ends, and it ends its game room at the service before
 * quitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A game-specific <see cref="GameServer"/> for the Velocity game.
/// </summary>
/// <remarks>
/// Represents a dedicated game server for a networked multiplayer match.
/// Registers/unregisters with a GameRoom discovery service with GameRoom information for the match;
/// initializes the match, validates players, tracks player connections,
/// and quits when the match has ended (or times out).
/// </remarks>
public class VelocityServer : GameServer
{
    /// <summary>
    /// The version of client application from which clients must connect.
    /// </summary>
    public static readonly Version RequiredClientVersion = new Version(1, 1, 0);

    /// <summary>
    /// Custom network message ids: a summary request and its reply, and a request to start the
    /// match by hand; clients have to use the same values.
    /// </summary>
    private const short MatchSummaryRequestId = 410;
    private const short MatchSummaryResponseId = 411;
    private const short StartRequestMessageId = 412;

    [SerializeField]
    private CourseSection startingSection;

    [SerializeField]
    private Transform playerSpawnLocationsParent;

    /// <summary>
    /// Interval between status pushes to the discovery service while the match is not Over.
    /// </summary>
    [SerializeField]
    private float secondsPerDiscoveryUpdate;

    /// <summary>
    /// Default idle time in minutes before quitting when no player has joined; converted to seconds
    /// in Awake.
    /// </summary>
    [SerializeField]
    private float minutesIdleBeforeQuit;

    /// <summary>
    /// Idle time in minutes used in place of the default when the stored idle tolerance is Low.
    /// </summary>
    [SerializeField]
    private float rematchMinutesIdleBeforeQuit;

    /// <summary>
    /// Idle time in minutes used when the match port is above 30000.
    /// </summary>
    [SerializeField]
    private float initRoomMinutesIdleBeforeQuit;

    /// <summary>
    /// How many seconds before the match's completion limit an automatic rematch is requested.
    /// </summary>
    [SerializeField]
    private float secondsThresholdRequestingRematch;

    /// <summary>
    /// Seconds the server stays up after the match ends before it quits, whoever is still
    /// connected.
    /// </summary>
    [SerializeField]
    private float maxSecondsIdleAfterMatch;

    // END OF SERIALIZED FIELDS

    private VelocityMatch match;
    private VelocityService service;

    private Timer discoveryUpdateTimer;
    private Timer idleQuitTimer;
    private Timer rematchRequestTimer;

    /// <summary>
    /// Each player's connection state captured when the match ends, so summaries sent during Over
    /// report who was connected at the finish. It starts empty and is replaced in MatchEnded.
    /// </summary>
    private Dictionary<Player, bool> matchOverConnectionStatesByPlayer;

    /// <summary>
    /// Gets the <see cref="CourseSection"/> representing the starting position
    /// for "Server Run" mode races.
    /// </summary>
    public CourseSection StartingSection
    {
        get { return startingSection; }
    }

    public Transform PlayerSpawnLocationsParent
    {
        get { return playerSpawnLocationsParent; }
    }

    protected override void Awake()
    {
        base.Awake();

        service = FindObjectOfType<VelocityService>();

        TimeProvider time = FindObjectOfType<TimeProvider>();

        matchOverConnectionStatesByPlayer = new Dictionary<Player, bool>(16);

        discoveryUpdateTimer = new Timer(time, secondsPerDiscoveryUpdate);
        // The timer restarts itself after each update, giving a steady heartbeat that stops once
        // the match phase is Over.
        discoveryUpdateTimer.Stopped += (sender, e) => 
        {
            if (match.Phase != MatchPhase.Over)
            {
                UpdateDiscoverability();
                discoveryUpdateTimer.StartOver();
            }
        };
        
        float idleSecondsBeforeQuit = minutesIdleBeforeQuit * 60f;

        // Ports above 30000 pick the short init-room timeout: with initRoomMinutesIdleBeforeQuit
        // at 2 the server quits after 120 idle seconds. Otherwise a Low idle tolerance picks the
        // rematch timeout and any other value the default.
        var port = StateStore.Get<int>("Match Port", 28005);
        if (port > 30000)
        {
            Debug.LogFormat("[{0}] Port set to: {1}. This server is intended to speed up gameroom initialization time and will quit in {2} minute{3}.", DateTime.Now, port, initRoomMinutesIdleBeforeQuit, (initRoomMinutesIdleBeforeQuit > 1) ? "s" : string.Empty);
            idleSecondsBeforeQuit = initRoomMinutesIdleBeforeQuit * 60f;
        }
        else
        {
            idleSecondsBeforeQuit = StateStore.Get<IdleTolerance>("Idle Tolerance", IdleTolerance.Default) == IdleTolerance.Low ? rematchMinutesIdleBeforeQuit * 60f : minutesIdleBeforeQuit * 60f;
        }
        idleQuitTimer = new Timer(time, idleSecondsBeforeQuit);
        // When the idle timer runs out, the room is ended at the discovery service first, and the
        // server quits only inside that callback, so the service hears about it before the process
        // exits.
        idleQuitTimer.Stopped += (sender, e) =>
        {
            FinalizeDiscoverability(gameRoomEnded => 
            {
                FinalizeServer();
                Quit();
            });
        };
        idleQuitTimer.Start();
        
        // The match arrives through a callback, and everything that touches match is wired up
        // inside it. Discovery updates start only after match has been assigned.
        FindObjectOfType<MatchProvider>().ProvideMatch<VelocityMatch>(
            providedMatch =>
            {
                match = providedMatch;

                // The timer runs for the completion limit minus the threshold; with a limit of 60
                // and a threshold of 15 it fires 45 seconds after it starts. It is started only
                // when automatic rematch is on.
                rematchRequestTimer = new Timer(time, match.CompletionLimitSeconds - secondsThresholdRequestingRematch);
                rematchRequestTimer.Stopped += (sender, e) => 
                {
                	Debug.LogFormat("Requesting rematch at {0}s from {1} service.", match.MatchSeconds, service.Environment);
                    var outputCurriculumMetadata = match.MatchCurriculum != null;
	                    // Asks for a new room with the same name, laps, player limits and team
	                    // mode. It sends the password only if this room has one, and -1 or an
	                    // empty skill list when the match has no curriculum.
	                    service.RequestNewGameRoom(
	                        match.GameRoom.roomName, "Space Arena", match.MatchLapCount, match.GameRoom.passwordProtected ? matchPassword : "-1", 3, RequiredClientVersion, match.GameRoom.maxPlayers, service.ServiceReferenceName, match.RequiredPlayerCount, match.GameRoom.roomType == 0 ? "free" : "team",
	                        outputCurriculumMetadata ? GetWorldIdFromSubjectId(match.MatchCurriculum.SubjectId) : -1, outputCurriculumMetadata ? match.MatchCurriculum.PackId : -1, outputCurriculumMetadata ? match.MatchCurriculum.TopicId : -1, outputCurriculumMetadata ? match.MatchCurriculum.SkillIds : new int[0],
	                        response =>
	                        {
	                        	try
	                        	{
		                            // The reply is split on "|", and the fields at index 1 and 3
		                            // become the rematch address and port. A reply with fewer than
		                            // four fields, or a field 3 that is not a number, throws and
		                            // is only logged, leaving the rematch endpoint unset.
		                            string[] responseFields = response.Split(new[] { "|" });
		                            match.SetRematchEndpoint(responseFields[1], int.Parse(responseFields[3]));
	                        	}
	                        	catch (Exception exception)
	                        	{
                           			Debug.LogErrorFormat("Failed to parse new game room response.\n[Response] {0}\n[Exception] {1}", response, exception);
	                        	}
	                        },
	                        error =>
	                        {
	                            Debug.LogErrorFormat("Failed to create rematch.\n[Error] {0}", error);
	                        }
	                   );
                };

                // Automatic rematch is requested at one of two points. It happens when the rematch
                // timer fires during PlayFinishing, or right away when the match reaches Over
                // while that timer has not yet stopped.
                if (StateStore.Get<bool>("Rematch Automatically", false))
                {
                    match.PhaseChanged += (sender, e) =>
                    {
                        if (e.PhaseBegan == MatchPhase.PlayFinishing) rematchRequestTimer.Start();
                        else if (e.PhaseBegan == MatchPhase.Over && !rematchRequestTimer.IsStopped)
                        {
                            // Clearing the timer first stops it from firing later and sending a
                            // second request for the same rematch.
                            rematchRequestTimer.Clear();

                            Debug.LogFormat("Requesting rematch at match end from {0} service.", service.Environment);
                            var outputCurriculumMetadata = match.MatchCurriculum != null;
	                            service.RequestNewGameRoom(
	                                match.GameRoom.roomName, "Space Arena", match.MatchLapCount, match.GameRoom.passwordProtected ? matchPassword : "-1", 3, RequiredClientVersion, match.GameRoom.maxPlayers, service.ServiceReferenceName, match.RequiredPlayerCount, match.GameRoom.roomType == 0 ? "free" : "team",
	                                outputCurriculumMetadata ? GetWorldIdFromSubjectId(match.MatchCurriculum.SubjectId) : -1, outputCurriculumMetadata ? match.MatchCurriculum.PackId : -1, outputCurriculumMetadata ? match.MatchCurriculum.TopicId : -1, outputCurriculumMetadata ? match.MatchCurriculum.SkillIds : new int[0],
	                                response =>
	                                {
	                                	try
	                                	{
	                                		string[] responseFields = response.Split(new[] { "|" });
	                                		match.SetRematchEndpoint(responseFields[1], int.Parse(responseFields[3]));
	                                	}
	                                	catch (Exception exception)
	                                	{
     			                        	Debug.LogErrorFormat("Failed to parse new game room response.\n[Response] {0}\n[Exception] {1}", response, exception);
	                                	}
	                                },
	                                error =>
	                                {
	                                    Debug.LogErrorFormat("Failed to create rematch.\n[Error] {0}", error);
	                                }
	                        );
                        }
                    };
                }

                // A join also pushes the new player count to the discovery service and cancels the
                // idle-quit timer.
                match.PlayerJoined += (sender, e) =>
                {
                    Debug.LogFormat("{0} ({1}) joined the match.", e.Player.Name, string.IsNullOrEmpty(e.Player.TeamName) ? "No Team" : e.Player.TeamName);
                    UpdateDiscoverability();
                    idleQuitTimer.Clear();
                };

                match.PlayerLeft += (sender, e) =>
                {
                    Debug.LogFormat("{0} ({1}) left the match.", e.Player.Name, string.IsNullOrEmpty(e.Player.TeamName) ? "No Team" : e.Player.TeamName);

                    // Quits as soon as no active connections remain, in any phase, after ending
                    // the room at the discovery service.
                    if (ActivePlayersByConnection.Count == 0)
                    {
                        discoveryUpdateTimer.Clear();
                        Debug.Log("No more players remain in the match. Quitting now.");
                        FinalizeDiscoverability(gameRoomEnded =>
                        {
                            FinalizeServer();
                            Quit();
                        });
                    }
                };

                match.MatchEnded += (sender, e) =>
                {
                    // Keyed by Player object, so the summary handler can look up the snapshot for
                    // each player it lists.
                    matchOverConnectionStatesByPlayer = match.PlayersByName.ToDictionary(pair => pair.Value, pair => pair.Value.IsConnected);

                    // The room is marked complete and ended at the service, but the server keeps
                    // running so clients can still ask for the final summary until disconnectTimer
                    // fires.
                    FinalizeDiscoverability(gameRoomEnded =>
                    {
                    });

                    var disconnectTimer = new Timer(time, maxSecondsIdleAfterMatch);
                    disconnectTimer.Stopped += (disconnectSender, disconnectArgs) =>
                    {
                        FinalizeServer();
                        Quit();
                    };
                    disconnectTimer.Start();
                };

                UpdateDiscoverability();
                discoveryUpdateTimer.Start();
            }
        );
    }

    protected override void Start()
    {
        base.Start();

        // The server initializes whether or not the requirements XML loads; on failure nothing is
        // stored under "Requirements" and a warning is logged.
        this.RequestXml(
            new WWW(service.RequirementsUrl),
            requirementsXml =>
            {
                StateStore.Set<XDocument>("Requirements", requirementsXml);
                InitializeServer();
            },
            exception =>
            {
                Debug.LogWarningFormat("Failed to retrieve requirements XML.\n[URL] {0}\n[Exception] {1}", service.RequirementsUrl, exception);
                InitializeServer();
            }
        );
    }

    /// <summary>
    /// Registers network message handlers on the server instance.
    /// </summary>
    protected override void RegisterServerHandlers()
    {
        base.RegisterServerHandlers();

        NetworkServer.RegisterHandler
        (
            MatchSummaryRequestId,
            networkMessage =>
            {
                var message = new MatchSummaryMessage();

                // Builds the summary on demand from the match's current state and sends it only to
                // the connection that asked.
                message.matchId = match.GameRoom.gameRoomId.ToString();
                message.roomName = match.GameRoom.roomName;
                message.matchCurriculum = match.MatchCurriculum != null ? match.MatchCurriculum.ToString() : string.Empty;
                message.phase = match.Phase.ToString();
                // secondsRemaining holds two kinds of value. A negative number counts laps left,
                // and a non-negative one counts seconds. With 3 laps and the leader on lap 1, Play
                // reports -2; before play it reports -3, during PlayFinishing it reports the
                // rounded seconds left, and Over reports 0.
                switch (match.Phase)
                {
                    case MatchPhase.Play:
                        message.secondsRemaining = -1 * (match.MatchLapCount - match.GetLeadingLapCount());
                        break;
                    case MatchPhase.PlayFinishing:
                        message.secondsRemaining = Mathf.RoundToInt(match.SecondsRemainingInCurrentPhase);
                        break;
                    case MatchPhase.Over:
                        message.secondsRemaining = 0;
                        break;
                    default:
                        message.secondsRemaining = -1 * match.MatchLapCount;
                        break;
                }
                // A required player count of -1 means the match waits for a start request, not a
                // player count; InitializeMatch sets it when the joining-phase seconds are -1.
                message.awaitsManualStart = match.Phase == MatchPhase.PlayersRequired && match.RequiredPlayerCount == -1;

                // All player arrays are built from this one ordering, highest score first, so
                // index i in each array refers to the same player.
                var playersInLeaderboardOrder = match.PlayersByName.Values.OrderByDescending(player => player.Score).ToArray();
                message.playerNames = playersInLeaderboardOrder.Select(player => player.Name).ToArray();
                // During Over the snapshot taken at match end is used in place of live connection
                // states.
                message.playerConnectionStates = match.Phase == MatchPhase.Over ? playersInLeaderboardOrder.Select(player => matchOverConnectionStatesByPlayer[player]).ToArray() : playersInLeaderboardOrder.Select(player => player.IsConnected).ToArray();
                message.playerScores = playersInLeaderboardOrder.Select(player => player.Score).ToArray();
                message.playerTeams = playersInLeaderboardOrder.Select(player => player.TeamName).ToArray();

                // Team arrays follow the same rule: one descending-score ordering shared by names
                // and scores.
                var teamsInLeaderboardOrder = match.TeamsByName.Values.OrderByDescending(team => team.Score).ToArray();
                message.teamNames = teamsInLeaderboardOrder.Select(team => team.Name).ToArray();
                message.teamScores = teamsInLeaderboardOrder.Select(team => team.Score).ToArray();

                message.rematchIpAddress = match.RematchIpAddress;
                message.rematchPort = match.RematchPort;

                networkMessage.conn.Send(MatchSummaryResponseId, message);
            }
        );

        NetworkServer.RegisterHandler
        (
            StartRequestMessageId,
            networkMessage =>
            {
                // A start request takes effect only while the match awaits a manual start; in any
                // other case it is ignored.
                if (match.Phase == MatchPhase.PlayersRequired && match.RequiredPlayerCount == -1) match.StartCountdown();
            }
        );
    }

    protected override void OnServerInitializationFailed(string ipAddress, int port)
    {
        // The room is ended at the discovery service using the address and port the server failed
        // on, and the process quits whether that request succeeds or fails.
        service.RequestEndGameRoom
        (
            ipAddress,
            port,
            response =>
            {
                Debug.LogFormat("[{0}] Ended game room at discovery service. Quitting now.", DateTime.Now);
                Quit();
            },
            errorMessage =>
            {
                Debug.LogErrorFormat("[{0}] Failed to end game room at discovery service. Quitting now.\n{1}", DateTime.Now, errorMessage);
                Quit();
            }
        );
    }

    protected override void InitializeMatch(Match match)
    {
        // Each setting is read from StateStore with a fallback default, such as 2 laps, a minimum
        // of 1 player and 30 seconds for joining.
        var curriculum = StateStore.Get<Curriculum>("Match Curriculum", null);
        var minimumPlayers = StateStore.Get<int>("Match Minimum Players", 1);
        var lapCount = StateStore.Get<int>("Match Laps", 2);
        var maxIdleWaitingToStart = StateStore.Get<int>("Players Joining Phase Seconds", 30);
        // Joining-phase seconds of -1 turn on manual start by setting the minimum players to -1 as
        // well.
        if (maxIdleWaitingToStart == -1) minimumPlayers = -1;
        var rematchAutomatically = StateStore.Get<bool>("Rematch Automatically", false);

        GameRoom gameRoom = new GameRoom();
        gameRoom.roomName = StateStore.Get<string>("Match Name", "Available");
        // Any nonzero "Match Teams" value gives room type 1; 0 gives a free-for-all, and the
        // rematch request maps these back to "free" and "team".
        gameRoom.roomType = StateStore.Get<int>("Match Teams", 0) == 0 ? 0 : 1;
        gameRoom.dedServer = true;
        gameRoom.passwordProtected = !string.IsNullOrEmpty(matchPassword);
        gameRoom.status = 1;
        gameRoom.playerCount = 0;
        gameRoom.clientNames = string.Empty;
        gameRoom.maxPlayers = StateStore.Get<int>("Match Maximum Players", 16);
        gameRoom.port = NetworkServer.listenPort;
        gameRoom.mission = "Space Arena Client";
        gameRoom.gameLengthInMinutes = 0;

        // This address and the port above are what FinalizeDiscoverability later sends to end the
        // room.
        gameRoom.internalAddress = Network.player.ipAddress;

        // World, level and topic are filled in only when a curriculum is set.
        if (curriculum != null)
        {
            gameRoom.worldId = GetWorldIdFromSubjectId(curriculum.SubjectId);
            gameRoom.levelId = curriculum.LevelId;
            gameRoom.topicId = curriculum.TopicId;
        }

        VelocityMatch appMatch = (VelocityMatch)match;
        appMatch.Initialize(gameRoom, curriculum, MatchPhase.PlayersRequired, minimumPlayers, lapCount, maxIdleWaitingToStart, rematchAutomatically);
    }

    protected override DenialResponse.ErrorCode OnPlayerRequest(NetworkConnection connection, PlayerRequestMessage request)
    {
        var errorCode = DenialResponse.ErrorCode.NoError;

        var clientVersion = new Version(request.version);
        var gameName = request.gameName;

        // A game name held as a disconnected player counts as a returning player, and returning
        // players skip the capacity, team-full and in-play checks below.
        var isNewPlayer = !DisconnectedPlayersByGameName.ContainsKey(gameName);

        Team team;
        // An unknown team name leaves team null, and the team-full check is then skipped.
        match.TeamsByName.TryGetValue(request.teamName, out team);

        Debug.LogFormat("[{0} {1}] Player join requested for {2} with version {3} for team {4}.", match.Phase, DateTime.Now, gameName, clientVersion, request.teamName);

        // Only the first failing check sets the code. During Over every request is denied as
        // MatchAlreadyBegan, returning players included, because the phase test for Over sits
        // outside the isNewPlayer condition. A version such as 1.0.5 fails the first check against
        // 1.1.0.
        if (clientVersion < RequiredClientVersion) errorCode = DenialResponse.ErrorCode.IncompatibleVersion;
        else if (ActiveConnectionsByGameName.ContainsKey(gameName)) errorCode = DenialResponse.ErrorCode.DetectedDuplicatePlayerId;
        else if (isNewPlayer && match.PlayerCount >= match.PlayerCapacity) errorCode = DenialResponse.ErrorCode.TooManyConnectedPlayers;
        else if (match.GameRoom.passwordProtected && request.password != matchPassword) errorCode = DenialResponse.ErrorCode.InvalidPassword;
        else if (isNewPlayer && match.HasTeams && (team != null && team.PlayerNames.Count >= match.TeamCapacity)) errorCode = DenialResponse.ErrorCode.TeamIsFull;
        else if (isNewPlayer && (match.Phase == MatchPhase.Play || match.Phase == MatchPhase.PlayFinishing) || match.Phase == MatchPhase.Over) errorCode = DenialResponse.ErrorCode.MatchAlreadyBegan;
        else if (match.FinishedPlayerGameNames.Contains(gameName)) errorCode = DenialResponse.ErrorCode.PlayerAlreadyFinished;

        return errorCode;
    }

    protected override void OnPlayerDenial(NetworkConnection connection, PlayerRequestMessage request, DenialResponse.ErrorCode denialReason)
    {
        Debug.LogWarningFormat("Denied player {0} for reason {1}.", request.gameName, denialReason);
    }

    protected override Player OnPlayerApproval(NetworkConnection connection, PlayerRequestMessage request)
    {
        // An approved request becomes a match player built from the name, team and look fields in
        // the request.
        var newPlayer = match.AddPlayer(request.gameName, request.teamName, request.model, request.suit, request.appearanceRewardIds);
        return newPlayer;
    }

    protected override void OnPlayerInitialized(NetworkConnection connection, Player player)
    {
        // The new connection receives the current players and teams once its player is
        // initialized.
        match.SendPlayersAndTeams(connection);
    }

    protected override void OnPlayerRemoval(NetworkConnection connection, Player player)
    {
        // Players are removed from the match by name.
        match.RemovePlayer(player.Name);
    }

    protected override void FinalizeServer()
    {
        base.FinalizeServer();
    }

    /// <summary>
    /// Subject codes map to world ids 1 to 4, and any other code gives -99. The results are sent to
    /// the discovery service.
    /// </summary>
    private int GetWorldIdFromSubjectId(string subjectId)
    {
        switch (subjectId)
        {
            case "MH": return 1;
            case "SC": return 2;
            case "HIS": return 3;
            case "LIT": return 4;
            default: return -99;
        }
    }

    private void UpdateDiscoverability(Action<bool> onResult = null)
    {
        // Sends the room's current state to the discovery service. onResult gets true for any
        // reply, even one that fails the room-id check, and false only on an error.
        service.SendGameStatus(match.GameRoom, RequiredClientVersion, response =>
        {
            var responseFields = response.Split(new[] { "|" });
            int roomIdProvidedInResponse;
            // The room id is replaced only when the reply has at least two fields, its first field
            // equals the expected marker, its second parses as an integer and that integer differs
            // from the current id.
            if (responseFields.Length >= 2 && responseFields[0] == "o=@" && int.TryParse(responseFields[1], out roomIdProvidedInResponse) && match.GameRoom.gameRoomId != roomIdProvidedInResponse)
            {
                match.SetGameRoomId(roomIdProvidedInResponse);
            }
            if (onResult != null) onResult(true);
        },
        errorMessage =>
        {
            Debug.LogErrorFormat("Failed to update discovery service: {0}", errorMessage);
            if (onResult != null) onResult(false);
        });
    }

    /// <summary>
    /// Marks the room complete and pushes that status first. The end request is sent whether or not
    /// the push succeeded. onFinalize then reports whether ending the room succeeded.
    /// </summary>
    private void FinalizeDiscoverability(Action<bool> onFinalize = null)
    {
        match.SetGameRoomComplete();
        UpdateDiscoverability
        (
            updateSucceeded =>
            {
                service.RequestEndGameRoom
                (
                    match.GameRoom.internalAddress,
                    match.GameRoom.port,
                    response =>
                    {
                        Debug.LogFormat("Ended game room at discovery service.\n{0}", response);
                        if (onFinalize != null) onFinalize(true);
                    },
                    errorMessage =>
                    {
                        Debug.LogErrorFormat("Failed to end game room at discovery service.\n{0}", errorMessage);
                        if (onFinalize != null) onFinalize(false);
                    }
                );
            }
        );
    }
}
