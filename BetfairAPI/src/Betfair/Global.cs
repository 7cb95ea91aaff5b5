/*
 * Defines the global, account-wide service's types: error enums, header classes, the login, logout
 * and profile requests and answers, and BFGlobalService. LoginResp's factories build the answers
 * LoginTask returns and turn a raw exchange code into a LoginErrorEnum. BFGlobalService ends a
 * session on the identity host and reads the profile from the account API, each with the token
 * from the request header. viewProfile reports a failure in its answer header, and logout reports
 * a non-SUCCESS reply as NO_SESSION.
 */
using System;
using System.Collections.Generic;
using BetfairAPI.ApiNg_Proxy;
using Newtonsoft.Json;

namespace BetfairAPI.Betfair.Sports.Global
{
    public enum APIErrorEnum
    {
        /// <summary>
        /// OK is 0, so a newly built header reads as OK until an error is set.
        /// </summary>
        OK = 0,
        API_ERROR,
        NO_SESSION,
        TOO_MANY_REQUESTS
    }

    public enum LoginErrorEnum
    {
        OK = 0,
        INVALID_USERNAME_OR_PASSWORD,
        ACCOUNT_SUSPENDED,
        ACCOUNT_NOW_LOCKED,
        LOGIN_RESTRICTED,
        INPUT_VALIDATION_ERROR,
        API_ERROR
    }

    public class APIRequestHeader
    {
        public string sessionToken { get; set; }
    }

    public class APIResponseHeader
    {
        public APIErrorEnum errorCode { get; set; }
        public string minorErrorCode { get; set; }
        public string sessionToken { get; set; }
        public DateTime timestamp { get; set; }
    }

    public class APIRequest
    {
        public APIRequestHeader header { get; set; }
    }

    public class APIResponse
    {
        public APIResponseHeader header { get; set; }
    }

    public class LoginReq
    {
        public string username;
        public string password;
    }

    /// <summary>
    /// The result of a login on any exchange: the session in header.sessionToken, or the error
    /// codes the exchange gave.
    /// </summary>
    public class LoginResp : APIResponse
    {
        public LoginErrorEnum errorCode { get; set; }
        public string minorErrorCode { get; set; }
        public string ngErrorCode { get; set; }

        internal static LoginResp Success(string sessionToken)
        {
            // Only the header is filled; errorCode keeps its default, OK, which marks success.
            return new LoginResp() { header = new APIResponseHeader() { sessionToken = sessionToken, timestamp = DateTime.Now } };
        }

        /// <summary>
        /// A refused login: the code is kept as the minor code and, where it is a known login
        /// error, as the login error code.
        /// </summary>
        internal static LoginResp Failure(string code)
        {
            LoginErrorEnum errorCode;
            // Example: "ACCOUNT_SUSPENDED" parses to that member, while "OK", null or an unknown
            // code becomes API_ERROR; a numeric string parses as that number.
            if (!Enum.TryParse(code, out errorCode) || errorCode == LoginErrorEnum.OK)
                errorCode = LoginErrorEnum.API_ERROR;
            // Built on Success(null), so the header has a timestamp but no session.
            var rsp = Success(null);
            rsp.errorCode = errorCode;
            rsp.minorErrorCode = code;
            return rsp;
        }
    }

    public class LogoutReq : APIRequest
    {
    }

    public class LogoutResp : APIResponse
    {
    }

    public class ViewProfileReq : APIRequest
    {
    }

    public class ViewProfileResp : APIResponse
    {
        public string firstName { get; set; }
        public string surname { get; set; }
        public string forumName { get; set; }
    }

    /// <summary>
    /// The global (account-wide) service: logout on the identity host and the profile from the
    /// account API, each with the session token of the request header.
    /// </summary>
    public class BFGlobalService
    {
        public bool EnableDecompression { get; set; }

        public int Timeout { get; set; }

        public LogoutResp logout(LogoutReq request)
        {
            // The session ended is the one in the request header, not the shared SSOID, so
            // request.header must be set.
            var headers = new Dictionary<string, string>()
            {
                { "Accept", "application/json" },
                { "X-Application", WebClientDelegate.AppKey },
                { "X-Authentication", request.header.sessionToken }
            };
            System.Net.HttpStatusCode status;
            // Sends an empty form body and reads the reply as a LoginResponse for its status and
            // error.
            var reply = JsonConvert.DeserializeObject<LoginResponse>(Http.Send("POST", "https://identitysso.betfair.com/api/logout", "", "application/x-www-form-urlencoded", headers, out status));
            var header = new APIResponseHeader() { timestamp = DateTime.Now };
            // Anything but SUCCESS becomes NO_SESSION with the exchange's error text; the shared
            // SSOID is left as it was either way.
            if (reply.Status != "SUCCESS")
            {
                header.errorCode = APIErrorEnum.NO_SESSION;
                header.minorErrorCode = reply.Error;
            }
            return new LogoutResp() { header = header };
        }

        public ViewProfileResp viewProfile(ViewProfileReq request)
        {
            // The request's token overrides SSOID for this call only; the JSON-RPC failure
            // handling in MakeCall applies.
            var result = ApiNg.MakeCall<AccountDetailsResult>(new AccountDetailsRequest(), request.header.sessionToken);
            var header = new APIResponseHeader() { sessionToken = request.header.sessionToken, timestamp = result.BetfairTime };
            // An answer with no error but no result also counts as failed, with API_ERROR as the
            // minor code.
            if (result.Error != null || result.Result == null)
            {
                header.errorCode = APIErrorEnum.API_ERROR;
                header.minorErrorCode = result.Error == null ? "API_ERROR" : result.Error.Message;
                return new ViewProfileResp() { header = header };
            }
            // The API's lastName is returned as surname.
            return new ViewProfileResp() { header = header, firstName = result.Result.FirstName, surname = result.Result.LastName, forumName = result.Result.ForumName };
        }
    }
}
