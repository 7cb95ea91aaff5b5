/*
 * Logs in to several exchanges through Http.Send, each posting the username and password and
 * turning the JSON reply into a LoginResp: a success carrying a session token or a failure
 * carrying the reply's error text. The services differ in how the body is encoded, what counts as
 * success and which JSON fields hold the token and the error. Matchbook keeps its token in a
 * static property that Logout sends back and then clears; Betdaq also exposes static account and
 * blacklist state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using BetfairAPI.Betfair.Sports.Global;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BetfairAPI.Betdaq.Proxy.Tasks
{
    /// <summary>
    /// The Betdaq login on the given domain.
    /// </summary>
    public class LoginTask
    {
        /// <summary>
        /// Whether the account uses Betdaq's special bus.
        /// </summary>
        public static bool VIP;

        readonly LoginReq request;
        readonly string domain;

        public LoginTask(LoginReq request, string domain)
        {
            this.request = request;
            this.domain = domain;
        }

        public LoginResp Execute()
        {
            HttpStatusCode status;
            // The body comes from LoginRequest's SerializeObject and is posted with a
            // form-urlencoded content type to the chosen Betdaq domain.
            var body = new BetfairAPI.ApiNg_Proxy.LoginRequest(null) { username = request.username, password = request.password }.SerializeObject();
            var reply = JObject.Parse(Http.Send("POST", "https://" + domain + "/api/login", body, "application/x-www-form-urlencoded", null, out status));
            var token = (string)reply["sessionToken"];
            // Success is judged only by a non-empty sessionToken, not by the HTTP status, so an
            // error reply with any status code yields a Failure carrying errorCode.
            return string.IsNullOrEmpty(token) ? LoginResp.Failure((string)reply["errorCode"]) : LoginResp.Success(token);
        }
    }
}

namespace BetfairAPI.Betdaq.Proxy
{
    /// <summary>
    /// The state of the Betdaq service for this account.
    /// </summary>
    public class BetdaqService
    {
        public static readonly BetdaqService Instance = new BetdaqService();

        public bool IsBlacklisted { get; set; }

        /// <summary>
        /// MinValue while the end of the blacklisting is not known.
        /// </summary>
        public DateTime BlacklistedUntil { get; set; } = DateTime.MinValue;
    }
}

namespace BetfairAPI.MatchbookAPI
{
    /// <summary>
    /// The Matchbook session and its logout.
    /// </summary>
    public static class MatchbookApiClient
    {
        /// <summary>
        /// Shared by Login, which POSTs to create a session, and Logout, which DELETEs it.
        /// </summary>
        internal const string SessionUrl = "https://api.matchbook.com/bpapi/rest/security/session";

        public static string SessionToken { get; internal set; }

        public static void Logout()
        {
            HttpStatusCode status;
            Http.Send("DELETE", SessionUrl, null, null, new Dictionary<string, string>() { { "session-token", SessionToken } }, out status);
            // The token is cleared only after a 200; any other status throws and leaves
            // SessionToken as it was, so the logout can be tried again.
            if (status != HttpStatusCode.OK)
                throw new WebException("Matchbook logout failed: HTTP " + (int)status);
            SessionToken = null;
        }
    }

    public static class LogInOut
    {
        public static LoginResp Login(LoginReq request)
        {
            HttpStatusCode status;
            var body = JsonConvert.SerializeObject(new { request.username, request.password });
            var reply = JObject.Parse(Http.Send("POST", MatchbookApiClient.SessionUrl, body, "application/json", null, out status));
            // On a non-200 reply the error text is the first message of the first error, and any
            // token stored by an earlier login is left as it was.
            if (status != HttpStatusCode.OK)
                return LoginResp.Failure((string)reply.SelectToken("errors[0].messages[0]"));
            MatchbookApiClient.SessionToken = (string)reply["session-token"];
            return LoginResp.Success(MatchbookApiClient.SessionToken);
        }
    }
}

namespace BetfairAPI.Smarkets_Proxy
{
    public class OddsFeed
    {
        public static LoginResp Login(LoginReq request)
        {
            HttpStatusCode status;
            var body = JsonConvert.SerializeObject(new { request.username, request.password });
            var reply = JObject.Parse(Http.Send("POST", "https://api.smarkets.com/v3/sessions/", body, "application/json", null, out status));
            // Only a 200 counts as success; otherwise error_type becomes the failure text.
            return status == HttpStatusCode.OK ? LoginResp.Success((string)reply["token"]) : LoginResp.Failure((string)reply["error_type"]);
        }
    }
}

namespace BetfairAPI.TxOdds
{
    public class TxOddsEngine
    {
        public static TxOddsEngine Instance { get; } = new TxOddsEngine();

        public LoginResp Login(LoginReq request)
        {
            HttpStatusCode status;
            // The fields ident and passwd are URL-encoded so characters such as & or = in the
            // credentials cannot split the form body.
            var body = "ident=" + HttpUtility.UrlEncode(request.username) + "&passwd=" + HttpUtility.UrlEncode(request.password);
            var reply = JObject.Parse(Http.Send("POST", "https://api.txodds.com/v1/login", body, "application/x-www-form-urlencoded", null, out status));
            return status == HttpStatusCode.OK ? LoginResp.Success((string)reply["token"]) : LoginResp.Failure((string)reply["error"]);
        }
    }
}

namespace BetfairAPI.SportsBook
{
    /// <summary>
    /// The sports-book login, on Betfair's identity host or PaddyPower's.
    /// </summary>
    public class LoginTask
    {
        readonly string appKey;
        readonly bool paddyPower;

        public LoginTask(string appKey, bool paddyPower)
        {
            this.appKey = appKey;
            this.paddyPower = paddyPower;
        }

        public LoginResp execute(LoginReq request)
        {
            HttpStatusCode status;
            // paddyPower only chooses the identity host; the request and reply formats are the
            // same for both.
            var url = paddyPower ? "https://identitysso.paddypower.com/api/login" : "https://identitysso.betfair.com/api/login";
            var body = new BetfairAPI.ApiNg_Proxy.LoginRequest(null) { username = request.username, password = request.password }.SerializeObject();
            // Accept reaches the Accept property through Http.Send's special case; X-Application
            // carries the app key given to the constructor.
            var headers = new Dictionary<string, string>() { { "Accept", "application/json" }, { "X-Application", appKey } };
            var reply = JObject.Parse(Http.Send("POST", url, body, "application/x-www-form-urlencoded", headers, out status));
            // Success depends on the reply's status field being SUCCESS, not on the HTTP status.
            return (string)reply["status"] == "SUCCESS" ? LoginResp.Success((string)reply["token"]) : LoginResp.Failure((string)reply["error"]);
        }
    }
}
