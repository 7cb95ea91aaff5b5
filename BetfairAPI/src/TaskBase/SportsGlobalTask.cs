/*
 * Keeps login state per product exchange in a static, lock-guarded map, performs login and logout,
 * and is the base for global-service tasks. The five-argument Login stores fresh credentials, then
 * Login(exchange) dispatches to that exchange's login routine and records the returned session
 * token and time. Because these members are static on a generic class, each closed type
 * SportsGlobalTask<X> holds its own separate copy. Task instances put the stored session into each
 * request header and treat any header code other than OK as a failure.
 */
using BetfairAPI.Betfair.Sports.Global;

using System;
using System.Collections.Generic;

namespace BetfairAPI.TaskBase
{
    public abstract class SportsGlobalTask<T> : BetfairAPITask 
    {
        /// <summary>
        /// Set by the five-argument Login to the most recent credentials, whatever exchange they
        /// were for.
        /// </summary>
        public static string UserName;
        public static string AppKey;

        class LoginInfo
        {
            public string SessionToken;///String	True	The session token allowing the user to access the exchange account
            public string UserName;
            public string Password;
            public string AppKey;

            public string LoginEndPoint;
            /// <summary>
            /// MinValue lets the first login on an exchange pass Login's one-second wait at once.
            /// </summary>
            public DateTime LoginDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// One LoginInfo per exchange. SetLoginInfo and GetLoginInfo both lock this map.
        /// </summary>
        static Dictionary<ProductExchange, LoginInfo> ExchangeLoginInfo = new Dictionary<ProductExchange, LoginInfo>();
        public static string VendorClientId;
        public static string ClientToken;

        /// <summary>
        /// Replaces the whole entry, so any earlier session token and login time for that exchange
        /// are dropped.
        /// </summary>
        static void SetLoginInfo(ProductExchange Exchange, LoginInfo LoginInfo)
        {
            lock (ExchangeLoginInfo)
            {
                if (!ExchangeLoginInfo.ContainsKey(Exchange))
                    ExchangeLoginInfo.Add(Exchange, LoginInfo);
                else ExchangeLoginInfo[Exchange] = LoginInfo;
            }
        }

        /// <summary>
        /// Creates an empty entry on first access, so getters for an unseen exchange return null
        /// user and token and MinValue time instead of throwing.
        /// </summary>
        static LoginInfo GetLoginInfo(ProductExchange Exchange)
        {
            lock (ExchangeLoginInfo)
            {
                if (!ExchangeLoginInfo.ContainsKey(Exchange))
                    ExchangeLoginInfo.Add(Exchange, new LoginInfo());
                return ExchangeLoginInfo[Exchange];
            }
        }

        /// <summary>
        /// Write-only; stores into the Betfair entry, creating it if absent.
        /// </summary>
        public static string BetfairSessionToken
        {
            set
            {
                GetLoginInfo(ProductExchange.Betfair).SessionToken = value;
            }
        }

        public static string GetUserName(ProductExchange Exchange)
        {
            return GetLoginInfo(Exchange).UserName;
        }

        public static string GetSessionToken(ProductExchange Exchange)
        {
            return GetLoginInfo(Exchange).SessionToken;
        }

        public static DateTime GetLoginTime(ProductExchange Exchange)
        {
            return GetLoginInfo(Exchange).LoginDateTime;
        }

        public static LoginResp Login(string userName, string password, string appKey, string loginEndPoint, ProductExchange exchange)
        {
            SetLoginInfo(exchange, new LoginInfo()
            {
                UserName = userName,
                Password = password,
                AppKey = appKey,
                LoginEndPoint = loginEndPoint
            });

            UserName = userName;
            AppKey = appKey;

            return Login(exchange);
        }

        public static LoginResp Login(ProductExchange exchange)
        {
            var info = GetLoginInfo(exchange);
            // Spins until at least one second has passed since the last successful login on this
            // exchange; e.g. a login 0.4 s ago keeps the thread looping about 0.6 s more.
            while (true)
            {
                var timeSpan = DateTime.Now - info.LoginDateTime;
                if (timeSpan.TotalSeconds >= 1) break;
            }

            var loginReq = new LoginReq();
            loginReq.username = info.UserName;
            loginReq.password = info.Password;

            LoginResp rsp = null;
            // Each listed exchange has its own login routine; every other value, Betfair included,
            // goes to the API-NG login with the stored app key and endpoint.
            switch (exchange)
            {
                case ProductExchange.Betdaq:
                    rsp = new BetfairAPI.Betdaq.Proxy.Tasks.LoginTask(loginReq, BetdaqDomain.Value).Execute();
                    break;
                case ProductExchange.Matchbook:
                    rsp = MatchbookAPI.LogInOut.Login(loginReq);
                    break;
                case ProductExchange.Smarkets:
                    rsp = BetfairAPI.Smarkets_Proxy.OddsFeed.Login(loginReq);
                    break;
                case ProductExchange.TxOdds:
                    rsp = TxOdds.TxOddsEngine.Instance.Login(loginReq);
                    break;
                case ProductExchange.BetfairSports:
                    rsp = new BetfairAPI.SportsBook.LoginTask(info.AppKey, false).execute(loginReq);
                    break;
                case ProductExchange.PaddyPower:
                    rsp = new BetfairAPI.SportsBook.LoginTask(info.AppKey, true).execute(loginReq);
                    break;
                default:
                    rsp = new BetfairAPI.ApiNg_Proxy.LoginTask(info.AppKey, info.LoginEndPoint).execute(loginReq);
                    break;
            }

            // Time and token are stored only when a response object returns; a null response keeps
            // the previous token, and otherwise the header's token is copied as it stands.
            if (rsp != null)
            {
                info.LoginDateTime = DateTime.Now;
                GetLoginInfo(exchange).SessionToken = rsp.header.sessionToken;
            }

            return rsp;
        }

        public static void LogOut(ProductExchange exchange)
        {
            // Only two exchanges have a logout here and any other value does nothing; errors from
            // the remote call are swallowed, and the stored session token is left as it was.
            if (exchange == ProductExchange.Betfair)
            {
                var logoutReq = new LogoutReq();
                logoutReq.header = new APIRequestHeader();
                logoutReq.header.sessionToken = GetSessionToken(ProductExchange.Betfair);
                try
                {
                    BFGlobalService.logout(logoutReq);
                }
                catch { }
            }
            if (exchange == ProductExchange.Matchbook)
            {
                try
                {
                    MatchbookAPI.MatchbookApiClient.Logout();
                }
                catch { }
            }
        }

        protected static readonly BFGlobalService BFGlobalService;

        protected  APIRequest Request
        {
            get { return de as APIRequest; }
        }

        protected  APIResponse Response
        {
            get { return base.Response as APIResponse; }
        }

        static SportsGlobalTask()
        {
            // Runs once per closed generic type before first use, turning on decompression and
            // taking the timeout from TIMEOUT.
            BFGlobalService = new BFGlobalService();
            BFGlobalService.EnableDecompression = true;
            BFGlobalService.Timeout = TIMEOUT;
        }

        protected SportsGlobalTask(APIRequest request, ProductExchange exchange)
            : base(request, exchange)
        {
        }

        protected sealed override void PrepareHeader()
        {
            // A new header replaces any existing one, carrying the session returned by GetSession
            // for this task's exchange.
            Request.header = new APIRequestHeader();
            Request.header.sessionToken = GetSession(Exchange);
        }

        protected sealed override bool ResponseHeaderError()
        {
            // Any code other than OK is logged with its minor code and reported as an error.
            if (Response.header.errorCode != APIErrorEnum.OK)
            {
                LogResponseHeaderError(Response.header.errorCode.ToString(), Response.header.minorErrorCode);
                return true;
            }
            return false;
        }
    }
}
