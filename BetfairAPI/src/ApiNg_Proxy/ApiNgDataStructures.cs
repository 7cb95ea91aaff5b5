/*
 * Declares the JSON-RPC request and response shapes for the Betfair API-NG and login service,
 * serialized with Newtonsoft.Json. Requests derive from BetFairRequest, which carries the jsonrpc
 * version and id plus JsonIgnore transport settings (which headers to send, timeout, keep-alive,
 * HTTP method) that stay out of the JSON body. AccountsApiRequest and BettingApiRequest pick the
 * UK or Australian endpoint from the uk flag. Responses derive from BetFairResult, which adds the
 * error object and timing fields that deserialization never fills. LoginRequest is the exception:
 * its body is form-encoded, not JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using System;
using System.Web;
using Newtonsoft.Json.Converters;

namespace BetfairAPI.ApiNg_Proxy
{
    public class ApiNgBaseResponse
    {
    }

    /// <summary>
    /// Filter criteria as plain lists and values; nothing assigns defaults, so an unset property
    /// stays null.
    /// </summary>
    public class ApiNgFilterData
    {
        public List<string> EventTypeIds { get; set; }
        public List<string> EventIds { get; set; }
        public List<string> CompetitionIds { get; set; }
        public List<string> MarketIds { get; set; }
        public List<string> Venues { get; set; }
        public List<string> MarketCountries { get; set; }
        public string CompetitionName { get; set; }
        public TimeRange MarketStartTime { get; set; }
        public string Strategy { get; set; }

        /// <summary>
        /// Shallow copy: the new instance shares the same List and TimeRange objects as orig, so
        /// adding an id to a list in the copy also changes the original; a null orig throws
        /// NullReferenceException.
        /// </summary>
        public static ApiNgFilterData Copy(ApiNgFilterData orig)
        {
            return new ApiNgFilterData()
            {
                EventTypeIds = orig.EventTypeIds,
                EventIds = orig.EventIds,
                CompetitionIds = orig.CompetitionIds,
                MarketIds = orig.MarketIds,
                Venues = orig.Venues,
                MarketCountries = orig.MarketCountries,
                CompetitionName = orig.CompetitionName,
                MarketStartTime = orig.MarketStartTime,
                Strategy = orig.Strategy,
            };
        }
    }
    /// <summary>
    /// Envelope fields are skipped on serialization when null; the timing and Cloudflare properties
    /// are JsonIgnore, so they are neither read from nor written to JSON and must be set by code
    /// after the call.
    /// </summary>
    public abstract class BetFairResult : BetFairTimestamp
    {
        [JsonProperty(PropertyName = "jsonrpc", NullValueHandling = NullValueHandling.Ignore)]
        public string Jsonrpc { get; set; }

        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public BetFairError Error { get; set; }


        [JsonIgnore]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime RequestTime { get; set; }

        [JsonIgnore]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime ResponseTime { get; set; }


        [JsonIgnore]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime BetfairTime { get; set; }

        [JsonIgnore]
        public TimeSpan BetFairTimeSpan { get; set; }


        [JsonIgnore]
        public string Cloudflare { get; set; }

        /// <summary>
        /// Serializes the runtime type, so a subclass's Result property is included while
        /// JsonIgnore properties are left out.
        /// </summary>
        public string SerializeObject()
        {
            return JsonConvert.SerializeObject(this);
        }
    }



    /*
	 * Error Handling
	 * The JSON-RPC specification defines the structure of the error object, however it does not define any methods of enumerating the error codes.
	 * Therefore, Betfair have developed an extended structure of the data to be returned by the service in the instance that an exception occurs.
	 * The entire service may throw a number of top level exceptions which are listed below. 
	 * In addition, each of the operations which are available within the API will throw specific exceptions, each with a corresponding set of error codes.
	 */

    public class BetFairError
    {
        [JsonProperty(PropertyName = "code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "data", NullValueHandling = NullValueHandling.Ignore)]
        public BetFairErrorData Data { get; set; }

        public override string ToString()
        {
            // Null parts become empty strings so the line always shows all three labels; e.g. Code
            // "E1" with no message or data gives "Code : E1 , Message :  , Data : " followed by
            // CRLF.
            var errorCode = Code == null ? "" : Code;
            var errorMsg = Message == null ? "" : Message;
            var errorData = Data == null ? "" : Data.ToString();
            return "Code : " + errorCode + " , Message : " + errorMsg + " , Data : " + errorData + "\r\n";
        }
    }
    public class BetFairErrorData
    {
        [JsonProperty(PropertyName = "exceptionname", NullValueHandling = NullValueHandling.Ignore)]
        public string Exceptionname { get; set; }

        [JsonProperty(PropertyName = "APINGException", NullValueHandling = NullValueHandling.Ignore)]
        public APINGException Apingexception { get; set; }

        /// <summary>
        /// Same shape as Apingexception but read from a different JSON key.
        /// </summary>
        [JsonProperty(PropertyName = "AccountAPINGException", NullValueHandling = NullValueHandling.Ignore)]
        public APINGException AccountAPINGException { get; set; }

        public override string ToString()
        {
            // Prefers the APINGException entry, falls back to the account one only when the first
            // is absent, and gives an empty string when both are missing, which
            // BetFairError.ToString then puts after "Data :".
            if (Apingexception != null)
                return Apingexception.ToString();
            else if (AccountAPINGException != null)
                return AccountAPINGException.ToString();
            else
                return "";
        }
    }
    public class APINGException
    {
        [JsonProperty(PropertyName = "errorDetails", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorDetails { get; set; }

        [JsonProperty(PropertyName = "errorCode", NullValueHandling = NullValueHandling.Ignore)]
        public ErrorCode? ErrorCode { get; set; }

        [JsonProperty(PropertyName = "requestUUID", NullValueHandling = NullValueHandling.Ignore)]
        public string RequestUUID { get; set; }

        public override string ToString()
        {
            var details = ErrorDetails == null ? "" : ErrorDetails;
            // ErrorCode is nullable: its enum name is printed when set, otherwise the field is
            // left empty.
            var code = ErrorCode != null ? ErrorCode.ToString() : "";
            var uuid = RequestUUID == null ? "" : RequestUUID;
            return "errorDetails : " + details + ", errorCode : " + code + ", requestUUID : " + uuid;
        }
    }
    /// <summary>
    /// Only jsonrpc, id and whatever method and params a subclass adds reach the JSON body; the
    /// JsonIgnore members configure the HTTP call instead.
    /// </summary>
    public abstract class BetFairRequest
    {
        public virtual string SerializeObject()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Defaults are no Accept flag, app key sent, JSON content type, Timeout 5000 and
        /// keep-alive on; subclass constructors change them as needed.
        /// </summary>
        [JsonIgnore]
        public bool sendAccept = false;

        [JsonIgnore]
        public bool sendAppKey = true;

        [JsonIgnore]
        public bool jsonContentType = true;

        [JsonIgnore]
        public int Timeout = 5000;

        [JsonIgnore]
        public bool KeepAlive = true;

        [JsonIgnore]
        public abstract string Url { get; set; }

        /// <summary>
        /// Defaults to true, so the UK endpoint is used unless a subclass constructor clears it.
        /// </summary>
        [JsonIgnore]
        protected bool uk = true;

        [JsonIgnore]
        public string UrlMethod = "POST";

        [JsonProperty(PropertyName = "jsonrpc")]
        public string Jsonrpc = "2.0";

        [JsonProperty(PropertyName = "id")]
        public int Id = 1;
    }

    /// <summary>
    /// Sends credentials as form fields, so the constructor turns off the JSON content type, sets
    /// the Accept flag and raises Timeout to 15000.
    /// </summary>
    public class LoginRequest : BetFairRequest
    {
        
        /// <summary>
        /// Kept out of JSON; only the overridden SerializeObject places the credentials in the
        /// body.
        /// </summary>
        [JsonIgnore]
        public string username;

        [JsonIgnore]
        public string password;

        /// <summary>
        /// The constructor always overwrites this default; any value other than Romanian or Sweden,
        /// null included, selects the .com login address.
        /// </summary>
        private string LoginEndPoint = "International";

        public LoginRequest(string LoginEndPoint)
        {
            this.sendAccept = true;
            this.jsonContentType = false;
            this.Timeout = 15000;
            this.LoginEndPoint = LoginEndPoint;
        }

        [JsonIgnore]
        public override string Url
        {
            get
            {
                if (LoginEndPoint == "Romanian")
                    return "https://identitysso.betfair.ro/api/login";
                if (LoginEndPoint == "Sweden")
                    return "https://identitysso.betfair.se/api/login";
                return "https://identitysso.betfair.com/api/login";
            }
            // The setter ignores its value, so the address always follows LoginEndPoint.
            set { }
        }

        public override string SerializeObject()
        {
            // UrlEncode escapes characters such as & and = so they cannot split the form, e.g. a&b
            // becomes a%26b; a null value encodes to null, which concatenates as an empty string.
            return "username=" + HttpUtility.UrlEncode(username) + "&password=" + HttpUtility.UrlEncode(password);
        }
    }

    /// <summary>
    /// Not a BetFairResult: the login reply has token, product, status and a plain string error,
    /// and repeats the same JsonIgnore timing fields.
    /// </summary>
    public class LoginResponse : BetFairTimestamp
    {
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "product")]
        public string Product { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [JsonIgnore]
        public DateTime RequestTime { get; set; }

        [JsonIgnore]
        public DateTime ResponseTime { get; set; }

        [JsonIgnore]
        public DateTime BetfairTime { get; set; }

        [JsonIgnore]
        public TimeSpan BetFairTimeSpan { get; set; }

        [JsonIgnore]
        public string Cloudflare { get; set; }
    }

    public abstract class AccountsApiRequest : BetFairRequest
    {

        public AccountsApiRequest(bool UkExchange)
        {
            this.uk = UkExchange;
        }

        [JsonIgnore]
        public override string Url
        {
            get
            {
                // true gives the api host and false the api-au host; the empty setter keeps the
                // choice tied to the uk flag.
                return uk ? "https://api.betfair.com/exchange/account/json-rpc/v1" : "https://api-au.betfair.com/exchange/account/json-rpc/v1";
            }
            set { }
        }
    }

    public abstract class BettingApiRequest : BetFairRequest
    {
        public BettingApiRequest(bool UkExchange)
        {
            this.uk = UkExchange;
        }

        [JsonIgnore]
        public override string Url
        {
            get
            {
                // Same UK or Australian choice as the account requests, but on the betting path.
                return uk ? "https://api.betfair.com/exchange/betting/json-rpc/v1" : "https://api-au.betfair.com/exchange/betting/json-rpc/v1";
            }
            set { }
        }
    }

    /// <summary>
    /// Serializes to {}, so methods that take no arguments still send a params object.
    /// </summary>
    public class EmptyParam
    {
    }

    public class ActivateApplicationSubscriptionRequest : AccountsApiRequest
    {

        [JsonProperty(PropertyName = "method")]
        public string Method = "AccountAPING/v1.0/activateApplicationSubscription";

        public ActivateApplicationSubscriptionRequest(bool uk) : base(uk)
        {
            // Clears sendAppKey, differing from the base default of true; the same is done for the
            // other account requests below.
            sendAppKey = false;
        }

        [JsonProperty(PropertyName = "params")]
        public ActivateApplicationSubscription Params { get; set; }
    }

    public class ActivateApplicationSubscriptionResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }
    }

    public class ActivateApplicationSubscription
    {
        [JsonProperty(PropertyName = "subscriptionToken", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionToken { get; set; }
    }

    /// <summary>
    /// Every date is nullable and skipped when null, so a missing timestamp such as a cancellation
    /// that never happened is simply absent from the JSON.
    /// </summary>
    public class SubscriptionHistory
    {
        [JsonProperty(PropertyName = "subscriptionToken", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionToken { get; set; }

        [JsonProperty(PropertyName = "expiryDateTime", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? ExpiryDateTime { get; set; }

        [JsonProperty(PropertyName = "expiredDateTime", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? ExpiredDateTime { get; set; }

        [JsonProperty(PropertyName = "createdDateTime", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? CreatedDateTime { get; set; }

        [JsonProperty(PropertyName = "activationDateTime", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? ActivationDateTime { get; set; }

        [JsonProperty(PropertyName = "cancellationDateTime", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? CancellationDateTime { get; set; }

        [JsonProperty(PropertyName = "subscriptionStatus", NullValueHandling = NullValueHandling.Ignore)]
        public SubscriptionStatus? SubscriptionStatus { get; set; }

        [JsonProperty(PropertyName = "clientReference", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientReference { get; set; }

        [JsonProperty(PropertyName = "vendorClientId", NullValueHandling = NullValueHandling.Ignore)]
        public string VendorClientId { get; set; }

        public string SerializeObject()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class ApplicationSubscriptionHistoryResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public List<SubscriptionHistory> Result { get; set; }
    }

    public class ApplicationSubscriptionHistory
    {
        /// <summary>
        /// Unlike the neighbouring fields, this key is written even when null, appearing as
        /// "vendorClientId": null.
        /// </summary>
        [JsonProperty(PropertyName = "vendorClientId")]
        public string VendorClientId { get; set; }

        [JsonProperty(PropertyName = "applicationKey", NullValueHandling = NullValueHandling.Ignore)]
        public string ApplicationKey { get; set; }
    }

    public class ApplicationSubscriptionHistoryRequest : AccountsApiRequest
    {

        [JsonProperty(PropertyName = "method")]
        public string Method = "AccountAPING/v1.0/getApplicationSubscriptionHistory";

        public ApplicationSubscriptionHistoryRequest(bool uk) : base(uk)
        {
            sendAppKey = false;
        }

        [JsonProperty(PropertyName = "params")]
        public ApplicationSubscriptionHistory Params { get; set; }
    }

    public class VendorClientIdRequest : AccountsApiRequest
    {
        [JsonProperty(PropertyName = "method")]
        public string Method = "AccountAPING/v1.0/getVendorClientId";

        public VendorClientIdRequest(bool uk) : base(uk)
        {
            sendAppKey = false;
        }

        [JsonProperty(PropertyName = "params")]
        public EmptyParam Params { get { return new EmptyParam(); } set { } }
    }

    public class VendorClientIdResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }
    }

    public class GetApplicationSubscriptionTokenResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }
    }
}
