// Stand-in for the outside exchange and vendor servers, used for local runs and tests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExchangeServer
{
    public partial class Server
    {
        public readonly object Sync = new object();
        public Data Data { get; }
        public List<Order> Orders { get; } = new List<Order>();
        public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();
        public List<string> LoginHosts { get; } = new List<string>();
        public List<string> AccountHosts { get; } = new List<string>();
        public List<string> BetdaqHosts { get; } = new List<string>();
        public List<Upload> Uploads { get; } = new List<Upload>();
        public int Port { get; private set; }
        HttpListener listener;
        long nextBetId = 200000000001;
        static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public Server(string dataFile)
        {
            Data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile), ReadSettings);
        }

        public void Start(int port)
        {
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var l = listener;
            new Thread(() => Loop(l)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch { }
            listener = null;
        }

        void Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch { continue; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                Reply r;
                try
                {
                    var ms = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(ms);
                    r = Handle(ctx.Request.HttpMethod, ctx.Request.RawUrl, ctx.Request.Headers, ms.ToArray());
                }
                catch (Exception e) { r = Json(500, new { error = "SERVER_ERROR", message = e.Message }); }
                ctx.Response.StatusCode = r.Status;
                ctx.Response.ContentType = r.ContentType;
                ctx.Response.ContentLength64 = r.Body.Length;
                ctx.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
                ctx.Response.Close();
            }
            catch { try { ctx.Response.Abort(); } catch { } }
        }

        public Reply Handle(string method, string pathAndQuery, NameValueCollection headers, byte[] body)
        {
            int q = pathAndQuery.IndexOf('?');
            // The target host comes from the first path segment, as in
            // "/api.betfair.com/exchange/...", rather than from the Host header that the real
            // services route by.
            string path = Uri.UnescapeDataString(q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q)).TrimStart('/');
            int s = path.IndexOf('/');
            var r = new Req
            {
                Method = (method ?? "GET").ToUpperInvariant(),
                Host = (s < 0 ? path : path.Substring(0, s)).ToLowerInvariant(),
                Path = s < 0 ? "/" : path.Substring(s),
                Query = HttpUtility.ParseQueryString(q < 0 ? "" : pathAndQuery.Substring(q + 1)),
                Headers = headers ?? new NameValueCollection(),
                Body = body ?? new byte[0]
            };
            // A single lock serializes every request, unlike the real services, which serve
            // requests concurrently.
            lock (Sync) return Route(r) ?? Json(404, new { error = "NOT_FOUND" });
        }

        Reply Route(Req r)
        {
            string h = r.Host, p = r.Path;
            bool post = r.Method == "POST", get = r.Method == "GET";
            bool sso = h.StartsWith("identitysso.betfair.") || h == "identitysso.paddypower.com";
            bool api = h == "api.betfair.com" || h == "api-au.betfair.com";
            if (sso && post && p == "/api/login") return BetfairLogin(r);
            if (sso && post && p == "/api/logout") return BetfairLogout(r);
            if (api && post && p == "/exchange/account/json-rpc/v1") return Rpc(r, true);
            if (api && post && p == "/exchange/betting/json-rpc/v1") return Rpc(r, false);
            if ((h == "gbextrader.betdaq.com" || h == "gbextrader.betdaq.co.uk") && post && p == "/api/login") return BetdaqLogin(r);
            if (h == "api.matchbook.com" && p == "/bpapi/rest/security/session") return post ? MatchbookLogin(r) : r.Method == "DELETE" ? MatchbookLogout(r) : null;
            if (h == "api.smarkets.com" && post && p.TrimEnd('/') == "/v3/sessions") return SmarketsLogin(r);
            if (h == "api.txodds.com" && post && p == "/v1/login") return TxOddsLogin(r);
            if (h == "vendor-home.example" || h == "www.vendor-home.example" || h == "portal.vendor-home.example") return Vendor(r, post, get);
            if (h == "livevideo.betfair.com" && get && p == "/quickjscript/events_lib.js") return VideoList();
            // Any path on these hosts gets one fixed page instead of the real site's content.
            if (h == "sports.betfair.com" || h == "www.timeform.com" || h == "www.betfair.com" || (sso && p.StartsWith("/view/")))
                return Html("Stand-in page", $"Stand-in page for {h}{p}");
            return null;
        }

        public bool IsSessionLive(string token)
        {
            lock (Sync) return token != null && Sessions.ContainsKey(token);
        }

        public string CreateSession(string exchange, string userName)
        {
            lock (Sync)
            {
                var t = Guid.NewGuid().ToString("N");
                Sessions[t] = new Session { Token = t, User = userName, Exchange = exchange };
                return t;
            }
        }

        public Account FindAccount(string userName) =>
            Data.Accounts.FirstOrDefault(a => string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase));

        Account Check(string user, string pass)
        {
            var a = FindAccount(user);
            return a != null && !string.IsNullOrEmpty(pass) && a.Password == pass ? a : null;
        }

        Session FindSession(string token, string exchange) =>
            token != null && Sessions.TryGetValue(token, out var s) && (exchange == null || s.Exchange == exchange) ? s : null;

        static JObject Body(Req r)
        {
            try { return JsonConvert.DeserializeObject<JObject>(r.Text, ReadSettings) ?? new JObject(); } catch { return new JObject(); }
        }

        public static Reply Json(int status, object o) => Text(status, "application/json", JsonConvert.SerializeObject(o));

        static Reply Text(int status, string type, string text) =>
            new Reply { Status = status, ContentType = type + "; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };

        static Reply Html(string title, string text) => Text(200, "text/html",
            $"<!DOCTYPE html><html><head><title>{HttpUtility.HtmlEncode(title)}</title></head><body><h1>{HttpUtility.HtmlEncode(title)}</h1><p>{HttpUtility.HtmlEncode(text)}</p></body></html>");

        Reply BetfairLogin(Req r)
        {
            LoginHosts.Add(r.Host);
            string app = r.Headers["X-Application"] ?? "";
            if (app.Trim() == "") return Json(200, new { token = (string)null, product = "", status = "FAIL", error = "INPUT_VALIDATION_ERROR" });
            var f = r.Form;
            var a = Check(f["username"], f["password"]);
            if (a == null) return Json(200, new { token = (string)null, product = app, status = "FAIL", error = "INVALID_USERNAME_OR_PASSWORD" });
            if (a.Restricted) return Json(200, new { token = (string)null, product = app, status = "LOGIN_RESTRICTED", error = "LOGIN_RESTRICTED" });
            var t = CreateSession(r.Host.EndsWith("paddypower.com") ? "PaddyPower" : "Betfair", a.UserName);
            return Json(200, new { token = t, product = app, status = "SUCCESS", error = "" });
        }

        Reply BetfairLogout(Req r)
        {
            string t = r.Headers["X-Authentication"];
            if (t == null || !Sessions.Remove(t)) return Json(200, new { token = "", product = "", status = "FAIL", error = "NO_SESSION" });
            return Json(200, new { token = "", product = "", status = "SUCCESS", error = "" });
        }

        Reply BetdaqLogin(Req r)
        {
            BetdaqHosts.Add(r.Host);
            var f = r.Form;
            var a = Check(f["username"], f["password"]);
            return a == null ? Json(200, new { sessionToken = (string)null, errorCode = "INVALID_CREDENTIALS" })
                : Json(200, new { sessionToken = CreateSession("Betdaq", a.UserName), errorCode = "OK" });
        }

        Reply MatchbookLogin(Req r)
        {
            var b = Body(r);
            var a = Check((string)b["username"], (string)b["password"]);
            if (a == null) return Json(400, new { errors = new[] { new { messages = new[] { "Incorrect username or password" } } } });
            return Json(200, new JObject { ["session-token"] = CreateSession("Matchbook", a.UserName), ["user-id"] = UserId(a), ["account"] = new JObject { ["username"] = a.UserName } });
        }

        Reply MatchbookLogout(Req r)
        {
            var s = FindSession(r.Headers["session-token"], "Matchbook");
            if (s == null) return Json(401, new { errors = new[] { new { messages = new[] { "Session not found" } } } });
            Sessions.Remove(s.Token);
            return Json(200, new JObject { ["session-token"] = s.Token, ["user-id"] = UserId(FindAccount(s.User)) });
        }

        /// <summary>
        /// Matchbook assigns its own user ids, but here the id is the account's list position plus
        /// one, so the first account gets 1 and an account not in the list gets 0.
        /// </summary>
        int UserId(Account a) => Data.Accounts.IndexOf(a) + 1;

        Reply SmarketsLogin(Req r)
        {
            var b = Body(r);
            var a = Check((string)b["username"], (string)b["password"]);
            return a == null ? Json(401, new { error_type = "LOGIN_FAILED", data = "Incorrect username or password" })
                : Json(200, new { token = CreateSession("Smarkets", a.UserName) });
        }

        Reply TxOddsLogin(Req r)
        {
            var f = r.Form;
            var a = Check(f["ident"], f["passwd"]);
            return a == null ? Json(401, new { error = "INVALID_IDENT" }) : Json(200, new { token = CreateSession("TxOdds", a.UserName) });
        }

        Reply Vendor(Req r, bool post, bool get)
        {
            string p = r.Path;
            if (post && p == "/Support/upload.php")
            {
                Uploads.Add(new Upload { ClientId = r.Query["clientId"], ExchangeId = r.Query["exchangeId"], Body = r.Body });
                return Json(200, new { status = "OK" });
            }
            if ((get || post) && p == "/Subscriptions/portal.php")
            {
                string id = r.Query["vendorClientId"] ?? (post ? r.Form["vendorClientId"] : null) ?? "";
                return Html("Subscriptions", $"There is no active subscription for vendorClientId {id}.");
            }
            var parts = p.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (get && parts.Length == 3 && parts[0] == "UserManuals")
                return Html("User manual", $"User manual {parts[2]} ({parts[1]})");
            if (get && p == "/Announcements/splash.html") return Html("Announcements", "No announcements.");
            if (get && p == "/status") return Json(200, new { status = "UP" });
            return null;
        }

        Reply VideoList()
        {
            var sb = new StringBuilder().AppendLine("var clipsArray=new Array();");
            for (int i = 0; i < Data.Videos.Count; i++)
            {
                var v = Data.Videos[i];
                sb.AppendLine($"clipsArray[{i}]=new clip('{v.ExchangeId}','{v.MarketId}','{v.MarketEventId}','{v.ProviderId}');");
            }
            return Text(200, "text/javascript", sb.ToString());
        }
    }
}
