// Stands in for the game's own server (game.php, billing_mobile.php, elastic.php, the catalogue at lib_url and the bundles it names, the ping file): answers on 127.0.0.1 from a JSON store in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class GameServer
{
    static JObject settings;
    static JObject store;
    static string storePath, logPath, cataloguePath;
    static Dictionary<int, int[]> grading = new Dictionary<int, int[]>();

    static int Main(string[] args)
    {
        List<string> positional = new List<string>();
        string catalogueArg = null, settingsArg = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--catalogue" && i + 1 < args.Length) catalogueArg = args[++i];
            else if (args[i] == "--settings" && i + 1 < args.Length) settingsArg = args[++i];
            else positional.Add(args[i]);
        }
        if (positional.Count < 1 || !int.TryParse(positional[0], out int port))
        {
            Console.Error.WriteLine("usage: Server <port> [data folder] [--catalogue file] [--settings file]");
            return 2;
        }
        string dataDir = positional.Count > 1 ? positional[1] : Environment.GetEnvironmentVariable("SERVER_DATA_DIR");
        if (string.IsNullOrEmpty(dataDir)) dataDir = ".server-data";
        settings = JObject.Parse(File.ReadAllText(settingsArg ?? Path.Combine(AppContext.BaseDirectory, "settings.json")));
        cataloguePath = catalogueArg ?? FindInRepo((string)settings["catalogue"]);
        if (cataloguePath != null)
            foreach (JToken level in JObject.Parse(File.ReadAllText(cataloguePath))["level"] ?? new JArray())
                grading[(int)level["id"]] = level["gradingPoints"]?.ToObject<int[]>() ?? new int[0];
        Directory.CreateDirectory(dataDir);
        storePath = Path.Combine(dataDir, "store.json");
        logPath = Path.Combine(dataDir, "log.jsonl");
        store = File.Exists(storePath) ? JObject.Parse(File.ReadAllText(storePath)) : new JObject();
        foreach (string table in new[] { "players", "notifications", "feedback" })
            if (store[table] == null) store[table] = new JObject();

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Server on http://127.0.0.1:" + port + "/, data in " + Path.GetFullPath(dataDir) + ", catalogue " + (cataloguePath ?? "(none found)"));
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try { Handle(context); }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e);
                Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }
    }

    // A relative path is looked up from the working folder and the program's folder upwards, so the repo's files are found from any build output.
    static string FindInRepo(string relative)
    {
        if (string.IsNullOrEmpty(relative)) return null;
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, relative)))
                    return Path.Combine(dir.FullName, relative);
        // Built outside the repo (e.g. beside the tests), the game's Resources copy is the one at hand.
        string copied = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetFileName(relative));
        return File.Exists(copied) ? copied : null;
    }

    static void Handle(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        Dictionary<string, string> p = ReadParams(context.Request);
        Console.WriteLine(context.Request.HttpMethod + " " + path + (p.ContainsKey("method") ? " " + p["method"] + "/" + Get(p, "action") : ""));
        if (path.EndsWith("/ping.txt"))
            Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes("OK"));
        else if (path.EndsWith("/game.php"))
            Game(context, p);
        else if (path.EndsWith("/billing_mobile.php"))
        {
            // Logged only: no store account here can confirm a purchase token, so the purchase stays unverified.
            Log("billing", p);
            Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes("ERROR"));
        }
        else if (path.EndsWith("/elastic.php"))
        {
            Log("elastic", p);
            Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes("OK"));
        }
        else if (cataloguePath != null && path.StartsWith("/lib/") && Regex.IsMatch(path.Substring(5), "^lib_" + (int)settings["lib_version"] + "_[a-z]+_" + Regex.Escape(Path.GetFileName(cataloguePath)) + "$"))
            Reply(context, 200, "application/json", File.ReadAllBytes(cataloguePath));
        else if (Bundle(path) is JObject bundle)
            Reply(context, 200, "application/octet-stream", Encoding.UTF8.GetBytes(bundle.ToString(Formatting.None)));
        else
            Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
    }

    // A bundle the catalogue names by its url, in the engine stand-in's bundle format, holding what the game loads from one:
    // the statue (its art is not here: a blank movie clip view), and blank textures for the backgrounds of the map's zones and its bonus levels' icons.
    static JObject Bundle(string path)
    {
        if (cataloguePath == null) return null;
        JObject catalogue = JObject.Parse(File.ReadAllText(cataloguePath));
        JToken entry = (catalogue["bundle"] ?? new JArray()).FirstOrDefault(b => new Uri((string)b["url"]).AbsolutePath == path);
        if (entry == null) return null;
        JArray assets = new JArray(new JObject { ["name"] = "statue", ["type"] = "GameObject", ["view"] = "MovieClipController" });
        JToken map = (catalogue["map"] ?? new JArray()).FirstOrDefault(m => (int)m["id"] == (int?)entry["map"]);
        foreach (JToken zone in map?["zones"] ?? new JArray())
            assets.Add(new JObject { ["name"] = "levelBG_" + zone, ["type"] = "Texture2D", ["width"] = 1024, ["height"] = 768 });
        foreach (JToken level in (catalogue["level"] ?? new JArray()).Where(l => (int?)l["globalMapID"] == (int?)entry["globalMapID"] && (string)l["type"] == "bonus"))
            foreach (string state in new[] { "_color", "_bw" })
                assets.Add(new JObject { ["name"] = "ico_bonus_" + level["dotID"] + state, ["type"] = "Texture2D", ["width"] = 128, ["height"] = 128 });
        return new JObject { ["assets"] = assets };
    }

    static Dictionary<string, string> ReadParams(HttpListenerRequest request)
    {
        Dictionary<string, string> p = new Dictionary<string, string>();
        string body = "";
        if (request.HasEntityBody)
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
        foreach (string part in (request.Url.Query.TrimStart('?') + "&" + body).Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            string key = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
            p[key] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
        }
        return p;
    }

    static string Get(Dictionary<string, string> p, string key)
    {
        return p.TryGetValue(key, out string value) ? value : "";
    }

    static List<string> Ids(string list)
    {
        return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }

    static int Now { get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

    static void Reply(HttpListenerContext context, int status, string type, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    static void Answer(HttpListenerContext context, int status, JObject response)
    {
        response["system"] = new JObject { ["time"] = Now, ["server"] = "stand-in" };
        Reply(context, status, "application/json", Encoding.UTF8.GetBytes(new JObject { ["response"] = response }.ToString(Formatting.None)));
    }

    static void Ok(HttpListenerContext context, JToken data) { Answer(context, 200, new JObject { ["data"] = data }); }

    static void Error(HttpListenerContext context, int status, int code, string message)
    {
        // The game reads response.data before it checks for an error (MapUI.ShowReturnFriendWindow), so failures carry an empty one.
        Answer(context, status, new JObject { ["error"] = new JObject { ["error_code"] = code, ["error_msg"] = message }, ["data"] = new JArray() });
    }

    static void Log(string kind, Dictionary<string, string> p)
    {
        File.AppendAllText(logPath, new JObject { ["time"] = Now, ["kind"] = kind, ["params"] = JObject.FromObject(p) }.ToString(Formatting.None) + "\n");
    }

    static void Save()
    {
        File.WriteAllText(storePath + ".tmp", store.ToString());
        File.Move(storePath + ".tmp", storePath, true);
    }

    // As Request.GetSignature: the sorted "key=value" pairs (all but sig) joined, then the secret, MD5 in hex. Answers the network whose secret matches.
    static string CheckSignature(Dictionary<string, string> p)
    {
        if (!p.TryGetValue("sig", out string sig)) return null;
        string[] pairs = p.Where(kv => kv.Key != "sig").Select(kv => kv.Key + "=" + kv.Value).ToArray();
        Array.Sort(pairs, StringComparer.Ordinal);
        foreach (JProperty secret in ((JObject)settings["signature_secrets"]).Properties())
        {
            string expected = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(string.Concat(pairs) + (string)secret.Value)));
            if (CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(sig.ToLowerInvariant())))
                return secret.Name;
        }
        return null;
    }

    static void Game(HttpListenerContext context, Dictionary<string, string> p)
    {
        string method = Get(p, "method"), action = Get(p, "action");
        // The game sends its clickhouse logs unsigned (PFEvents); every other call is signed.
        if (method == "mobile_log" && action == "clickhouse")
        {
            Log(method, p);
            Ok(context, true);
            return;
        }
        string net = CheckSignature(p);
        if (net == null)
        {
            Error(context, 403, 104, "Invalid signature");
            return;
        }
        switch (method + "/" + (method == "stamp" ? "" : action))
        {
            case "mobile_settings/get_app_version": Ok(context, new JObject { ["app_version"] = settings["app_version"] }); return;
            case "stamp/": Ok(context, new JObject { ["time"] = Now }); return;
            case "mobile_log/advertising": Log(method, p); Ok(context, true); return;
            case "mobile_sync/default": Sync(context, p, net); return;
            case "mobile_feedback/check": Ok(context, new JObject { ["used"] = store["feedback"][Get(p, "id")] != null ? "yes" : "no" }); return;
            case "mobile_feedback/set":
                store["feedback"][Get(p, "id")] = new JObject { ["level"] = Get(p, "level"), ["text"] = Get(p, "text"), ["time"] = Now };
                Save();
                Ok(context, new JObject { ["used"] = "yes" });
                return;
        }
        JObject me = Player(net, Get(p, method == "mobile_contacts" ? "pid" : "uid"));
        if (me == null && (method == "mobile_contacts" || method == "mobile_virality"))
        {
            Error(context, 200, 10, "Unknown user");
            return;
        }
        switch (method + "/" + action)
        {
            case "mobile_contacts/get": Ok(context, new JObject { ["contacts"] = new JArray(Friends(me, null).Select(Contact)) }); return;
            case "mobile_contacts/top": Ok(context, new JArray(Scores(me, p).OrderByDescending(s => s.Item2).Select(s => new JObject { ["pid"] = (string)s.Item1["pid"], ["uid"] = s.Item1["uid"], ["point"] = s.Item2 }))); return;
            case "mobile_contacts/previous_score": Ok(context, Outrun(me, p)); return;
            case "mobile_virality/ask_life":
            case "mobile_virality/give_life": Ok(context, Send(me, p, net, action == "ask_life" ? "ask" : "give")); return;
            case "mobile_virality/get": Ok(context, new JArray(Notifications(me).Select(Notification))); return;
            case "mobile_virality/accept":
            case "mobile_virality/cancel":
                JArray done = new JArray();
                foreach (JObject n in Notifications(me).Where(n => Ids(Get(p, "ids")).Contains((string)n["id"])).ToList())
                {
                    ((JObject)store["notifications"]).Remove((string)n["id"]);
                    done.Add((string)n["id"]);
                }
                Save();
                Ok(context, done);
                return;
            case "mobile_virality/set_filter":
                JObject filter = Table(Table(me, "filters"), Get(p, "type"));
                foreach (string pid in Ids(Get(p, "pids"))) filter[pid] = Now;
                Save();
                Ok(context, new JArray(Ids(Get(p, "pids"))));
                return;
            case "mobile_virality/get_filter": Ok(context, GetFilter(me, p, net)); return;
        }
        Error(context, 200, 3, "Unknown method " + method + "/" + action);
    }

    static JObject Table(JObject owner, string name)
    {
        if (owner[name] == null) owner[name] = new JObject();
        return (JObject)owner[name];
    }

    static IEnumerable<JObject> Players { get { return ((JObject)store["players"]).Properties().Select(pr => (JObject)pr.Value); } }

    // A player by social id on this network, or (OK sends the server uid) by uid.
    static JObject Player(string net, string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        return (JObject)store["players"][net + "_" + id] ?? Players.FirstOrDefault(pl => (string)pl["platform"] == net && (string)pl["uid"] == id);
    }

    static string Key(JObject player) { return (string)player["platform"] + "_" + (string)player["pid"]; }

    // The player's friends who play: the given ids, else the app friends of the last sync and the players who count this one among theirs.
    static List<JObject> Friends(JObject me, string pids)
    {
        string net = (string)me["platform"], pid = (string)me["pid"];
        List<string> ids = Ids(pids ?? "");
        IEnumerable<JObject> friends = ids.Count > 0
            ? ids.Select(id => Player(net, id))
            : Players.Where(pl => (string)pl["platform"] == net && ((me["app_friends"] ?? new JArray()).Any(f => (string)f == (string)pl["pid"]) || (pl["app_friends"] ?? new JArray()).Any(f => (string)f == pid)));
        return friends.Where(f => f != null && f != me).Distinct().ToList();
    }

    // Level: the one after the best passed (or the level a local player reported); stars: by the catalogue's grading points for each best score.
    static JObject Contact(JObject pl)
    {
        JObject levels = (JObject)pl["levels"];
        int passed = levels.Properties().Select(l => int.Parse(l.Name)).DefaultIfEmpty(0).Max();
        int level = Math.Max((int?)pl["level"] ?? 1, grading.ContainsKey(passed + 1) ? passed + 1 : Math.Max(passed, 1));
        return new JObject
        {
            ["uid"] = pl["uid"], ["platform_id"] = pl["pid"], ["platform_first_name"] = pl["first_name"], ["platform_last_name"] = pl["last_name"],
            ["platform_sex"] = pl["sex"], ["platform_avatar_info"] = pl["avatar"] == null ? new JArray() : new JArray(new JObject { ["link"] = pl["avatar"], ["size"] = 50, ["square"] = 1 }),
            ["level"] = level, ["summary_stars"] = levels.Properties().Sum(l => grading.TryGetValue(int.Parse(l.Name), out int[] g) ? g.Count(points => (int)l.Value["point"] >= points) : 0),
            ["online"] = "", ["mobile"] = true, ["social"] = false
        };
    }

    static IEnumerable<Tuple<JObject, int>> Scores(JObject me, Dictionary<string, string> p)
    {
        foreach (JObject friend in Friends(me, Get(p, "pids")))
            if (friend["levels"][Get(p, "level")] is JObject stat)
                yield return Tuple.Create(friend, (int)stat["point"]);
    }

    // The friend with the best score on the level that the new score passes and the player's previous best did not.
    static JToken Outrun(JObject me, Dictionary<string, string> p)
    {
        int score = int.Parse(Get(p, "point"));
        JObject mine = me["levels"][Get(p, "level")] as JObject;
        int before = mine == null ? 0 : (int)mine["point"] < score ? (int)mine["point"] : (int)mine["point"] == score ? (int)mine["prev"] : score;
        Tuple<JObject, int> best = Scores(me, p).Where(s => s.Item2 >= before && s.Item2 < score).OrderByDescending(s => s.Item2).FirstOrDefault();
        return best == null ? new JArray() : new JObject { ["pid"] = (string)best.Item1["pid"], ["uid"] = best.Item1["uid"], ["point"] = best.Item2 };
    }

    static IEnumerable<JObject> Notifications(JObject me)
    {
        return ((JObject)store["notifications"]).Properties().Select(pr => (JObject)pr.Value).Where(n => (string)n["to"] == Key(me));
    }

    static JObject Notification(JObject n)
    {
        JObject from = (JObject)store["players"][(string)n["from"]];
        return new JObject
        {
            ["id"] = n["id"], ["virality_id"] = n["virality_id"], ["action"] = n["action"], ["creation"] = n["creation"],
            ["from_user_id"] = from == null ? "0" : (string)from["pid"],
            ["from_user"] = from == null ? new JObject { ["platform_id"] = "0" } : new JObject { ["platform_id"] = (string)from["pid"], ["uid"] = from["uid"], ["first_name"] = from["first_name"], ["last_name"] = from["last_name"] }
        };
    }

    // A life asked or given: one notification for each friend (VK names them in fid, others in uids), kept until accepted or cancelled.
    static JArray Send(JObject me, Dictionary<string, string> p, string net, string action)
    {
        JArray sent = new JArray();
        foreach (string id in Ids(p.ContainsKey("fid") ? p["fid"] : Get(p, "uids")))
        {
            JObject target = Player(net, id);
            int number = ((int?)store["next_notification"] ?? 0) + 1;
            store["next_notification"] = number;
            store["notifications"][number.ToString()] = new JObject
            {
                ["id"] = number.ToString(), ["to"] = target != null ? Key(target) : net + "_" + id, ["from"] = Key(me),
                ["virality_id"] = int.Parse(Get(p, "virality_id")), ["action"] = action, ["creation"] = Now
            };
            sent.Add(target != null ? (string)target["pid"] : id);
        }
        Save();
        return sent;
    }

    // Friends to offer: for "invite" those not playing yet, for "retantion" players away longer than retention_days; minus those filtered within filter_days.
    static JArray GetFilter(JObject me, Dictionary<string, string> p, string net)
    {
        string type = Get(p, "type");
        JObject filter = Table(Table(me, "filters"), type);
        int now = Now, count = int.Parse(Get(p, "count"));
        IEnumerable<string> ids = Ids(Get(p, "pids")).Where(id =>
        {
            if (filter[id] != null && now - (int)filter[id] < (int)settings["filter_days"] * 86400) return false;
            JObject friend = Player(net, id);
            if (type == "invite") return friend == null;
            if (type == "retantion") return friend != null && now - (int)friend["last_visit"] > (int)settings["retention_days"] * 86400;
            return true;
        });
        return new JArray(ids.Take(count));
    }

    static void Sync(HttpListenerContext context, Dictionary<string, string> p, string net)
    {
        bool local = Get(p, "local") == "1";
        string deviceId = Get(p, "device_id"), pid = Get(p, "pid");
        if (local && (pid == "" || pid == "0"))
        {
            if (deviceId == "") deviceId = Guid.NewGuid().ToString("N");
            pid = deviceId;
        }
        if (pid == "")
        {
            Error(context, 200, 100, "pid is required");
            return;
        }
        string platform = local ? "local" : net;
        JObject player = (JObject)store["players"][platform + "_" + pid];
        bool created = player == null;
        if (created)
        {
            int uid = ((int?)store["next_uid"] ?? 0) + 1;
            store["next_uid"] = uid;
            player = new JObject
            {
                ["uid"] = uid.ToString(), ["platform"] = platform, ["pid"] = pid, ["creation"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["paid_sum"] = 0, ["session_count"] = 0, ["levels"] = new JObject()
            };
            store["players"][platform + "_" + pid] = player;
        }
        player["device_id"] = deviceId != "" ? deviceId : (string)player["device_id"] ?? Guid.NewGuid().ToString("N");
        foreach (string field in new[] { "first_name", "last_name", "sex", "birthdate", "language", "app_version", "prompt_referal_level", "gcm_id" })
            // A claimed bulbulyator reward (prompt_referal_level 1) stays claimed.
            if (p.ContainsKey(field) && !(field == "prompt_referal_level" && (string)player[field] == "1")) player[field] = p[field];
        if (p.ContainsKey("avatar_info") && JToken.Parse(p["avatar_info"]) is JArray avatars && avatars.Count > 0)
            player["avatar"] = avatars[0]["link"];
        if (int.TryParse(Get(p, "currency"), out int currency)) player["currency"] = currency;
        if (int.TryParse(Get(p, "level"), out int level)) player["level"] = level;
        if (p.ContainsKey("app_friends")) player["app_friends"] = new JArray(Ids(p["app_friends"]));
        if (Get(p, "level_statistics") != "") MergeLevels((JObject)player["levels"], JToken.Parse(p["level_statistics"]));
        player["session_count"] = (int)player["session_count"] + 1;
        player["last_visit"] = Now;
        Save();

        string lib = (string)settings["lib_base"] + "lib_" + (int)settings["lib_version"] + "_" + (Get(p, "language") == "" ? "en" : Get(p, "language")) + "_" + Path.GetFileName(cataloguePath ?? "catalogue.json");
        // No code here raises paid_sum (billing only logs), so a player this server creates always
        // gets paid "no" and paid_sum 0.
        int paidSum = (int)player["paid_sum"];
        Ok(context, new JObject
        {
            ["uid"] = player["uid"], ["social_uid"] = pid, ["outer_id"] = player["uid"],
            ["name"] = ((string)player["first_name"] + " " + (string)player["last_name"]).Trim(),
            ["paid"] = paidSum > 0 ? "yes" : "no", ["paid_sum"] = paidSum, ["just_registered"] = created,
            ["creation"] = player["creation"], ["session_count"] = player["session_count"],
            ["settings"] = new JObject { ["prompt_referal_level"] = player["prompt_referal_level"] ?? "1" },
            ["user"] = new JObject { ["uid"] = player["uid"], ["device_id"] = player["device_id"] },
            ["level_statistics"] = new JArray(((JObject)player["levels"]).Properties().Select(l => new JObject
            {
                ["id"] = int.Parse(l.Name), ["point"] = l.Value["point"], ["count"] = l.Value["count"], ["stamp"] = l.Value["stamp"]
            })),
            ["news"] = settings["news"], ["lib_url"] = lib, ["try_lib_url"] = lib, ["advertising"] = settings["advertising"]
        });
    }

    // Entries as LevelStatisticsData.ToAuthorizeJson writes them, [{id, point, count, stamp}]; the best score stays, "prev" keeps the one it replaced.
    static void MergeLevels(JObject levels, JToken sent)
    {
        foreach (JObject e in sent.Children<JObject>())
        {
            string id = ((int)e["id"]).ToString();
            JObject old = levels[id] as JObject;
            int point = (int)e["point"], oldPoint = old == null ? 0 : (int)old["point"];
            levels[id] = new JObject
            {
                ["point"] = Math.Max(point, oldPoint), ["prev"] = point > oldPoint ? oldPoint : (int?)old?["prev"] ?? 0,
                ["count"] = Math.Max((int?)e["count"] ?? 1, (int?)old?["count"] ?? 0),
                ["stamp"] = Math.Max((int?)e["stamp"] ?? Now, (int?)old?["stamp"] ?? 0)
            };
        }
    }
}
