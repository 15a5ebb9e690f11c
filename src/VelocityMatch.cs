/*
 * Runs a race match on both server and clients. On the server, it seats joining and rejoining
 * players at free spawn points or saved course sections, scores answers and lap completions, and
 * moves the match through its phases as players join, phase timers stop and players finish. On
 * clients, it turns score and lap RPCs and per-section network messages into local events. Three
 * per-name dictionaries (answer history, finish bonus, lap count) are created in Awake and filled
 * only by InitializePlayer, so AddAnswer and AddLap index them directly and need the player to
 * have joined first. OnStartServer must run before any player joins, because it sets the starting
 * section, the spawn colliders and the rejoin table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class VelocityMatch : Match {
    public int MatchLapCount { get { return matchLapCount; } }
    public int RequiredPlayerCount { get { return requiredPlayerCount; } }
    /// <summary>
    /// Names in the order players reached the required lap count; its length drives both the finish
    /// bonus and the quarter-finished check in AddLap.
    /// </summary>
    public List<string> FinishedPlayerGameNames { get; protected set; }
    public bool ExpectsRematch { get { return expectsRematch; } }
    public string RematchIpAddress { get { return rematchIpAddress; } }
    public int RematchPort { get { return rematchPort; } }
    public float CompletionLimitSeconds { get { return completionLimitSeconds; } }

    [SerializeField] private int pointsPerCorrectAnswer;
    [SerializeField] private int pointsPerCleanse;
    /// <summary>
    /// Multiplied by the match lap count and by the number of players still unfinished, giving the
    /// bonus each finisher earns in AddLap.
    /// </summary>
    [SerializeField] private int pointsPerLapPerPlayerBeaten;
    [SerializeField] private float playerJoinSeconds;
    [SerializeField] private float countdownSeconds;
    [SerializeField] private float completionLimitSeconds;
    [SerializeField] private float secondsBeforeGameReset;
    [SerializeField] private float[] remainingSecondsToWarn;
    [SerializeField] private float latencyRefreshFrequency;

    /// <summary>
    /// These SyncVars are written only by server methods and read by clients through the public
    /// properties above.
    /// </summary>
    [SyncVar] private int matchLapCount;
    [SyncVar] private int requiredPlayerCount;
    [SyncVar] private bool expectsRematch;
    [SyncVar] private string rematchIpAddress;
    [SyncVar] private int rematchPort;

    /// <summary>
    /// One entry per answer, including zeros for incorrect answers, so the list is the player's
    /// full answer history sent with each score update.
    /// </summary>
    private Dictionary<string, List<int>> answerPointsEarnedByGameName;
    private Dictionary<string, int> bonusPointsEarnedByGameName;
    /// <summary>
    /// Entries are never removed, so lap positions in AddLap also count players who have left.
    /// </summary>
    private Dictionary<string, int> lapCountByGameName;
    /// <summary>
    /// Created only in OnStartServer; it stays null on an instance that never starts as server.
    /// </summary>
    private Dictionary<string, CourseSection> rejoinSectionByGameName;

    private CourseSection startingSection;
    private Collider[] playerSpawnLocationColliders;
    /// <summary>
    /// Round-robin cursor into the spawn colliders; ChooseSpawnLocation advances it on each check.
    /// </summary>
    private int nextPlayerSpawnLocationIndex;

    public event EventHandler<PlayerScoredEventArgs> PlayerScored;
    public event EventHandler<PlayerCompletedLapEventArgs> PlayerCompletedLap;
    public event EventHandler<PlayerProgressedEventArgs> LocalPlayerProgressed;
    public event EventHandler<PlayerRegressedEventArgs> LocalPlayerRegressed;
    public event EventHandler<PlayerWarpedEventArgs> LocalPlayerWarped;

    /// <summary>
    /// Runs on every instance, client or server, so the events and score lookups below work on both
    /// sides.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        FinishedPlayerGameNames = new List<string>();
        answerPointsEarnedByGameName = new Dictionary<string, List<int>>();
        bonusPointsEarnedByGameName = new Dictionary<string, int>();
        lapCountByGameName = new Dictionary<string, int>();
    }

    [Server]
    public void Initialize(GameRoom room, Curriculum curriculum, MatchPhase startingPhase, int requiredPlayers,
                           int requiredLaps, float joinPhaseSeconds, bool rematches) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::Initialize(GameRoom,Curriculum,MatchPhase,System.Int32,System.Int32,System.Single,System.Boolean)' called on client");
            return;
        }
        // The base setup runs first, then the values specific to this match are stored.
        Initialize(room, curriculum, startingPhase);
        // These are SyncVars; the join duration is a plain field and stays on the server.
        requiredPlayerCount = requiredPlayers;
        matchLapCount = requiredLaps;
        // Overwrites the serialized join duration, which GetPhaseSeconds then returns for
        // PlayersJoining.
        playerJoinSeconds = joinPhaseSeconds;
        expectsRematch = rematches;
    }

    public override void OnStartServer() {
        base.OnStartServer();
        rejoinSectionByGameName = new Dictionary<string, CourseSection>(16);
        VelocityServer server = FindObjectOfType<VelocityServer>();
        startingSection = server.StartingSection;
        // Spawn points are gathered once here; spawn points added to that parent later are not
        // picked up.
        playerSpawnLocationColliders = server.PlayerSpawnLocationsParent.GetComponentsInChildren<Collider>();
        nextPlayerSpawnLocationIndex = 0;
        PlayerJoined += (object sender, PlayerJoinedEventArgs e) => {
            // A negative required count keeps the match in PlayersRequired through joins. Both checks
            // run on the same join, so reaching capacity can move straight from PlayersRequired to
            // Countdown.
            if (Phase == MatchPhase.PlayersRequired && RequiredPlayerCount >= 0 && PlayerCount >= RequiredPlayerCount) {
                SetPhase(MatchPhase.PlayersJoining);
            }
            if (Phase == MatchPhase.PlayersJoining && PlayerCount >= PlayerCapacity) {
                SetPhase(MatchPhase.Countdown);
            }
        };
        // When a phase timer stops, PlayersJoining moves to Countdown, Countdown moves to Play if
        // at least one player is active or otherwise ends the match, and PlayFinishing ends the
        // match. Other phases have no action here.
        CurrentPhaseTimer.Stopped += (object sender, EventArgs e) => {
            switch (Phase) {
                case MatchPhase.PlayersJoining:
                    SetPhase(MatchPhase.Countdown);
                    break;
                case MatchPhase.Countdown:
                    if (server.ActivePlayersByConnection.Count > 0) {
                        SetPhase(MatchPhase.Play);
                    } else {
                        EndMatch();
                    }
                    break;
                case MatchPhase.PlayFinishing:
                    EndMatch();
                    break;
            }
        };
        // The room is marked in progress however Countdown begins: from the join handler, from the
        // timer or from StartCountdown.
        PhaseChanged += (object sender, MatchPhaseChangedEventArgs e) => {
            if (e.PhaseBegan == MatchPhase.Countdown) {
                SetGameRoomStatus(GameRoomStatus.InProgress);
            }
        };
    }

    public override void OnStartClient() {
        base.OnStartClient();
        VelocityClient client = FindObjectOfType<VelocityClient>();
        // Each handler attaches LocalPlayer.Avatar to the event, because these messages only
        // describe the receiving client's own player.
        client.RegisterHandler((short)CustomNetworkMsgType.PlayerProgressedInSection, (NetworkMessage networkMessage) => {
            PlayerProgressedMessage message = networkMessage.ReadMessage<PlayerProgressedMessage>();
            OnLocalPlayerProgressed(new PlayerProgressedEventArgs(LocalPlayer.Avatar, message.triggersCompleted,
                                                                  message.triggersRequired, message.sectionIndex));
        });
        client.RegisterHandler((short)CustomNetworkMsgType.PlayerRegressedInSection, (NetworkMessage networkMessage) => {
            PlayerRegressedMessage message = networkMessage.ReadMessage<PlayerRegressedMessage>();
            OnLocalPlayerRegressed(new PlayerRegressedEventArgs(LocalPlayer.Avatar, message.mercyLimitReached,
                                                                message.triggersRequired, message.sectionIndex));
        });
        client.RegisterHandler((short)CustomNetworkMsgType.PlayerWarpedInSection, (NetworkMessage networkMessage) => {
            PlayerWarpedMessage message = networkMessage.ReadMessage<PlayerWarpedMessage>();
            OnLocalPlayerWarped(new PlayerWarpedEventArgs(LocalPlayer.Avatar, message.relief, message.sectionIndex));
        });
    }

    protected override void Ready() {
        FindObjectOfType<MatchProvider>().OnMatchReadied(this);
    }

    [Server]
    protected override Player InitializePlayer(string gameName, string preferredTeamName, string avatarName,
                                                string skinName, int[] appearanceRewardIds) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'Player VelocityMatch::InitializePlayer(System.String,System.String,System.String,System.String,System.Int32[])' called on client");
            return default(Player);
        }
        
        // A name already in PlayersByName counts as a rejoin, and the existing Player object is
        // reused, so the score carries over.
        bool rejoining = PlayersByName.TryGetValue(gameName, out Player player);
        string assignedTeamName = null;
        // Teams are assigned by rule. A rejoining player keeps the old team. A new player gets the
        // preferred team only if it exists and is below TeamCapacity; otherwise they get the
        // smallest available team.
        if (HasTeams) {
            if (rejoining) {
                assignedTeamName = player.TeamName;
            } else if (string.IsNullOrEmpty(preferredTeamName) ||
                       !TeamsByName.ContainsKey(preferredTeamName) ||
                       TeamsByName[preferredTeamName].PlayerNames.Count >= TeamCapacity) {
                assignedTeamName = GetSmallestAvailableTeam().Name;
            } else {
                assignedTeamName = preferredTeamName;
            }
        }

        // With every spawn point occupied, the player spawns at the point the search began from.
        Transform spawnLocation = ChooseSpawnLocation() ?? playerSpawnLocationColliders[nextPlayerSpawnLocationIndex].transform;
        GameObject avatarObject = Instantiate(playerPrefab, spawnLocation.position, spawnLocation.rotation);
        Avatar avatar = avatarObject.GetComponent<Avatar>();
        // The avatar gets an empty team name when there are no teams, while the Player below gets
        // null.
        avatar.Initialize(gameName, HasTeams ? assignedTeamName : string.Empty, avatarName, skinName, appearanceRewardIds);
        MobilitySuit suit = avatarObject.GetComponent<MobilitySuit>();
        suit.Initialize();

        if (rejoining) {
            player.Avatar = avatar;
        } else {
            player = new Player(gameName, avatar, HasTeams ? assignedTeamName : null);
            PlayersByName.Add(gameName, player);
        }

        // Only new players get fresh entries; a rejoining player keeps their answer history, bonus
        // and lap count.
        if (!rejoining) {
            answerPointsEarnedByGameName.Add(gameName, new List<int>());
            bonusPointsEarnedByGameName.Add(gameName, 0);
            lapCountByGameName.Add(gameName, 0);
            if (HasTeams) {
                Team team = TeamsByName[player.TeamName];
                team.PlayerNames.Add(gameName);
            }
        }
        
        // A section saved by AddRejoinSectionForPlayer puts the player back into that section with
        // the Yellow color and warps them to its exit checkpoint. It is consumed once, so a later
        // join starts at startingSection again.
        if (rejoinSectionByGameName.TryGetValue(gameName, out CourseSection rejoinSection)) {
            rejoinSection.Add(suit, PowerColor.Yellow);
            rejoinSection.WarpPlayerToCheckpoint(suit, Checkpoint.Exit);
            if (rejoinSection.TravelPower != TravelPower.None) {
                // The travel power is turned on one frame later through AfterFrame rather than
                // right away.
                this.AfterFrame(() => suit.SetTravelPowerEnabled(rejoinSection.TravelPower, true));
            }
            rejoinSectionByGameName.Remove(gameName);
        } else {
            startingSection.Add(suit, PowerColor.None);
        }
        
        Debug.LogFormat("[{0}] {1} {2} the match in phase {3} with {4}/{5} players.", DateTime.Now, gameName,
                        (rejoining ? "rejoined" : "joined"), Phase, PlayerCount, PlayerCapacity);
        
        return player;
    }

    [Server]
    protected override void FinalizePlayer(string gameName) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::FinalizePlayer(System.String)' called on client");
            return;
        }
        // Do nothing.
    }

    [Server]
    public void AddAnswer(string gameName, PointsSource source, bool answerIsCorrect, MobilitySuit suit) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::AddAnswer(System.String,PointsSource,System.Boolean,MobilitySuit)' called on client");
            return;
        }
        
        // Incorrect answers always earn 0. Correct answers earn by source, and any source other
        // than Terminal or CleansingAgent earns 0 with a logged error.
        int pointsEarned = 0;
        if (answerIsCorrect) {
            switch (source) {
                case PointsSource.Terminal:
                    pointsEarned = pointsPerCorrectAnswer;
                    break;
                case PointsSource.CleansingAgent:
                    pointsEarned = pointsPerCleanse;
                    break;
                default:
                    Debug.LogErrorFormat("[{0}] Trying to add correct answer from source {1} to player {2}. Awarding 0 points.",
                                         DateTime.Now, source, gameName);
                    pointsEarned = 0;
                    break;
            }
        }
        
        Debug.LogFormat("[{0}] {1} earned {2} points for {3} answer from {4}.", DateTime.Now, gameName,
                        pointsEarned, (answerIsCorrect ? "a correct" : "an incorrect"), source);
        
        // The entry exists only if InitializePlayer ran for this name; otherwise the dictionary
        // lookup throws KeyNotFoundException.
        answerPointsEarnedByGameName[gameName].Add(pointsEarned);
        
        Player player = PlayersByName[gameName];
        player.Score += pointsEarned;
        // Player and team updates are sent even for 0 points, but score events below fire only for
        // positive amounts.
        SendUpdatedPlayer(player);

        if (player.HasTeam) {
            Team team = TeamsByName[player.TeamName];
            team.Score += pointsEarned;
            SendUpdatedTeam(team);
        }

        if (pointsEarned > 0) {
            // Clients hear of the score through the RPC; the server raises its own event directly.
            RpcPlayerScored(gameName, source, pointsEarned, player.Score, answerPointsEarnedByGameName[gameName].ToArray());
            OnPlayerScored(new PlayerScoredEventArgs(gameName, source, pointsEarned, player.Score,
                                                     answerPointsEarnedByGameName[gameName]));
        }
    }

    [Server]
    public void AddLap(string gameName) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::AddLap(System.String)' called on client");
            return;
        }
        
        // Throws for a name that never joined, since the counter is created only in
        // InitializePlayer.
        lapCountByGameName[gameName] += 1;
        Player player = PlayersByName[gameName];
        int laps = lapCountByGameName[gameName];
        // The finish bonus goes to the finished list before the count, so the finisher does not
        // count themselves as beaten. Laps after the last one finish nobody again.
        if (laps >= MatchLapCount && !FinishedPlayerGameNames.Contains(gameName)) {
            // On the last lap, players earn points for every player they beat to the finish line.
            FinishedPlayerGameNames.Add(gameName);
            // Example: with 3 laps, 5 players and 10 points per lap per player beaten, the first
            // finisher makes the list length 1 and earns 3 * (5 - 1) * 10 = 120. The last finisher
            // gets 3 * (5 - 5) * 10 = 0, which skips the score events.
            int pointsEarned = MatchLapCount * (PlayerCount - FinishedPlayerGameNames.Count) * pointsPerLapPerPlayerBeaten;
            // Stored as an assignment, so the bonus is recorded once per player.
            bonusPointsEarnedByGameName[gameName] = pointsEarned;
            player.Score += pointsEarned;
            SendUpdatedPlayer(player);

            if (player.HasTeam) {
                Team team = TeamsByName[player.TeamName];
                team.Score += pointsEarned;
                SendUpdatedTeam(team);
            }

            Debug.LogWarningFormat("[{0}] {1} scored {2} points, having beaten {3} players over {4} laps.",
                                   DateTime.Now, gameName, pointsEarned, PlayerCount - FinishedPlayerGameNames.Count, MatchLapCount);

            if (pointsEarned > 0) {
                RpcPlayerScored(gameName, PointsSource.FinishLine, pointsEarned, player.Score,
                                    answerPointsEarnedByGameName[gameName].ToArray());
                OnPlayerScored(new PlayerScoredEventArgs(gameName, PointsSource.FinishLine, pointsEarned, player.Score,
                                                         answerPointsEarnedByGameName[gameName]));
            }

            VelocityServer server = FindObjectOfType<VelocityServer>();
            // Counts connected players who have not finished yet. When none are left the match
            // ends at once; otherwise the time limit may start.
            int activePlayerCount = server.ActivePlayersByConnection.Values.Select(activePlayer => activePlayer.Name).Except(FinishedPlayerGameNames).Count();
            if (activePlayerCount == 0) {
                EndMatch();
            } else if (Phase == MatchPhase.Play && ((float)FinishedPlayerGameNames.Count / PlayerCount) >= 0.25f) {
                StartRemainingTimeLimit();
            }
        }

        // Position is the number of players with at least this player's lap count, self included,
        // so ties share the worse place. Example: if A reaches 3 laps while B and C have 2, A is
        // 1st; if B then reaches 3, B is 2nd.
        int position = lapCountByGameName.Count(lapCount => lapCount.Value >= laps);
        RpcPlayerCompletedLap(gameName, laps, MatchLapCount, position, player.Score);
        OnPlayerCompletedLap(new PlayerCompletedLapEventArgs(gameName, laps, MatchLapCount, position, player.Score));
    }

    public int GetLapCount(string gameName) {
        // Returns 0 for names that never joined instead of throwing.
        return lapCountByGameName.TryGetValue(gameName, out int laps) ? laps : 0;
    }

    public int GetLeadingLapCount() {
        // Max throws on an empty sequence, hence the guard that returns 0 before any player joins.
        return lapCountByGameName.Count > 0 ? lapCountByGameName.Values.Max() : 0;
    }

    [Server]
    public void AddRejoinSectionForPlayer(string gameName, CourseSection section) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::AddRejoinSectionForPlayer(System.String,CourseSection)' called on client");
            return;
        }
        // A second section for the same name before that player rejoins throws, because
        // Dictionary.Add rejects duplicate keys.
        rejoinSectionByGameName.Add(gameName, section);
    }

    [Server]
    public void StartCountdown() {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::StartCountdown()' called on client");
            return;
        }
        // Jumps past PlayersJoining; the PhaseChanged handler still marks the room in progress.
        SetPhase(MatchPhase.Countdown);
    }

    [Server]
    public void StartRemainingTimeLimit() {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::StartRemainingTimeLimit()' called on client");
            return;
        }
        // This phase lasts completionLimitSeconds; when its timer stops, the handler in
        // OnStartServer ends the match.
        SetPhase(MatchPhase.PlayFinishing);
    }

    [Server]
    public void EndMatch() {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::EndMatch()' called on client");
            return;
        }
        SetPhase(MatchPhase.Over);
    }

    [Server]
    public void SetRematchEndpoint(string ipAddress, int port) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void VelocityMatch::SetRematchEndpoint(System.String,System.Int32)' called on client");
            return;
        }
        // Both are SyncVars, so clients read the endpoint through RematchIpAddress and
        // RematchPort.
        rematchIpAddress = ipAddress;
        rematchPort = port;
    }

    public int? GetPlayerScore(string gameName) {
        return PlayersByName.TryGetValue(gameName, out Player player) ? player.Score : (int?)null;
    }

    public IEnumerable<KeyValuePair<string, int>> GetPlayerScores() {
        List<KeyValuePair<string, int>> scores = PlayersByName.Values.Select(player => new KeyValuePair<string, int>(player.Name, player.Score)).ToList();
        // List.Sort is not stable, so players with equal scores may come out in any order.
        scores.Sort((x, y) => -x.Value.CompareTo(y.Value)); // Sort to descending.
        return scores;
    }

    public IEnumerable<KeyValuePair<string, int>> GetTeamScores() {
        List<KeyValuePair<string, int>> scores = TeamsByName.Values.Select(team => new KeyValuePair<string, int>(team.Name, team.Score)).ToList();
        scores.Sort((x, y) => -x.Value.CompareTo(y.Value)); // Sort to descending.
        return scores;
    }

    public float GetAvatarDiameter() {
        CharacterController characterController = playerPrefab.GetComponent<CharacterController>();
        // Example: a radius of 0.5 with an x scale of 2 gives a diameter of 0.5 * 2 * 2 = 2. Only
        // the x scale is used.
        return characterController.radius * 2 * characterController.transform.localScale.x;
    }

    /// <summary>
    /// Only the join, countdown and finishing phases get a duration. Play returns null and ends
    /// through AddLap or EndMatch instead.
    /// </summary>
    protected override float? GetPhaseSeconds(MatchPhase phase) {
        switch (phase) {
            case MatchPhase.PlayersJoining:
                return playerJoinSeconds;
            case MatchPhase.Countdown:
                return countdownSeconds;
            case MatchPhase.PlayFinishing:
                return completionLimitSeconds;
            default:
                return null;
        }
    }

    /// <summary>
    /// Starting at the cursor, each spawn collider's bounds are tested against every avatar's
    /// collider bounds, and the first free one is taken. The cursor always moves one past the slot
    /// it checked. Example: with 4 points, cursor at 2, slot 2 occupied and slot 3 free, slot 3 is
    /// returned and the cursor ends at 0. If every slot is taken, null is returned with the cursor
    /// back at its start.
    /// </summary>
    private Transform ChooseSpawnLocation() {
        Transform location = null;
        int startingIndex = nextPlayerSpawnLocationIndex;
        do {
            // Players whose Avatar is null are skipped, so their old spot counts as free.
            bool isLocationOccupied = PlayersByName.Values.Where(player => player.Avatar != null)
                                                          .Select(player => player.Avatar).Any(avatar =>
                playerSpawnLocationColliders[nextPlayerSpawnLocationIndex].bounds.Intersects(
                avatar.GetComponent<Collider>().bounds));
            if (!isLocationOccupied) {
                location = playerSpawnLocationColliders[nextPlayerSpawnLocationIndex].transform;
            }
            nextPlayerSpawnLocationIndex = (nextPlayerSpawnLocationIndex + 1) % playerSpawnLocationColliders.Length;
        } while (location == null && nextPlayerSpawnLocationIndex != startingIndex);
        return location;
    }

    [ClientRpc]
    private void RpcPlayerScored(string gameName, PointsSource source, int pointsEarned, int score, int[] answerHistory) {
        // The array sent over the network is turned back into a list so client handlers get the
        // same argument shape as the server.
        OnPlayerScored(new PlayerScoredEventArgs(gameName, source, pointsEarned, score, answerHistory.ToList()));
    }

    [ClientRpc]
    private void RpcPlayerCompletedLap(string gameName, int lapsCompleted, int lapsRequired, int position, int score) {
        OnPlayerCompletedLap(new PlayerCompletedLapEventArgs(gameName, lapsCompleted, lapsRequired, position, score));
    }

    private void OnPlayerScored(PlayerScoredEventArgs e) {
        // Listeners are invoked only when at least one is subscribed; with none, nothing happens.
        PlayerScored?.Invoke(this, e);
    }

    private void OnPlayerCompletedLap(PlayerCompletedLapEventArgs e) {
        PlayerCompletedLap?.Invoke(this, e);
    }

    private void OnLocalPlayerProgressed(PlayerProgressedEventArgs e) {
        LocalPlayerProgressed?.Invoke(this, e);
    }

    private void OnLocalPlayerRegressed(PlayerRegressedEventArgs e) {
        LocalPlayerRegressed?.Invoke(this, e);
    }

    private void OnLocalPlayerWarped(PlayerWarpedEventArgs e) {
        LocalPlayerWarped?.Invoke(this, e);
    }

}
