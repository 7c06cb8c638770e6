// Stand-in of the club-portal server: answers the app's calls from in-memory state seeded from
// data/layout.json, users.json and lists.json; serves data/files/<name> under /files/<name>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelroRel.Server
{
    public class PortalServer : IDisposable
    {
        class User { public string user, password, name; public List<long> accounts = new(); }
        class Tomb { public string list, id, user; public long account; public HashSet<string> sent = new(); }

        static readonly string[] DataTypes = { "list", "grid", "carousel", "chat", "map" };
        static readonly string[] Hidden = { "account", "user", "from" };

        readonly object sync = new();
        readonly string dataDir;
        readonly string layoutText;
        readonly JObject layout;
        readonly List<User> users;
        readonly JArray accounts;
        readonly Dictionary<string, List<JObject>> lists;
        readonly Dictionary<string, string> tokens = new();     // token → user
        readonly Dictionary<string, HashSet<string>> read = new(); // user → "list/id"
        readonly List<Tomb> tombs = new();
        readonly Dictionary<string, string> pushTokens = new(), geoPos = new(), forms = new();
        HttpListener listener;

        public int Port { get; private set; }
        /// <summary>e.g. "http://127.0.0.1:5000/app/", the app's Config.Url.</summary>
        public string Url => BaseUrl + "app/";
        /// <summary>Server root; files are served under BaseUrl + "files/".</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        /// <summary>Called with one line per request (method and action) when set.</summary>
        public Action<string> Log;

        public PortalServer(int port = 0, string dataDir = null)
        {
            Port = port;
            this.dataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
            layoutText = File.ReadAllText(Path.Combine(this.dataDir, "layout.json"));
            layout = JObject.Parse(layoutText);
            var u = JObject.Parse(File.ReadAllText(Path.Combine(this.dataDir, "users.json")));
            users = u["users"].Select(x => new User { user = (string)x["user"], password = (string)x["password"], name = (string)x["name"], accounts = x["accounts"].Select(a => (long)a).ToList() }).ToList();
            accounts = (JArray)u["accounts"];
            lists = JObject.Parse(File.ReadAllText(Path.Combine(this.dataDir, "lists.json"))).Properties()
                .ToDictionary(p => p.Name, p => p.Value.Cast<JObject>().ToList());
        }

        public void Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                int port = Port;
                if (port == 0)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { l.Start(); }
                catch (HttpListenerException) { l.Close(); if (Port != 0 || attempt > 5) throw; continue; }
                listener = l;
                Port = port;
                break;
            }
            new Thread(Loop) { IsBackground = true, Name = "PortalServer" }.Start();
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l != null) { try { l.Stop(); l.Close(); } catch (Exception) { } }
        }

        public void Dispose() => Stop();

        void Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            try
            {
                string raw = ctx.Request.RawUrl ?? "/";
                int q = raw.IndexOf('?');
                string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
                string file = path.StartsWith("/files/") ? Path.Combine(dataDir, "files", Path.GetFileName(path.Substring(7))) : null;
                byte[] data = null;
                res.ContentType = "text/plain; charset=utf-8";
                if (file != null && File.Exists(file))
                {
                    data = File.ReadAllBytes(file);
                    if (!file.EndsWith(".txt")) res.ContentType = file.EndsWith(".pdf") ? "application/pdf" : "application/octet-stream";
                }
                else if (path == "/app/" || path == "/app")
                {
                    string body;
                    using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                    data = Encoding.UTF8.GetBytes(Answer(ctx.Request.HttpMethod, q < 0 ? "" : raw.Substring(q + 1), body));
                }
                if (data == null) res.StatusCode = 404;
                else { res.ContentLength64 = data.Length; res.OutputStream.Write(data, 0, data.Length); }
            }
            catch (Exception ex) { Log?.Invoke("error: " + ex.Message); try { res.StatusCode = 500; } catch (Exception) { } }
            try { res.Close(); } catch (Exception) { }
        }

        /// <summary>The reply to one call: method, raw query (after '?'), body.</summary>
        string Answer(string method, string query, string body)
        {
            var par = new Dictionary<string, string>();
            foreach (var part in query.Split('&'))
            {
                int eq = part.IndexOf('=');
                string k = Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq));
                if (!par.ContainsKey(k)) par[k] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
            }
            string action = Get(par, "action") ?? "", token = Get(par, "token");
            bool post = method == "POST";
            lock (sync)
            {
                Log?.Invoke((post ? "POST " : "GET ") + (action.StartsWith("exeption:") ? "exeption" : action));
                User user = null;
                bool badToken = false;
                if (!string.IsNullOrEmpty(token))
                {
                    string name;
                    if (tokens.TryGetValue(token, out name)) user = FindUser(name); else badToken = true;
                }
                // Without a token the app sends its position with every call.
                if (Get(par, "geopos") != null) geoPos[user?.user ?? ""] = Get(par, "geopos");
                if (action.StartsWith("exeption:"))
                {
                    // Raw text to the end of the query (it may hold '&').
                    int at = query.IndexOf("action=exeption:");
                    Log?.Invoke("  " + (at < 0 ? action.Substring(9) : Uri.UnescapeDataString(query.Substring(at + 16))));
                    return "OK";
                }
                if (action == "login") return Login(body);
                if (action == "refreshbadges") return user == null ? "{}" : Badges(user);
                if (action == "settoken") { pushTokens[user?.user ?? ""] = Get(par, "pushtoken") ?? ""; return "OK"; }
                if (action == "logout") { if (token != null) tokens.Remove(token); return "OK"; }
                if (badToken) return "ERROR:Ihre Anmeldung ist abgelaufen, bitte neu anmelden.|ACTION:login";
                if (action == "menu")
                {
                    string pt = Get(par, "pushtoken");
                    if (user != null && !string.IsNullOrEmpty(pt)) pushTokens[user.user] = pt;
                    return Urls(layoutText);
                }
                if (user == null) return "ERROR:Bitte melden Sie sich zuerst an.";
                if (action == "geopos") { geoPos[user.user] = Get(par, "pos") ?? ""; return "OK"; }
                if (action == "getaccounts")
                    return new JArray(accounts.Where(a => user.accounts.Contains((long)a["id"]))).ToString(Formatting.None);
                long acc;
                long.TryParse(Get(par, "accountid"), out acc);
                if (lists.ContainsKey(action))
                {
                    if (post) return Append(user, action, acc, body);
                    long last;
                    return Fetch(user, action, acc, long.TryParse(Get(par, "lastid"), out last) ? last : (long?)null, Get(par, "id"));
                }
                if (post) return Form(action, body);
                return "ERROR:Unbekannte Aktion '" + action + "'.";
            }
        }

        static string Get(Dictionary<string, string> d, string k) { string v; return d.TryGetValue(k, out v) ? v : null; }
        static long Id(JObject item) => long.Parse((string)item["id"]);
        static JObject ParseBody(string body) { try { return JObject.Parse(body); } catch (Exception) { return null; } }
        string Urls(string s) => s.Replace("{url}", BaseUrl);
        User FindUser(string name) => users.FirstOrDefault(x => x.user == name);

        HashSet<string> Marks(User u)
        {
            HashSet<string> m;
            if (!read.TryGetValue(u.user, out m)) read[u.user] = m = new();
            return m;
        }

        string Login(string body)
        {
            var b = ParseBody(body);
            var u = b == null ? null : FindUser((string)b["user"]);
            if (u == null || u.password != (string)b["password"]) return "ERROR:Benutzername oder Passwort ist falsch.";
            return "TOKEN:" + NewToken(u.user);
        }

        string NewToken(string user)
        {
            string t = Guid.NewGuid().ToString("N");
            tokens[t] = user;
            return t;
        }

        // No account: everyone's; else for holders of the account (only it when acc != 0). "user": one user only.
        static bool Visible(JObject item, User u, long acc, string user = null, long account = -1)
        {
            string iu = user ?? (string)item["user"];
            long a = account >= 0 ? account : (long?)item["account"] ?? 0;
            if (!string.IsNullOrEmpty(iu) && iu != u.user) return false;
            return a == 0 || (u.accounts.Contains(a) && (acc == 0 || acc == a));
        }

        JObject Out(JObject item, User u)
        {
            var o = new JObject();
            foreach (var p in item.Properties())
                if (!Hidden.Contains(p.Name))
                    o[p.Name] = p.Value.Type == JTokenType.String ? new JValue(Urls((string)p.Value)) : p.Value.DeepClone();
            if (item["from"] != null) o["status"] = (string)item["from"] == u.user ? "r" : "l";
            return o;
        }

        // The items newer than lastid when given; the item with that id alone when id is given.
        string Fetch(User u, string list, long acc, long? lastid, string id = null)
        {
            var res = new JArray();
            var marks = Marks(u);
            foreach (var t in tombs.Where(t => t.list == list && !t.sent.Contains(u.user)))
            {
                if (lastid == null) { t.sent.Add(u.user); continue; }
                if (long.Parse(t.id) <= lastid && marks.Contains(list + "/" + t.id) && Visible(null, u, acc, t.user ?? "", t.account))
                {
                    res.Add(new JObject { ["id"] = t.id, ["details"] = "#-" });
                    t.sent.Add(u.user);
                }
            }
            foreach (var item in lists[list])
            {
                if (!Visible(item, u, acc) || (lastid != null && Id(item) <= lastid) || (id != null && (string)item["id"] != id)) continue;
                res.Add(Out(item, u));
                marks.Add(list + "/" + (string)item["id"]);
            }
            return res.ToString(Formatting.None);
        }

        string NextId(string list)
        {
            long max = lists[list].Select(Id).Concat(tombs.Where(t => t.list == list).Select(t => long.Parse(t.id))).DefaultIfEmpty(0).Max();
            return (max + 1).ToString();
        }

        string Append(User u, string list, long acc, string body)
        {
            var b = ParseBody(body);
            if (b == null) return "ERROR:Ungültige Daten.";
            string text = (string)b["text"] ?? b.Properties().Select(p => p.Value.Type == JTokenType.String ? (string)p.Value : null).FirstOrDefault(s => s != null);
            if (string.IsNullOrWhiteSpace(text)) return "ERROR:Bitte geben Sie einen Text ein.";
            var item = new JObject { ["id"] = NextId(list), ["caption"] = u.name, ["details"] = text, ["from"] = u.user };
            if (acc != 0) item["account"] = acc;
            lists[list].Add(item);
            Marks(u).Add(list + "/" + (string)item["id"]);
            return "OK";
        }

        string Form(string name, string body)
        {
            var b = ParseBody(body);
            if (b == null) return "ERROR:Ungültige Daten.";
            foreach (var p in b.Properties())
                if (p.Value.Type == JTokenType.Null || (p.Value.Type == JTokenType.String && ((string)p.Value).Trim() == ""))
                    return "ERROR:Bitte füllen Sie das Feld '" + p.Name + "' aus.";
            forms[name] = b.ToString(Formatting.None);
            return "OK";
        }

        int Unread(User u, string list, long acc)
        {
            var marks = Marks(u);
            return lists[list].Count(i => Visible(i, u, acc) && (string)i["from"] != u.user && !marks.Contains(list + "/" + (string)i["id"]));
        }

        JObject Page(string name) => layout["pages"].Cast<JObject>().FirstOrDefault(p => (string)p["name"] == name);

        // The lists a page's data controls read; a tab page adds its tabs' lists.
        List<string> ListsOf(JObject page, bool tabs = true)
        {
            var res = new List<string>();
            string type = (string)page["type"] ?? "";
            foreach (JObject c in page["controls"] ?? new JArray())
            {
                string ws = ((string)c["value"] ?? "").Split('&')[0];
                if (DataTypes.Contains((string)c["type"]) && lists.ContainsKey(ws)) res.Add(ws);
                var child = (type == "tab" || type == "tabbottom") && tabs ? Page((string)c["action"] ?? "") : null;
                if (child != null) res.AddRange(ListsOf(child, false));
            }
            return res.Distinct().ToList();
        }

        string Badges(User u)
        {
            var d = new Dictionary<string, string>();
            var all = new HashSet<string>();
            foreach (JObject page in layout["pages"])
            {
                var ls = ListsOf(page);
                if (ls.Count == 0) continue;
                string name = (string)page["name"];
                string n = ls.Sum(l => Unread(u, l, 0)).ToString();
                d[name] = n;
                if (((string)page["type"] ?? "").StartsWith("autotab"))
                    foreach (var a in u.accounts) d[name + a] = ls.Sum(l => Unread(u, l, a)).ToString();
                all.UnionWith(ls);
            }
            foreach (JObject m in layout["menu"])
            {
                string act = (string)m["action"] ?? "";
                string page = act.Split('-')[0];
                if (!d.ContainsKey(act) && page != "" && d.ContainsKey(page)) d[act] = d[page];
            }
            d["badge"] = all.Sum(l => Unread(u, l, 0)).ToString();
            return JsonConvert.SerializeObject(d);
        }

        // ---- for tests: change or read the state in-process, as a club admin would ----

        /// <summary>Appends an item to a list; returns its id.</summary>
        public string AddItem(string list, string caption, string details = null, long account = 0, string status = null)
        {
            lock (sync)
            {
                var item = new JObject { ["id"] = NextId(list), ["caption"] = caption };
                if (details != null) item["details"] = details;
                if (status != null) item["status"] = status;
                if (account != 0) item["account"] = account;
                lists[list].Add(item);
                return (string)item["id"];
            }
        }

        /// <summary>Deletes an item; who fetched it gets {id, details:"#-"} once on a delta call.</summary>
        public bool DeleteItem(string list, string id)
        {
            lock (sync)
            {
                var item = lists.ContainsKey(list) ? lists[list].FirstOrDefault(i => (string)i["id"] == id) : null;
                if (item == null) return false;
                lists[list].Remove(item);
                tombs.Add(new Tomb { list = list, id = id, user = (string)item["user"], account = (long?)item["account"] ?? 0 });
                return true;
            }
        }

        /// <summary>The last accepted body posted to a form, as JSON, or null.</summary>
        public string GetForm(string name) { lock (sync) return Get(forms, name); }
        /// <summary>The push token of a user ("": sent without login), or null.</summary>
        public string GetPushToken(string user) { lock (sync) return Get(pushTokens, user); }
        /// <summary>The last position a user sent ("": sent along with a call without login), or null.</summary>
        public string GetGeoPos(string user) { lock (sync) return Get(geoPos, user); }
        /// <summary>The tokens currently valid for a user.</summary>
        public string[] GetTokens(string user) { lock (sync) return tokens.Where(t => t.Value == user).Select(t => t.Key).ToArray(); }
        /// <summary>Logs a user in as POST login would; returns the token.</summary>
        public string CreateToken(string user) { lock (sync) return FindUser(user) == null ? null : NewToken(user); }
    }
}
