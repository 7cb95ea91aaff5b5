/*
 * Sends Betfair JSON-RPC and login requests over HTTP and turns each answer, or a failed send or
 * parse, into a result object that also carries the call's timing. The request object sets its own
 * URL, HTTP method, body, content type, timeout and which optional headers go out. MakeCall adds
 * the app key and session held in WebClientDelegate, and LoginTask fills that shared session after
 * a successful login. A failure inside the send or the parse comes back as a blank result with its
 * error set, so callers check error fields instead of catching. The account-funds and
 * account-details classes are the JSON shapes of two account API calls and their answers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.Betfair.Sports.Global;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BetfairAPI.ApiNg_Proxy
{
    /// <summary>
    /// The timing of one call: filled locally, never sent.
    /// </summary>
    public interface BetFairTimestamp
    {
        /// <summary>
        /// RequestTime and ResponseTime are local clock readings, taken just before the send and
        /// just after the answer or failure.
        /// </summary>
        DateTime RequestTime { get; set; }
        DateTime ResponseTime { get; set; }
        /// <summary>
        /// BetfairTime is the server's Date header, or ResponseTime when that header is missing or
        /// unparsable, in which case BetFairTimeSpan (ResponseTime minus BetfairTime) is zero.
        /// </summary>
        DateTime BetfairTime { get; set; }
        TimeSpan BetFairTimeSpan { get; set; }
        /// <summary>
        /// The CF-RAY response header, or null when no response headers came back.
        /// </summary>
        string Cloudflare { get; set; }
    }

    public enum ErrorCode
    {
        TOO_MUCH_DATA,
        INVALID_INPUT_DATA,
        INVALID_SESSION_INFORMATION,
        NO_APP_KEY,
        NO_SESSION,
        UNEXPECTED_ERROR,
        INVALID_APP_KEY,
        TOO_MANY_REQUESTS,
        SERVICE_BUSY,
        TIMEOUT_ERROR,
        REQUEST_SIZE_EXCEEDS_LIMIT,
        ACCESS_DENIED,
        INVALID_SUBSCRIPTION_TOKEN,
        SUBSCRIPTION_EXPIRED,
        NO_SUBSCRIPTION,
        INVALID_VENDOR_CLIENT_ID
    }

    public enum SubscriptionStatus
    {
        ALL,
        ACTIVATED,
        UNACTIVATED,
        CANCELLED,
        EXPIRED
    }

    /// <summary>
    /// Serialized by name through StringEnumConverter in AccountFundsParam, so these member names
    /// are the strings sent.
    /// </summary>
    public enum Wallet
    {
        UK,
        AUSTRALIAN
    }

    /// <summary>
    /// A null bound is left out of the JSON instead of being sent as null.
    /// </summary>
    public class TimeRange
    {
        [JsonProperty(PropertyName = "from", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? From { get; set; }

        [JsonProperty(PropertyName = "to", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? To { get; set; }
    }

    /// <summary>
    /// The app key and the Betfair session that the JSON-RPC calls send; SSOID is null until a
    /// session is held.
    /// </summary>
    public static class WebClientDelegate
    {
        /// <summary>
        /// Set by LoginTask.execute before its login call; MakeCall sends it only for requests
        /// whose sendAppKey is true.
        /// </summary>
        public static string AppKey { get; set; }

        /// <summary>
        /// The session MakeCall sends when no token is passed in; each successful login replaces
        /// it, and ExchangeHeader copies it into answer headers.
        /// </summary>
        public static string SSOID { get; set; }
    }

    /// <summary>
    /// Sends a request as its own fields say and reads the answer as T.
    /// </summary>
    public static class ApiNg
    {
        /// <summary>
        /// A sessionToken that is not null overrides WebClientDelegate.SSOID for this call only;
        /// the new() constraint lets a blank T stand in for a failed call.
        /// </summary>
        public static T MakeCall<T>(BetFairRequest request, string sessionToken = null) where T : BetFairTimestamp, new()
        {
            var headers = new Dictionary<string, string>();
            if (request.sendAccept)
                headers["Accept"] = "application/json";
            if (request.sendAppKey)
                headers["X-Application"] = WebClientDelegate.AppKey;
            // X-Authentication is always added, and holds null when there is neither a token nor a
            // shared session.
            headers["X-Authentication"] = sessionToken ?? WebClientDelegate.SSOID;
            // The request asks for the connection to be closed unless it wants keep-alive.
            if (!request.KeepAlive)
                headers["Connection"] = "close";
            T result;
            var requestTime = DateTime.Now;
            // Stays null if Send throws before the headers come back; the timing code below then
            // falls back to the local clock and leaves Cloudflare null.
            WebHeaderCollection responseHeaders = null;
            try
            {
                HttpStatusCode status;
                // The body is the request's own serialization, sent as JSON or form-encoded as the
                // request says.
                var text = Http.Send(request.UrlMethod, request.Url, request.SerializeObject(), request.jsonContentType ? "application/json" : "application/x-www-form-urlencoded", headers, request.Timeout, out status, out responseHeaders);
                result = JsonConvert.DeserializeObject<T>(text);
                // A body that deserializes to null is turned into an exception, so it takes the
                // same path as a transport failure and keeps the HTTP status in its message.
                if (result == null)
                    throw new WebException("Empty answer, HTTP " + (int)status);
            }
            catch (Exception ex)
            {
                // Only BetFairResult and LoginResponse types get the failure message; any other T
                // comes back blank apart from its timing.
                result = new T();
                if (result is BetFairResult)
                    (result as BetFairResult).Error = new BetFairError() { Message = ex.Message };
                if (result is LoginResponse)
                    (result as LoginResponse).Error = ex.Message;
            }
            result.RequestTime = requestTime;
            result.ResponseTime = DateTime.Now;
            DateTime serverTime;
            // Example: a Date header of 12:00:00 and a local response time of 12:00:01.5 give a
            // BetFairTimeSpan of 1.5 seconds.
            result.BetfairTime = responseHeaders != null && DateTime.TryParse(responseHeaders["Date"], out serverTime) ? serverTime : result.ResponseTime;
            result.BetFairTimeSpan = result.ResponseTime - result.BetfairTime;
            result.Cloudflare = responseHeaders == null ? null : responseHeaders["CF-RAY"];
            return result;
        }
    }

    /// <summary>
    /// Base of the JSON-RPC tasks.
    /// </summary>
    public class ApiNgTask
    {
        /// <summary>
        /// The exchange header of an answer: OK, or API_ERROR with the error message.
        /// </summary>
        protected BetfairAPI.Betfair.Sports.Exchange.APIResponseHeader ExchangeHeader(BetFairResult result)
        {
            // Any error maps to API_ERROR with its message as the minor code; the session is the
            // shared SSOID, not a per-call token, and the timestamp is the server time read by
            // MakeCall.
            return new BetfairAPI.Betfair.Sports.Exchange.APIResponseHeader()
            {
                errorCode = result.Error == null ? BetfairAPI.Betfair.Sports.Exchange.APIErrorEnum.OK : BetfairAPI.Betfair.Sports.Exchange.APIErrorEnum.API_ERROR,
                minorErrorCode = result.Error == null ? null : result.Error.Message,
                sessionToken = WebClientDelegate.SSOID,
                timestamp = result.BetfairTime
            };
        }
    }

    /// <summary>
    /// The Betfair identity login; on success the session is kept for the JSON-RPC calls.
    /// </summary>
    public class LoginTask
    {
        readonly string appKey;
        readonly string loginEndPoint;

        public LoginTask(string appKey, string loginEndPoint)
        {
            this.appKey = appKey;
            this.loginEndPoint = loginEndPoint;
        }

        /// <summary>
        /// Sets the shared app key first, so the login and every later call send it.
        /// </summary>
        public LoginResp execute(LoginReq req)
        {
            WebClientDelegate.AppKey = appKey;
            // No token is passed, so X-Authentication carries whatever SSOID is already held.
            var response = ApiNg.MakeCall<LoginResponse>(new LoginRequest(loginEndPoint) { username = req.username, password = req.password });
            // SUCCESS and LIMITED_ACCESS both count as logged in, but only with a non-empty token,
            // which then becomes the shared session.
            if ((response.Status == "SUCCESS" || response.Status == "LIMITED_ACCESS") && !string.IsNullOrEmpty(response.Token))
            {
                WebClientDelegate.SSOID = response.Token;
                return LoginResp.Success(response.Token);
            }
            // LOGIN_RESTRICTED, or an empty error, gives the status (API_ERROR if the status is
            // null too), and otherwise the error text wins. Example: a transport failure leaves
            // Status null and Error as the exception message, so the message becomes the code, and
            // LoginResp.Failure maps it to API_ERROR because it names no LoginErrorEnum member.
            var code = response.Status == "LOGIN_RESTRICTED" || string.IsNullOrEmpty(response.Error) ? (response.Status ?? "API_ERROR") : response.Error;
            var rsp = LoginResp.Failure(code);
            // ngErrorCode keeps the raw code next to the parsed errorCode.
            rsp.ngErrorCode = code;
            return rsp;
        }
    }

    public class AccountFundsParam
    {
        [JsonProperty(PropertyName = "wallet")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Wallet Wallet { get; set; }
    }

    public class AccountFundsRequest : AccountsApiRequest
    {
        /// <summary>
        /// A field, not a property, and still serialized because of JsonProperty, so every request
        /// carries its method name.
        /// </summary>
        [JsonProperty(PropertyName = "method")]
        public string Method = "AccountAPING/v1.0/getAccountFunds";

        public AccountFundsRequest(bool ukExchange) : base(ukExchange)
        {
        }

        [JsonProperty(PropertyName = "params")]
        public AccountFundsParam Params { get; set; }
    }

    /// <summary>
    /// Nullable, so an amount missing from the answer stays null instead of reading as 0.
    /// </summary>
    public class AccountFundsResponse
    {
        [JsonProperty(PropertyName = "availableToBetBalance")]
        public double? AvailableToBetBalance { get; set; }

        [JsonProperty(PropertyName = "exposure")]
        public double? Exposure { get; set; }

        [JsonProperty(PropertyName = "discountRate")]
        public double? DiscountRate { get; set; }
    }

    /// <summary>
    /// Result stays null when the call failed, and is omitted when the object is serialized.
    /// </summary>
    public class AccountFundsResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public AccountFundsResponse Result { get; set; }
    }

    public class AccountDetailsRequest : AccountsApiRequest
    {
        [JsonProperty(PropertyName = "method")]
        public string Method = "AccountAPING/v1.0/getAccountDetails";

        /// <summary>
        /// Always built for the UK exchange.
        /// </summary>
        public AccountDetailsRequest() : base(true)
        {
        }

        [JsonProperty(PropertyName = "params")]
        public EmptyParam Params { get { return new EmptyParam(); } set { } }
    }

    public class AccountDetailsResponse
    {
        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "forumName")]
        public string ForumName { get; set; }
    }

    public class AccountDetailsResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public AccountDetailsResponse Result { get; set; }
    }
}
