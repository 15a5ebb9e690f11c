// Stand-in for the game's outside web services: the game service's "o=" pipe commands (GameService.cs), its users, rooms and dedicated servers.
using System.Diagnostics;
using System.Net.NetworkInformation;

class User
{
    public string UserName, Password, First, Last, Email, GameName, Gender;
    public int ProfileId, ProfileTypeId, Grade, Tokens;
}

class GameServiceStandIn
{
    const int FirstPort = 28005, StartTimeoutSeconds = 60;
    public readonly List<User> Users = new();
    public event Action<string, string> GameNameChanged;        // old, new game name
    public Func<string, int> TokensOf = _ => 0;                   // set by the rewards stand-in
    readonly Dictionary<int, Dictionary<string, string>> rooms = new();   // room id -> fields of its last 8020 status
    readonly Dictionary<int, (Process Process, string Map)> servers = new();   // port -> dedicated server started here
    readonly List<string> reports = new();
    readonly string repo, selfUrl;
    int nextRoomId = 1;

    public GameServiceStandIn(string dataDir, string repo, string selfUrl)
    {
        this.repo = repo; this.selfUrl = selfUrl;
        foreach (var f in Rewards.Lines(Path.Combine(dataDir, "users.txt")))
            Users.Add(new User
            {
                UserName = f[0], Password = f[1], ProfileId = int.Parse(f[2]), ProfileTypeId = int.Parse(f[3]), First = f[4], Last = f[5],
                Email = f[6], GameName = f[7], Gender = f[8], Grade = int.Parse(f[9]), Tokens = int.Parse(f[10]),
            });
    }

    static Reply Ok(params object[] fields) => Reply.Text(string.Join("|", new object[] { "o=@" }.Concat(fields)));
    static Reply Err(int code, string message) => Reply.Text($"o=$|{code}|{message.Replace('|', '/')}");

    Reply Profile(User u) => Ok("ProfileId", u.ProfileId, "ProfileTypeId", u.ProfileTypeId, "UserName", u.UserName, "FirstName", u.First,
        "LastName", u.Last, "EmailAddress", u.Email, "GameName", u.GameName, "Gender", u.Gender, "Grade", u.Grade, "TokenBalance", TokensOf(u.GameName));

    // body: o=<GameId>|<command>|<content>; url: the original service URL the request was sent to.
    public Reply Command(string body, string url)
    {
        body = body.TrimEnd('\r', '\n');
        var parts = body.StartsWith("o=") ? body[2..].Split('|') : null;
        if (parts == null || parts.Length < 2 || !int.TryParse(parts[1], out var command))
            return Err(100, "Malformed request: expected o=GameId, command and content separated by pipes");
        var f = parts[2..];
        if (command == 8032) return CreateRoom(f, url);
        lock (Program.Gate)
        {
            User user;
            switch (command)
            {
                case 40:   // ValidatePlayer: username|password|includeProfileData
                    if (f.Length < 2) return Err(100, "Expected username|password|includeProfileData");
                    user = Users.FirstOrDefault(u => u.UserName.Equals(f[0], StringComparison.OrdinalIgnoreCase) && u.Password == f[1]);
                    if (user == null) return Err(200, "Invalid username or password");
                    return f.Length > 2 && f[2] == "1" ? Profile(user) : Ok("ProfileId", user.ProfileId);
                case 30:   // SendPassword: username
                    user = Users.FirstOrDefault(u => u.UserName.Equals(f.FirstOrDefault() ?? "", StringComparison.OrdinalIgnoreCase));
                    return user == null ? Err(201, "Unknown username") : Ok($"Password reminder sent to {user.Email}");
                case 22:   // UpdatePlayer: publisher|platform|profileId|username|password|email|first|last|gamename|gender|grade
                {
                    if (f.Length < 11) return Err(100, "Expected 11 profile fields");
                    user = Users.FirstOrDefault(u => u.ProfileId.ToString() == f[2] && u.UserName.Equals(f[3], StringComparison.OrdinalIgnoreCase));
                    if (user == null) return Err(202, $"Unknown player {f[2]} ({f[3]})");
                    var gameName = f[8];
                    if (gameName.Length < 5) return Err(300, "GameName too short");
                    if (Users.Any(u => u != user && u.GameName.Equals(gameName, StringComparison.OrdinalIgnoreCase))) return Err(1001, "GameName already in use");
                    var oldName = user.GameName;
                    user.Password = f[4]; user.Email = f[5]; user.First = f[6]; user.Last = f[7]; user.GameName = gameName; user.Gender = f[9];
                    if (int.TryParse(f[10], out var grade)) user.Grade = grade;
                    if (oldName != gameName) GameNameChanged?.Invoke(oldName, gameName);
                    return Profile(user);
                }
                case 8020: // UpdateGameServer: GameRoom.ToString() key|value pairs, then |Version|<version>
                {
                    var fields = new Dictionary<string, string>();
                    for (int i = 0; i < f.Length; i++)
                        if (f[i] != "") { fields[f[i]] = i + 1 < f.Length ? f[i + 1] : ""; i++; }
                    int.TryParse(fields.GetValueOrDefault("GameServerId"), out var id);
                    if (!rooms.ContainsKey(id))
                    {
                        var samePort = rooms.FirstOrDefault(r => r.Value.GetValueOrDefault("Port") == fields.GetValueOrDefault("Port") && fields.ContainsKey("Port")).Key;
                        id = samePort != 0 ? samePort : id > 0 ? id : nextRoomId;
                        nextRoomId = Math.Max(nextRoomId, id + 1);
                        rooms[id] = new Dictionary<string, string>();  // a new server on a room's port replaces that room
                    }
                    foreach (var p in fields) rooms[id][p.Key] = p.Value;
                    return Ok(id);
                }
                case 8031: // SelectSomeGameServers: gameName|productId|-99|version -> o=@|count|19 fields per room
                {
                    var open = rooms.Where(r => r.Value.GetValueOrDefault("CompletedState") != "1").OrderBy(r => r.Key).ToList();
                    var fields = new List<object> { open.Count };
                    foreach (var (id, r) in open)
                    {
                        string S(string k, string d) => string.IsNullOrEmpty(r.GetValueOrDefault(k)) ? d : r[k];
                        string I(string k, string d) => int.TryParse(S(k, d), out var n) ? n.ToString() : d;
                        var port = I("Port", "0");
                        var map = servers.TryGetValue(int.Parse(port), out var server) ? server.Map : "Space Arena";
                        fields.AddRange(new object[] {
                            id, S("RoomName", ""), I("RoomType", "0"), S("Password", "0") == "1" ? "1" : "0", I("Status", "0"),
                            S("DedServer", "0") is "1" or "True" ? "True" : "False", I("PlayerCount", "0"), I("MaxPlayers", "16"),
                            "0", map, S("GameLength", "0"), I("World", "-99"), S("Mission", "Space Arena Client"), I("TopicId", "-99"),
                            S("LevelId", "-99"), "127.0.0.1", S("InternalAddress", "127.0.0.1"), port, S("ClientNames", "") });
                    }
                    return Ok(fields.ToArray());
                }
                case 8033: // EndGameRoom: ip|port
                {
                    if (f.Length < 2 || !int.TryParse(f[1], out var port)) return Err(100, "Expected ip|port");
                    var ended = rooms.Where(r => r.Value.GetValueOrDefault("Port") == f[1]).Select(r => r.Key).ToList();
                    if (ended.Count == 0 && !servers.ContainsKey(port)) return Err(404, $"No game room at {f[0]}:{port}");
                    foreach (var id in ended) rooms.Remove(id);
                    return Ok(f[0], port);
                }
                case 118:  // FinalGameData: the report's pipe fields, kept as sent
                    if (f.Length < 9) return Err(100, "Expected the final game data fields");
                    reports.Add(string.Join("|", f));
                    return Ok(reports.Count);
            }
            return Err(101, $"Unknown command {parts[1]}");
        }
    }

    public Reply Reports()
    {
        lock (Program.Gate) return Reply.Text(string.Concat(reports.Select((r, i) => $"{i + 1}|{r}\n")));
    }

    static bool Listening(int port) => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port);

    // CreateGameRoom: roomName|mapName|duration|password|adminStartOverride|productVersion|maxPlayers|webService|playerThreshold|teamMode|worldId|packId|topicId|skillIds
    Reply CreateRoom(string[] f, string url)
    {
        if (f.Length < 14) return Err(100, "Expected 14 game room fields");
        var project = repo == null ? null : Path.Combine(repo, "stubs", "UnityPlayer");
        if (project == null || !Directory.Exists(project) || !Directory.EnumerateFiles(project, "*.csproj").Any())
            return Err(500, $"Dedicated server program not found ({project ?? "no repo"})");
        int port;
        lock (Program.Gate)
        {
            port = Enumerable.Range(FirstPort, 1000).First(p => !servers.ContainsKey(p) && !rooms.Values.Any(r => r.GetValueOrDefault("Port") == p.ToString()) && !Listening(p));
            servers[port] = (null, f[1]);
        }
        var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = repo };
        foreach (var a in new[] { "run", "--no-build", "--project", project, "--", "-batchmode", "-dedserver", "-port", port.ToString() }) psi.ArgumentList.Add(a);
        var flags = new[] { "-gameroomname", "-map", "-minutespergame", "-serverpassword", "-adminstartoverride", null, "-maxplayers", "-webservice",
                            "-minplayerstostartplay", "-teammode", "-worldid", "-packid", "-topicid", "-skillids" };
        for (int i = 0; i < flags.Length; i++)
        {
            var value = i == 7 && f[i] == "custom" ? url : f[i];   // a "custom" service is this one, at the URL the request came to
            if (flags[i] != null && value != "") { psi.ArgumentList.Add(flags[i]); psi.ArgumentList.Add(value); }
        }
        psi.Environment["UNITY_URL_REDIRECT"] = selfUrl;
        var logPath = Path.Combine(Path.GetTempPath(), $"services-room-{port}.log");
        Process p;
        try { p = Process.Start(psi); }
        catch (Exception e) { lock (Program.Gate) servers.Remove(port); return Err(500, $"Could not start the dedicated server: {e.Message}"); }
        var log = new StreamWriter(logPath) { AutoFlush = true };
        log.WriteLine("dotnet " + string.Join(" ", psi.ArgumentList.Select(a => a.Contains(' ') ? $"\"{a}\"" : a)));
        p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (log) log.WriteLine(e.Data); };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (log) log.WriteLine(e.Data); };
        p.Exited += (_, _) =>
        {
            lock (Program.Gate)
            {
                if (servers.TryGetValue(port, out var s) && s.Process == p) servers.Remove(port);
                foreach (var id in rooms.Where(r => r.Value.GetValueOrDefault("Port") == port.ToString()).Select(r => r.Key).ToList()) rooms.Remove(id);
            }
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} dedicated server on port {port} (pid {p.Id}) exited with code {p.ExitCode}");
        };
        lock (Program.Gate) servers[port] = (p, f[1]);
        p.EnableRaisingEvents = true;   // after the entry exists, so an early exit still frees the port
        p.BeginOutputReadLine(); p.BeginErrorReadLine();
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} started dedicated server pid {p.Id} on port {port}, log {logPath}");

        var until = DateTime.UtcNow.AddSeconds(StartTimeoutSeconds);
        while (!p.HasExited && !Listening(port) && DateTime.UtcNow < until) Thread.Sleep(200);
        if (p.HasExited) return Err(500, $"Dedicated server for port {port} exited with code {p.ExitCode} (log {logPath})");
        return Ok("127.0.0.1", "127.0.0.1", port);
    }

    public void KillAll()
    {
        List<Process> running;
        lock (Program.Gate) running = servers.Values.Select(s => s.Process).Where(p => p != null).ToList();
        foreach (var p in running)
            try { if (!p.HasExited) { Console.WriteLine($"killing dedicated server pid {p.Id}"); p.Kill(entireProcessTree: true); p.WaitForExit(5000); } }
            catch (Exception e) { Console.WriteLine($"could not kill pid {p.Id}: {e.Message}"); }
    }
}
