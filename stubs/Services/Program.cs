// Stand-in for the game's outside web services: HTTP host, routing by original host, rewards REST, curriculum content.
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

record Reply(int Status, string Type, byte[] Body)
{
    public static Reply Text(string s, int status = 200) => new(status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(s));
    public static Reply Xml(string s, int status = 200) => new(status, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(s));
    public static Reply File(string path) => System.IO.File.Exists(path) ? new(200, "text/xml; charset=utf-8", System.IO.File.ReadAllBytes(path)) : NotFound;
    public static Reply Error(int status, string message) => Xml($"<error>{System.Security.SecurityElement.Escape(message)}</error>", status);
    public static readonly Reply NotFound = Text("Not Found", 404);
}

static class Program
{
    public static readonly object Gate = new();   // one lock for all in-memory state
    static GameServiceStandIn game;
    static Rewards rewards;
    static string dataDir;
    static HttpListener listener;

    static int Main(string[] args)
    {
        int port = 5080; string repo = null;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--repo") repo = Path.GetFullPath(args[i + 1]);
        }
        repo ??= FindRepo(AppContext.BaseDirectory) ?? FindRepo(Directory.GetCurrentDirectory());
        dataDir = Path.Combine(AppContext.BaseDirectory, "data");
        var selfUrl = $"http://127.0.0.1:{port}";
        game = new GameServiceStandIn(dataDir, repo, selfUrl);
        rewards = new Rewards(dataDir, repo, game);

        listener = new HttpListener();
        listener.Prefixes.Add(selfUrl + "/");
        listener.Start();
        Console.WriteLine($"services stand-in listening on {selfUrl} (repo {repo ?? "not found"}, data {dataDir})");

        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        _ = Task.Run(AcceptLoop);
        stop.Wait();
        Console.WriteLine("stopping: ending started dedicated servers");
        game.KillAll();
        listener.Close();
        return 0;
    }

    static string FindRepo(string start)
    {
        for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "stubs")) && Directory.Exists(Path.Combine(d.FullName, "src"))) return d.FullName;
        return null;
    }

    static async Task AcceptLoop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            _ = Task.Run(() => Serve(ctx));
        }
    }

    static void Serve(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        var segments = req.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        Reply reply; string note = "";
        try { reply = Route(req.HttpMethod, segments, body, ref note); }
        catch (Exception e) { reply = Reply.Text("Internal error: " + e.Message, 500); note = e.GetType().Name; }
        try
        {
            ctx.Response.StatusCode = reply.Status;
            ctx.Response.ContentType = reply.Type;
            ctx.Response.ContentLength64 = reply.Body.Length;
            ctx.Response.OutputStream.Write(reply.Body);
            ctx.Response.Close();
        }
        catch (Exception) { }
        if (note == "" && reply.Type.StartsWith("text/plain")) note = Encoding.UTF8.GetString(reply.Body);
        if (note.Length > 160) note = note[..160] + "...";
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {req.HttpMethod} {req.Url.AbsolutePath} -> {reply.Status} {reply.Body.Length}b {note.ReplaceLineEndings(" ")}");
    }

    static Reply Route(string method, string[] s, string body, ref string note)
    {
        if (s.Length == 0) return Reply.NotFound;
        string Rest(int from) => string.Join("/", s.Skip(from));
        switch (s[0])
        {
            case "game.service.example":
                if (method == "POST") { note = body.Length > 80 ? body[..80] + "... => " : body + " => "; var r = game.Command(body, "https://" + string.Join("/", s)); note += Encoding.UTF8.GetString(r.Body); return r; }
                if (s.Length == 3 && s[1] == "requirements" && (s[2] == "dev.xml" || s[2] == "prod.xml")) return Reply.File(Path.Combine(dataDir, "requirements.xml"));
                if (s.Length == 2 && s[1] == "reports") return game.Reports();
                return Reply.NotFound;
            case "cache.obrono.com":
                return Rest(1) == "crossdomain.xml" ? Reply.File(Path.Combine(dataDir, "crossdomain.xml")) : Reply.NotFound;
            case "rewards.example":
                return s.Length > 3 && s[1] == "rest" && s[2] == "v1" ? rewards.Handle(method, s[3..], body, ref note) : Reply.NotFound;
            case "cache.lessons.example":
                return method == "GET" && Rest(1) == "curriculum/curriculum.xml" ? Reply.File(Path.Combine(dataDir, "curriculum", "curriculum.xml")) : Reply.NotFound;
            case "content.learning.example":
                return method == "GET" && s.Length > 2 && s[1] == "curriculum" ? Content(s[2..]) : Reply.NotFound;
        }
        return Reply.NotFound;
    }

    // content.learning.example/curriculum/pack_P/{topics/topic_T.xml | journal/journal.xml | journal/NAME.png | images/T/ST/SK/ITEM/X[_Hh].png}
    static Reply Content(string[] s)
    {
        if (s.Any(p => p.Contains("..") || p.Contains('/') || p.Contains('\\'))) return Reply.NotFound;
        var packDir = Path.Combine(dataDir, "curriculum", s[0]);
        if (!s[0].StartsWith("pack_") || !Directory.Exists(packDir)) return Reply.NotFound;
        var file = Path.Combine(packDir, Path.Combine(s[1..]));
        if (file.EndsWith(".xml")) return Reply.File(file);
        if (!file.EndsWith(".png")) return Reply.NotFound;
        var name = s[^1][..^4];
        int height = 128;
        var sized = System.Text.RegularExpressions.Regex.Match(name, @"^(.*)_(\d+)h$");
        if (sized.Success) { name = sized.Groups[1].Value; height = Math.Clamp(int.Parse(sized.Groups[2].Value), 1, 2048); }

        if (s.Length == 3 && s[1] == "journal")
        {
            var journal = Path.Combine(packDir, "journal", "journal.xml");
            bool known = System.IO.File.Exists(journal) && XDocument.Load(journal).Descendants("p").Any(p => (string)p.Attribute("JournalImage") == name);
            return known ? Png(height * 3 / 4, height) : Reply.NotFound;
        }
        if (s.Length == 7 && s[1] == "images")
        {
            // images/{TopicId}/{SubTopicId}/{SkillId}/{ItemId}/{ItemId or AnswerId}: only ids the topic file holds.
            var topic = Path.Combine(packDir, "topics", $"topic_{s[2]}.xml");
            if (!System.IO.File.Exists(topic)) return Reply.NotFound;
            var item = XDocument.Load(topic).Descendants("Items").FirstOrDefault(i =>
                (string)i.Attribute("ItemId") == s[5] && (string)i.Parent.Attribute("SkillId") == s[4] && (string)i.Parent.Parent.Attribute("SubTopicId") == s[3]);
            if (item == null) return Reply.NotFound;
            if (name == s[5]) return Png(height * 2, height);
            return item.Elements("Answers").Any(a => (string)a.Attribute("AnswerId") == name) ? Png(height, height) : Reply.NotFound;
        }
        return Reply.NotFound;
    }

    // A blank (light grey) RGB PNG of the given size, written in code.
    static Reply Png(int width, int height)
    {
        var raw = new byte[(width * 3 + 1) * height];
        for (int y = 0; y < height; y++) Array.Fill(raw, (byte)0xEE, y * (width * 3 + 1) + 1, width * 3);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
        ihdr[8] = 8; ihdr[9] = 2;   // 8 bits, RGB
        Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", Array.Empty<byte>());
        return new Reply(200, "image/png", png.ToArray());
    }

    static void Chunk(Stream o, string type, byte[] data)
    {
        var head = new byte[8];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        o.Write(head); o.Write(data);
        uint crc = 0xFFFFFFFF;
        foreach (var b in head.Skip(4).Concat(data))
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        var tail = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(tail, ~crc);
        o.Write(tail);
    }
}

// Rewards REST (RewardsService.cs): per game name, token balance, owned counts, equipped ids.
class Rewards
{
    class Account { public int Tokens; public Dictionary<int, int> Owned = new(); public List<int> Equipped = new(); }
    record Item(int Category, int Price, bool Purchasable);

    static readonly Dictionary<string, int> CategoryIds = new()
    {
        ["Avatar"] = 1, ["Donation"] = 2, ["Hair"] = 3, ["Background"] = 4, ["Eye"] = 5, ["Ear"] = 6, ["Extras"] = 7, ["HairBack"] = 9,
        ["Head"] = 10, ["Mouth"] = 11, ["Neck"] = 12, ["Nose"] = 13, ["Preset"] = 14, ["Shirt"] = 15, ["Eyebrow"] = 16, ["Iris"] = 17,
        ["Spacesuit"] = 18, ["PowerUp"] = 19, ["Power-Up"] = 19,
    };
    public const int NewAccountTokens = 100;
    readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<int, Item> catalog = new();
    readonly string manifestPath;

    public Rewards(string dataDir, string repo, GameServiceStandIn game)
    {
        manifestPath = Path.Combine(repo, "src", "Resources", "RewardsManifest.xml");
        foreach (var cat in XDocument.Load(manifestPath).Descendants("rewardcategory"))
        {
            if (!CategoryIds.TryGetValue(cat.Descendants("name").FirstOrDefault()?.Value.Trim() ?? "", out var cid)) continue;
            foreach (var r in cat.Descendants("reward").Where(r => (string)r.Attribute("active") == "True"))
                if (int.TryParse((string)r.Attribute("id"), out var id) && int.TryParse(r.Descendants("tokenvalue").FirstOrDefault()?.Value, out var price))
                    catalog[id] = new Item(cid, price, (string)r.Attribute("purchasable") == "True");
        }
        Console.WriteLine($"rewards: {catalog.Count} priced rewards from {manifestPath}");
        foreach (var u in game.Users) accounts[u.GameName] = new Account { Tokens = u.Tokens };
        game.TokensOf = name => { lock (Program.Gate) return For(name).Tokens; };
        game.GameNameChanged += (oldName, newName) =>
        {
            lock (Program.Gate) if (accounts.Remove(oldName, out var a)) accounts[newName] = a;
        };
    }

    public static IEnumerable<string[]> Lines(string path) =>
        File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split('|'));

    Account For(string gameName)
    {
        if (!accounts.TryGetValue(gameName, out var a)) accounts[gameName] = a = new Account { Tokens = NewAccountTokens };
        return a;
    }

    static string OwnedXml(Account a) => string.Concat(a.Owned.Where(p => p.Value > 0).Select(p => $"<reward id=\"{p.Key}\"><quantity>{p.Value}</quantity></reward>"));

    // Items of a <txitems> body: reward id and quantity.
    static List<(int Id, int Quantity)> TxItems(string body) =>
        XDocument.Parse(body).Descendants("txitem").Select(t => (int.Parse((string)t.Element("reward").Attribute("id")), int.Parse(t.Element("quantity").Value))).ToList();

    public Reply Handle(string method, string[] s, string body, ref string note)
    {
        lock (Program.Gate)
        {
            if (method == "GET" && s.Length == 2 && s[0] == "rewards" && s[1] == "dynarep.xml")
                return manifestPath != null ? new Reply(200, "text/xml; charset=utf-8", File.ReadAllBytes(manifestPath)) : Reply.NotFound;
            if (method == "GET" && s.Length == 3 && s[0] == "rewardcategories" && s[2] == "rewards.xml" && int.TryParse(s[1], out var cid))
                return Reply.Xml($"<rewards>{string.Concat(catalog.Where(p => p.Value.Category == cid).Select(p => $"<reward id=\"{p.Key}\"><tokenvalue>{p.Value.Price}</tokenvalue></reward>"))}</rewards>");
            if (s.Length < 3) return Reply.NotFound;
            var a = For(s[1]);
            string path = string.Join("/", s.Skip(2));
            switch (s[0], method, path)
            {
                case ("players", "GET", "tokens.xml"):
                    return Reply.Xml($"<tokens><tokenbalance>{a.Tokens}.00</tokenbalance></tokens>");   // a decimal balance, as the game reads it (a float)
                case ("players", "GET", "rewards.xml"):
                    return Reply.Xml($"<rewards>{OwnedXml(a)}</rewards>");
                case ("players", "GET", "locker.xml"):
                    return Reply.Xml($"<locker><tokenbalance>{a.Tokens}.00</tokenbalance><rewards>{OwnedXml(a)}</rewards></locker>");
                case ("players", "GET", "avatar.xml"):
                    return Reply.Xml($"<avatar><rewards>{string.Concat(a.Equipped.Select(id => $"<reward id=\"{id}\" />"))}</rewards></avatar>");
                case ("players", "PUT", "avatar.xml"):
                    a.Equipped = XDocument.Parse(body).Descendants("reward").Select(r => int.Parse((string)r.Attribute("id"))).Distinct().ToList();
                    return Reply.Xml($"<avatar><rewards>{string.Concat(a.Equipped.Select(id => $"<reward id=\"{id}\" />"))}</rewards></avatar>");
                case ("accounts", "POST", "earntokens.xml"):
                case ("accounts", "POST", "burntokens.xml"):
                {
                    int n = int.Parse(XDocument.Parse(body).Descendants("tokenvalue").First().Value);
                    if (n < 0) return Reply.Error(400, "Negative token value");
                    if (path == "burntokens.xml" && n > a.Tokens) return Reply.Error(402, $"Insufficient tokens: balance {a.Tokens}, asked {n}");
                    a.Tokens += path == "earntokens.xml" ? n : -n;
                    note = $"balance {a.Tokens}";
                    return Reply.Text("Ok");
                }
                case ("accounts", "POST", "rewardtx/purchaserewards.xml"):
                {
                    var items = TxItems(body);
                    foreach (var (id, q) in items)
                    {
                        if (!catalog.TryGetValue(id, out var item)) return Reply.Error(404, $"Unknown reward {id}");
                        if (!item.Purchasable) return Reply.Error(403, $"Reward {id} is not for sale");
                        if (q <= 0) return Reply.Error(400, $"Bad quantity {q} for reward {id}");
                    }
                    int cost = items.Sum(i => catalog[i.Id].Price * i.Quantity);   // the service's prices, not the client's
                    if (cost > a.Tokens) { note = $"refused: cost {cost} > balance {a.Tokens}"; return Reply.Error(402, $"Insufficient tokens: balance {a.Tokens}, cost {cost}"); }
                    a.Tokens -= cost;
                    foreach (var (id, q) in items) a.Owned[id] = a.Owned.GetValueOrDefault(id) + q;
                    note = $"cost {cost}, balance {a.Tokens}";
                    return Reply.Xml($"<rewardtx><type>Buy</type><tokenvalue>{cost}</tokenvalue><tokenbalance>{a.Tokens}</tokenbalance><rewards>{OwnedXml(a)}</rewards></rewardtx>");
                }
                case ("accounts", "POST", "rewardtx/consumerewards.xml"):
                {
                    var items = TxItems(body);
                    foreach (var g in items.GroupBy(i => i.Id))
                        if (a.Owned.GetValueOrDefault(g.Key) < g.Sum(i => i.Quantity)) return Reply.Error(409, $"Not enough of reward {g.Key} owned: {a.Owned.GetValueOrDefault(g.Key)}");
                    foreach (var (id, q) in items) a.Owned[id] -= q;
                    return Reply.Xml($"<rewardtx><type>Use</type><rewards>{OwnedXml(a)}</rewards></rewardtx>");
                }
            }
            return Reply.NotFound;
        }
    }
}
