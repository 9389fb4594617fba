// Stand-in for the game's web site: the .php endpoints under {host}/g/{title}/{phpFolder}/ (accounts, XP, ranks, leaders,
// news, lobby chat, reports, logs), computed from what they are sent; state in memory and in {dataDir}/site.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Zalritor.Server
{
    /// <summary>Site settings: site.settings.json beside the server assembly (stubs/Server/site.settings.json).</summary>
    public sealed class SiteSettings
    {
        public string region = "us";             // second field of getPhotonAppIDregion.php
        public int minVersion = 100;             // third field: lowest GameSettings.pcVersion allowed
        public string fullGameURL = "";          // optional fourth field (download link for the version gate)
        public string roomServerUrl = "";        // sentinel endpoint; empty = this server's own base URL
        public string roomName = "martian";      // sentinel room name
        public string aesKeyHex = "", aesIvHex = ""; // the key and IV literals of phpLogin.getPhotonAppID
        public string inform = "";               // non-empty: getPhotonAppIDregion/playerLogin answer "inform-" + this
        public int scoreKeyHours = 24, clockSkewSeconds = 300, maxXpGainPerSave = 100000;
        public int kickMinutes = 60, chatHistory = 50, lobbyTimeoutSeconds = 60, leaders = 199;
        public List<string> news = new List<string>();
    }

    public static class Site
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
            { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonSerializerOptions FileJson = new JsonSerializerOptions(Json)
            { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

        /// <summary>Read once from site.settings.json beside the assembly; live: changes apply to running sites.</summary>
        public static SiteSettings Settings { get; set; } = JsonSerializer.Deserialize<SiteSettings>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "site.settings.json")), Json);

        public static void Map(WebApplication app, string dataDir)
        {
            var site = new State(dataDir);
            var verbs = new[] { "GET", "POST" };
            app.MapMethods("/g/{**path}", verbs, ctx => site.Serve(ctx, ctx.Request.RouteValues["path"] as string ?? ""));
            app.MapMethods("/php/GamesData/MCP.php", verbs, ctx => site.Serve(ctx, "GamesData/MCP.php"));
        }

        sealed class Account
        {
            public string login, nickname, salt, hash, country = "", ip = "", scoreKey = "";
            public string password; // hand-written plain password in the data file: hashed and dropped on load
            public int xp;
            public long created, lastLogin, scoreKeyExp, chatBannedUntil;
            public bool banned, chatBanned, moderator, guest;
            public List<string> blocked = new List<string>();
        }
        sealed class ChatLine { public int id, ban; public string ip, login, nickname, msg; public long time; }
        sealed class LogEntry { public int id; public string time, game; public Dictionary<string, string> fields; }
        sealed class Data
        {
            public Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
            public List<ChatLine> chat = new List<ChatLine>();
            public List<LogEntry> logins = new List<LogEntry>(), reports = new List<LogEntry>(), analyses = new List<LogEntry>(), disconnects = new List<LogEntry>();
            public int nextMsgId, nextLogId;
        }

        sealed class State
        {
            readonly object gate = new object();
            readonly string file;
            readonly Data d = new Data();
            readonly Dictionary<string, (string nick, long seen)> lobby = new Dictionary<string, (string, long)>(StringComparer.OrdinalIgnoreCase);
            readonly Dictionary<string, HashSet<string>> nonces = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            string dataDir;
            static SiteSettings S => Settings;
            static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            static string Stamp => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            public State(string dir)
            {
                dataDir = dir;
                if (dir == null) return;
                Directory.CreateDirectory(dir);
                file = Path.Combine(dir, "site.json");
                if (File.Exists(file)) d = JsonSerializer.Deserialize<Data>(File.ReadAllText(file), Json);
                d.accounts = new Dictionary<string, Account>(d.accounts, StringComparer.OrdinalIgnoreCase);
                foreach (var kv in d.accounts)
                {
                    var a = kv.Value;
                    a.login ??= kv.Key; a.nickname ??= a.login; a.blocked ??= new List<string>(); a.country ??= ""; a.ip ??= ""; a.scoreKey ??= "";
                    if (a.created == 0) a.created = Now;
                    if (a.password != null) { SetPassword(a, a.password); a.password = null; }
                }
                Save();
            }

            void Save()
            {
                if (file == null) return;
                File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(d, FileJson));
                File.Move(file + ".tmp", file, true);
            }

            public async Task Serve(HttpContext ctx, string path)
            {
                var f = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (var q in ctx.Request.Query) f[q.Key] = q.Value.ToString();
                if (ctx.Request.HasFormContentType)
                    foreach (var q in await ctx.Request.ReadFormAsync()) f[q.Key] = q.Value.ToString();
                string F(string k) => f.TryGetValue(k, out var v) ? v : "";
                var seg = path.Split('/');
                string page = seg[^1], title = seg.Length >= 3 ? seg[0] : "";
                var ip = ctx.Connection.RemoteIpAddress;
                if (ip != null && ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
                string ipText = ip?.ToString() ?? "0.0.0.0", self = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
                int status = 200; string body; string type = "text/plain; charset=utf-8";
                if (!page.EndsWith(".php", StringComparison.OrdinalIgnoreCase))
                {
                    var img = dataDir == null || seg.Length < 2 || seg[^2] != "imgs" ? null : Path.Combine(dataDir, "imgs", Path.GetFileName(page));
                    if (img == null || !File.Exists(img)) { ctx.Response.StatusCode = 404; return; }
                    await ctx.Response.Body.WriteAsync(File.ReadAllBytes(img));
                    return;
                }
                lock (gate)
                {
                    (status, body) = page.Substring(0, page.Length - 4) switch
                    {
                        "getPhotonAppIDregion" => AppId(self),
                        "playerLogin" => Login(F, ipText, title),
                        "getRank" => (200, Rank(F("loginName"))),
                        "playerSetCountryCode" => Country(F("login"), F("countryCode")),
                        "getLeaders" => (200, Leaders()),
                        "callback" => F("callback") == "getNews" ? (200, News()) : (400, "unknownCallback"),
                        "chat" => Chat(F, ipText),
                        "playerUpdate" => SaveXp(F),
                        "log" => Log(d.disconnects, f, title, "cause"),
                        "reportPlayer" => Report(f, title),
                        "analyzePlayer" => Log(d.analyses, f, title, "analyzeLogin", "analysis"),
                        "MCP" => Mcp(F("dateFrom"), F("dateTo")),
                        "GetFileList" => (200, FileList()),
                        _ => (404, "notFound"),
                    };
                }
                if (body.StartsWith("{")) type = "application/json; charset=utf-8";
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                await ctx.Response.WriteAsync(body);
            }

            // ---- server config: base64(AES-CBC/PKCS7(sentinel))~region~minVersion[~fullGameURL] ----
            (int, string) AppId(string self)
            {
                if (S.inform.Length > 0) return (200, "inform-" + S.inform);
                var sentinel = "MARTIAN_RT~" + (S.roomServerUrl.Length > 0 ? S.roomServerUrl : self) + "~" + S.roomName;
                using var aes = Aes.Create();
                aes.Key = Convert.FromHexString(S.aesKeyHex);
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(sentinel), Convert.FromHexString(S.aesIvHex), PaddingMode.PKCS7);
                var reply = Convert.ToBase64String(cipher) + "~" + S.region + "~" + S.minVersion;
                return (200, S.fullGameURL.Length > 0 ? reply + "~" + S.fullGameURL : reply);
            }

            // ---- accounts ----
            static void SetPassword(Account a, string pw)
            {
                a.salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                a.hash = Hash(pw, a.salt);
            }
            static string Hash(string pw, string salt) => Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(
                Encoding.UTF8.GetBytes(pw), Convert.FromHexString(salt), 20000, HashAlgorithmName.SHA256, 32));
            static bool PasswordOk(Account a, string pw) => a?.hash != null && CryptographicOperations.FixedTimeEquals(
                Convert.FromHexString(a.hash), Convert.FromHexString(Hash(pw ?? "", a.salt)));
            Account Find(string login) => login != null && d.accounts.TryGetValue(login.Trim(), out var a) ? a : null;
            Account Authed(Func<string, string> F) { var a = Find(F("formLogin")); return PasswordOk(a, F("formPassword")) ? a : null; }
            bool ChatBanned(Account a) => a != null && (a.chatBanned || a.chatBannedUntil > Now);
            static string CleanNick(string n) => new string((n ?? "").Where(c => !"~,\"'\n\r<>".Contains(c)).ToArray()).Trim();
            bool NickTaken(string nick, Account except) =>
                d.accounts.Values.Any(a => a != except && string.Equals(a.nickname, nick, StringComparison.OrdinalIgnoreCase));

            Account Create(string login, string pw, string nick, bool guest, string ip)
            {
                var a = new Account { login = login, nickname = nick, guest = guest, ip = ip, created = Now };
                SetPassword(a, pw);
                d.accounts[login] = a;
                return a;
            }

            (int, string) Login(Func<string, string> F, string ip, string title)
            {
                if (S.inform.Length > 0) return (200, "inform-" + S.inform);
                if (F("crazyUserId").Length > 0 && F("crazyUserToken").Length == 0) return (200, "crazyTokenInvalid");
                string login = F("formLogin").Trim(), pw = F("formPassword");
                Account a;
                if (login == "Guest" && pw == "Guest")
                {
                    // a guest plays on an account named after its IP, whose password is that IP (phpLogin then logs with it)
                    a = Find(ip);
                    if (a == null)
                    {
                        string nick;
                        do nick = "Guest " + RandomNumberGenerator.GetInt32(1000, 10000); while (NickTaken(nick, null));
                        a = Create(ip, ip, nick, true, ip);
                    }
                }
                else if (login.Length == 0 || pw.Length == 0) return (200, "missingLoginOrPass");
                else if (F("guiMode") == "newAccount")
                {
                    if (login.Any(c => !char.IsAsciiLetterOrDigit(c) && c != ' ') || login.Length > 32) return (200, "missingLoginOrPass");
                    if (Find(login) != null || login.Equals("Guest", StringComparison.OrdinalIgnoreCase)) return (200, "accountAlreadyExists");
                    var nick = CleanNick(F("formNickname"));
                    if (nick.Length == 0) nick = login;
                    if (NickTaken(nick, null)) return (200, "nicknameTaken");
                    Create(login, pw, nick, false, ip);
                    Save();
                    return (200, "createdAccount");
                }
                else
                {
                    a = Find(login);
                    if (a == null) return (200, "noAccount");
                    if (!PasswordOk(a, pw)) return (200, "wrongPassword");
                }
                if (a.banned) return (200, "banned");
                long since = Now - (a.lastLogin > 0 ? a.lastLogin : a.created);
                a.lastLogin = Now; a.ip = ip;
                a.scoreKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
                a.scoreKeyExp = Now + S.scoreKeyHours * 3600L;
                nonces.Remove(a.login);
                Add(d.logins, title, new Dictionary<string, string> { ["login"] = a.login, ["gameVersion"] = F("gameVersion") });
                Save();
                return (200, JsonSerializer.Serialize(new
                {
                    ip, a.xp, a.nickname, timeSinceLastLogin = (int)since, chatBanned = ChatBanned(a),
                    blockedLogins = string.Join("~", a.blocked),
                    blockedIPs = string.Join("~", a.blocked.Select(Find).Where(b => b != null && b.ip.Length > 0).Select(b => b.ip)),
                    useOldGameLogin = false, a.scoreKey, scoreKeyExp = (int)a.scoreKeyExp,
                }, Json));
            }

            IEnumerable<Account> Ranked => d.accounts.Values.Where(a => !a.banned).OrderByDescending(a => a.xp).ThenBy(a => a.created);

            string Rank(string login)
            {
                var a = Find(login);
                return a == null || a.banned ? "0" : (Ranked.Count(o => o.xp > a.xp) + 1).ToString(CultureInfo.InvariantCulture);
            }

            (int, string) Country(string login, string code)
            {
                var a = Find(login);
                if (a == null) return (404, "noAccount");
                code = code.Trim().ToUpperInvariant();
                if (code.Length != 2 || !code.All(char.IsAsciiLetterUpper)) return (400, "badCountryCode");
                a.country = code; Save();
                return (200, "success");
            }

            static string Field(string s) => (s ?? "").Replace(",", "").Replace("~", "");

            // nick,xp,flag~nick,xp,flag...
            string Leaders() => string.Join("~", Ranked.Take(S.leaders)
                .Select(a => Field(a.nickname) + "," + a.xp + "," + (a.country.Length == 2 ? a.country : "XX")));

            string News()
            {
                var sb = new StringBuilder();
                foreach (var n in S.news) sb.Append(n).Append("\n\n");
                var top = Ranked.FirstOrDefault();
                sb.Append(d.accounts.Count).Append(d.accounts.Count == 1 ? " player has" : " players have").Append(" played.");
                if (top != null) sb.Append(" Top player: ").Append(top.nickname).Append(" (").Append(top.xp.ToString("N0", CultureInfo.InvariantCulture)).Append(" XP).");
                var today = d.logins.Count(l => l.time.StartsWith(Stamp.Substring(0, 10)));
                sb.Append("\nLogins today: ").Append(today).Append(". In the lobby now: ").Append(LobbyNicks().Count()).Append('.');
                return sb.ToString();
            }

            // ---- lobby chat ----
            IEnumerable<string> LobbyNicks()
            {
                foreach (var k in lobby.Where(p => Now - p.Value.seen > S.lobbyTimeoutSeconds).Select(p => p.Key).ToList()) lobby.Remove(k);
                return lobby.Values.Select(v => v.nick);
            }

            (int, string) Chat(Func<string, string> F, string ip)
            {
                string login = F("formLogin").Trim(), cmd = F("command");
                var me = Find(login);
                if (lobby.TryGetValue(login, out var here)) lobby[login] = (here.nick, Now);
                switch (cmd)
                {
                    case "checkIfAdmin":
                        var au = Authed(F);
                        return (200, au == null ? "false" : ChatBanned(au) ? "chatBanned" : au.moderator ? "true" : "false");
                    case "getLobbyChat":
                        int.TryParse(F("lastMsgID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var last);
                        var lines = d.chat.Where(c => c.id > last).TakeLast(S.chatHistory).ToList();
                        if (lines.Count == 0) return (200, "Nothing New");
                        return (200, JsonSerializer.Serialize(new { Items = lines.Select(c => new
                            { c.id, c.ip, c.login, c.nickname, c.msg, ban = ChatBanned(Find(c.login)) ? 1 : 0 }) }, Json));
                    case "sendLobbyChat":
                        if (me == null) return (403, "noAccount");
                        if (ChatBanned(me)) return (200, "chatBanned");
                        var msg = F("myMessagesTxt").Replace("~", "-").Replace("\n", " ").Trim();
                        if (msg.Length == 0) return (200, "empty");
                        if (msg.Length > 300) msg = msg.Substring(0, 300);
                        d.chat.Add(new ChatLine { id = ++d.nextMsgId, ip = ip, login = me.login, nickname = F("formNickname").Length > 0 ? F("formNickname") : me.nickname, msg = msg, time = Now });
                        if (d.chat.Count > 500) d.chat.RemoveRange(0, d.chat.Count - 500);
                        Save();
                        return (200, "success");
                    case "addLobbyPlayer":
                        if (me == null) return (403, "noAccount");
                        lobby[me.login] = (F("formNickname").Length > 0 ? F("formNickname") : me.nickname, Now);
                        return (200, "success");
                    case "removeLobbyPlayer":
                        lobby.Remove(login);
                        return (200, "success");
                    case "getLobbyNicknames":
                        return (200, string.Join("~", LobbyNicks().Select(n => n.Replace("~", "-"))));
                    case "block":
                        var who = F("msgLogin").Trim();
                        if (me == null) return (403, "noAccount");
                        if (who.Length == 0 || who.Equals(me.login, StringComparison.OrdinalIgnoreCase)) return (400, "badLogin");
                        if (!me.blocked.Contains(who, StringComparer.OrdinalIgnoreCase)) me.blocked.Add(who);
                        Save();
                        return (200, "success");
                    case "delete":
                    case "kick":
                    case "ban":
                        var mod = Authed(F);
                        if (mod == null) return (403, "wrongPassword");
                        int.TryParse(F("msgID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id);
                        var line = d.chat.FirstOrDefault(c => c.id == id);
                        if (cmd == "delete")
                        {
                            bool own = F("fromOwner") == "1" && line != null && line.login.Equals(mod.login, StringComparison.OrdinalIgnoreCase);
                            if (!mod.moderator && !own) return (403, "notModerator");
                            if (line != null) d.chat.Remove(line);
                            Save();
                            return (200, "success");
                        }
                        var target = Find(line?.login ?? F("msgLogin"));
                        if (!mod.moderator) return (403, "notModerator");
                        if (target == null) return (404, "noAccount");
                        if (target.moderator) return (403, "targetIsModerator");
                        if (cmd == "ban") target.chatBanned = true; else target.chatBannedUntil = Now + S.kickMinutes * 60L;
                        d.chat.RemoveAll(c => c.login.Equals(target.login, StringComparison.OrdinalIgnoreCase));
                        lobby.Remove(target.login);
                        Save();
                        return (200, "success");
                }
                return (400, "unknownCommand");
            }

            // ---- XP save, signed as Game.savePlayerData signs it ----
            (int, string) SaveXp(Func<string, string> F)
            {
                var a = Find(F("login"));
                if (a == null) return (200, "dberror-noAccount");
                if (a.banned) return (200, "banned");
                if (a.scoreKey.Length == 0 || a.scoreKeyExp < Now) return (200, "dberror-sig-1");
                string nonce = F("nonce"), sig = F("sig");
                var canonical = ScoreCanonical(F("login"), F("xp"), nonce, F("ts"), F("kills"), F("flags"));
                var want = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(a.scoreKey), Encoding.UTF8.GetBytes(canonical)));
                if (!want.Equals(sig, StringComparison.OrdinalIgnoreCase)) return (200, "dberror-sig-1");
                if (!long.TryParse(F("ts"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var ts) || Math.Abs(Now - ts) > S.clockSkewSeconds)
                    return (200, "dberror-sig-2");
                if (!nonces.TryGetValue(a.login, out var used)) nonces[a.login] = used = new HashSet<string>();
                if (nonce.Length == 0 || !used.Add(nonce)) return (200, "dberror-sig-3");
                if (!int.TryParse(F("xp"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var xp) || xp < a.xp || xp - a.xp > S.maxXpGainPerSave)
                    return (200, "dberror-sig-4");
                a.xp = xp;
                var nick = CleanNick(F("nickname"));
                if (nick.Length > 0 && !NickTaken(nick, a)) a.nickname = nick;
                Save();
                return (200, "success");
            }

            /// <summary>The text the game signs: ScoreEnvelope.CanonicalString(login, xp, nonce, ts, kills, flags).</summary>
            static string ScoreCanonical(string login, string xp, string nonce, string ts, string kills, string flags)
                => string.Join("|", login, xp, nonce, ts, kills, flags);

            // ---- logs: disconnects, reports, analyses, logins ----
            void Add(List<LogEntry> list, string game, Dictionary<string, string> fields)
            {
                list.Add(new LogEntry { id = ++d.nextLogId, time = Stamp, game = game, fields = fields });
                if (list.Count > 2000) list.RemoveRange(0, list.Count - 2000);
            }

            (int, string) Log(List<LogEntry> list, Dictionary<string, string> f, string title, params string[] required)
            {
                if (required.Any(k => !f.TryGetValue(k, out var v) || v.Length == 0)) return (400, "missingFields");
                var kept = f.Where(p => !p.Key.Contains("assword")).ToDictionary(p => p.Key, p => p.Value);
                Add(list, kept.TryGetValue("game", out var g) && g.Length > 0 ? g : title, kept);
                Save();
                return (200, "success");
            }

            (int, string) Report(Dictionary<string, string> f, string title)
            {
                var r = Log(d.reports, f, title, "type", "reportLogin");
                // HackOffSpeed reports the client's own speed hack (login == reportLogin) with the login it used before
                if (r.Item1 == 200 && f["type"] == "SpeedHack" && f.TryGetValue("login", out var l) && l == f["reportLogin"])
                {
                    foreach (var b in new[] { Find(l), Find(f.TryGetValue("previousLogin", out var p) ? p : null) })
                        if (b != null) b.banned = true;
                    Save();
                }
                return r;
            }

            (int, string) Mcp(string from, string to)
            {
                if (!DateTime.TryParse(from, CultureInfo.InvariantCulture, DateTimeStyles.None, out var a)
                    || !DateTime.TryParse(to, CultureInfo.InvariantCulture, DateTimeStyles.None, out var b)) return (400, "badDate");
                var items = d.logins.Where(l => { var t = DateTime.Parse(l.time, CultureInfo.InvariantCulture); return t >= a && t < b; })
                    .Select(l => new { l.id, gameVersion = l.fields.TryGetValue("gameVersion", out var v) ? v : "", l.time, l.game }).ToList();
                return items.Count == 0 ? (200, "Nothing New") : (200, JsonSerializer.Serialize(new { Items = items }, Json));
            }

            // reticle images: ",a.png,b.png" from {dataDir}/imgs, served under .../imgs/<name>
            string FileList() => dataDir == null || !Directory.Exists(Path.Combine(dataDir, "imgs")) ? "" :
                string.Concat(Directory.GetFiles(Path.Combine(dataDir, "imgs")).Select(p => "," + Path.GetFileName(p)).OrderBy(s => s, StringComparer.Ordinal));
        }
    }
}
