/*
 * Holds the exchange service's types: exchange and bet enums, header classes, the funds answer,
 * and BFExchangeService, which forwards a JSON-RPC request to ApiNg.MakeCall with its own timeout
 * and the header's session.
 */
using System;
using BetfairAPI.ApiNg_Proxy;

namespace BetfairAPI.Betfair.Sports.Exchange
{
    /// <summary>
    /// The exchange a wallet and its markets live on.
    /// </summary>
    public enum BettingExchangeType
    {
        /// <summary>
        /// MarketCalls.Uk treats every value except AUS as the UK exchange.
        /// </summary>
        UK,
        AUS
    }

    public enum BetTypeEnum
    {
        B,
        L
    }

    public enum BetCategoryTypeEnum
    {
        EX,
        MOC,
        LOC
    }

    public enum APIErrorEnum
    {
        /// <summary>
        /// OK is 0, so a newly built header reads as OK until an error is set.
        /// </summary>
        OK = 0,
        API_ERROR,
        NO_SESSION
    }

    public enum GetAccountFundsErrorEnum
    {
        OK = 0,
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

    public class GetAccountFundsResp : APIResponse
    {
        public GetAccountFundsErrorEnum errorCode { get; set; }
        public string ngErrorCode { get; set; }
        public double availBalance { get; set; }
        public double balance { get; set; }
        public double exposure { get; set; }
        public double nextDiscount { get; set; }
    }

    /// <summary>
    /// The exchange service of one task: its JSON-RPC calls carry the session of the request
    /// header and this service's timeout.
    /// </summary>
    public class BFExchangeService
    {
        /// <summary>
        /// 10000 by default; it is written onto each request before the send and replaces any
        /// timeout the request had.
        /// </summary>
        public int Timeout { get; set; } = 10000;

        public T MakeCall<T>(APIRequestHeader header, BetFairRequest request) where T : BetFairTimestamp, new()
        {
            request.Timeout = Timeout;
            // A null header sends no explicit token, so MakeCall falls back to the shared SSOID.
            return ApiNg.MakeCall<T>(request, header == null ? null : header.sessionToken);
        }
    }
}
