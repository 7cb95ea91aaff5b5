using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataTypes;
using BetfairAPI.TaskBase;

namespace BetfairAPI.DataRequests.MarketOperations
{
    /// <summary>
    /// One refresh of a market: its book (prices, status, the account's orders and matches).
    /// Sequence orders every market call of the API thread: a refresh whose Sequence is above a
    /// placement's was sent after that placement was answered.
    /// </summary>
    public class MarketPricesInfo : APIResponse
    {
        public enum UpdateTypeEnum
        {
            Full,
            Prices
        }

        public UpdateTypeEnum UpdateType { get; set; }

        public MarketKey MarketKey { get; set; }

        public MarketBook Book { get; set; }

        public long Sequence { get; set; }
    }

    /// <summary>
    /// The exchange's answer to one placed order: BetId on success, else Error.
    /// </summary>
    public class PlaceOrderAnswer
    {
        public string BetId;
        public string Error;
        public long Sequence;
    }

    static class MarketCalls
    {
        static long sequence;

        public static long Next()
        {
            return Interlocked.Increment(ref sequence);
        }

        public static bool Uk(BettingExchangeType exchange)
        {
            return exchange != BettingExchangeType.AUS;
        }

        /// <summary>
        /// The API-NG error code of a failed call, else its message; null when the call worked.
        /// </summary>
        public static string Error(BetFairResult r)
        {
            if (r.Error == null)
                return null;
            var ex = r.Error.Data == null ? null : r.Error.Data.Apingexception;
            return ex != null && ex.ErrorCode != null ? ex.ErrorCode.ToString() : r.Error.Message;
        }

        public static T Answer<T>(T response, BetFairResult r, string error) where T : APIResponse
        {
            response.header = new APIResponseHeader()
            {
                errorCode = error == null ? APIErrorEnum.OK : APIErrorEnum.API_ERROR,
                minorErrorCode = error,
                sessionToken = WebClientDelegate.SSOID,
                timestamp = r.BetfairTime
            };
            return response;
        }
    }

    /// <summary>
    /// Reads a market's catalogue (names, runners, event) once; run it with Execute.
    /// </summary>
    public class MarketCatalogueTask : SportsExchangeMarketWeightedTask
    {
        public MarketCatalogue Catalogue { get; private set; }

        public MarketCatalogueTask(MarketKey key)
            : base(key, new APIRequest(), APITaskPriorityEnum.High, BetdaqFlag.Value)
        {
        }

        protected override object Call()
        {
            var result = betfairSportsExchangeService.MakeCall<ListMarketCatalogueResult>(Request.header, new ListMarketCatalogueRequest(MarketCalls.Uk(BettingExchange))
            {
                Params = new MarketCatalogueParams() { Filter = new MarketFilter() { MarketIds = new List<string> { MarketKey.MarketId } } }
            });
            Catalogue = result.Result == null ? null : result.Result.FirstOrDefault();
            return MarketCalls.Answer(new APIResponse(), result, MarketCalls.Error(result) ?? (Catalogue == null ? "INVALID_MARKET_ID" : null));
        }
    }

    /// <summary>
    /// Reads listMarketBook (prices, orders and matches) for its market and hands each good answer
    /// to the callback, on the API thread. Its NewTask is the next refresh, until Stop is called or
    /// the market is seen closed. A refresh starts at least IntervalMs after the one before it:
    /// back to back, refreshes would fill the weighted calls of every second and hold up bets.
    /// </summary>
    public class MarketRefreshTask : SportsExchangeMarketWeightedRecursiveTask
    {
        /// <summary>
        /// Shared by a refresh and all its follow-ups.
        /// </summary>
        class Chain
        {
            public volatile bool Stopped;
            public Action<MarketPricesInfo> Refreshed;
            public DateTime LastCall;
        }

        public static int IntervalMs = 200;

        readonly Chain chain;

        public MarketRefreshTask(MarketKey key, Action<MarketPricesInfo> refreshed)
            : base(key, new APIRequest(), APITaskPriorityEnum.Normal, BetdaqFlag.Value)
        {
            chain = new Chain() { Refreshed = refreshed };
        }

        MarketRefreshTask(MarketRefreshTask task)
            : base(task, new APIRequest(), task.Exchange)
        {
            chain = task.chain;
        }

        public bool Stopped
        {
            get { return chain.Stopped; }
        }

        public override BetfairAPITask NewTask
        {
            get { return chain.Stopped ? null : new MarketRefreshTask(this); }
        }

        public void Start()
        {
            API_Thread_Manager.Queue(this);
        }

        public void Stop()
        {
            chain.Stopped = true;
        }

        protected override object Call()
        {
            var info = new MarketPricesInfo() { MarketKey = MarketKey, UpdateType = MarketPricesInfo.UpdateTypeEnum.Full, Sequence = MarketCalls.Next() };
            var wait = IntervalMs - (int)(DateTime.Now - chain.LastCall).TotalMilliseconds;
            if (wait > 0 && !chain.Stopped)
                Thread.Sleep(Math.Min(wait, IntervalMs));
            chain.LastCall = DateTime.Now;
            if (chain.Stopped)
                return MarketCalls.Answer(info, new ListMarketBookResult(), null);
            var result = betfairSportsExchangeService.MakeCall<ListMarketBookResult>(Request.header, new ListMarketBookRequest(MarketCalls.Uk(BettingExchange))
            {
                Params = new MarketBookParams() { MarketIds = new List<string> { MarketKey.MarketId } }
            });
            info.Book = result.Result == null ? null : result.Result.FirstOrDefault();
            MarketCalls.Answer(info, result, MarketCalls.Error(result) ?? (info.Book == null ? "INVALID_MARKET_ID" : null));
            if (info.Book != null && !chain.Stopped)
            {
                if (info.Book.Status == "CLOSED")
                    chain.Stopped = true;
                chain.Refreshed(info);
            }
            return info;
        }
    }

    /// <summary>
    /// Places one limit order and hands the exchange's answer to the callback, on the API thread.
    /// </summary>
    public class PlaceOrdersTask : SportsExchangeMarketWeightedTask
    {
        readonly PlaceInstruction instruction;
        readonly Action<PlaceOrderAnswer> answered;

        public PlaceOrdersTask(MarketKey key, PlaceInstruction instruction, Action<PlaceOrderAnswer> answered)
            : base(key, new APIRequest(), APITaskPriorityEnum.High, BetdaqFlag.Value)
        {
            this.instruction = instruction;
            this.answered = answered;
        }

        protected override object Call()
        {
            var answer = new PlaceOrderAnswer() { Sequence = MarketCalls.Next() };
            var result = betfairSportsExchangeService.MakeCall<PlaceOrdersResult>(Request.header, new PlaceOrdersRequest(MarketCalls.Uk(BettingExchange))
            {
                Params = new PlaceOrdersParams() { MarketId = MarketKey.MarketId, Instructions = new List<PlaceInstruction> { instruction } }
            });
            var report = result.Result;
            var line = report == null || report.InstructionReports == null ? null : report.InstructionReports.FirstOrDefault();
            answer.Error = MarketCalls.Error(result);
            if (answer.Error == null && (report == null || report.Status != "SUCCESS" || line == null || line.BetId == null))
                answer.Error = line != null && line.ErrorCode != null && line.ErrorCode != "ERROR_IN_ORDER" ? line.ErrorCode : (report == null ? null : report.ErrorCode) ?? "API_ERROR";
            if (answer.Error == null)
                answer.BetId = line.BetId;
            answered(answer);
            return MarketCalls.Answer(new APIResponse(), result, answer.Error);
        }
    }

    /// <summary>
    /// Cancels the remainder of the given orders; the callback gets the error, or null.
    /// </summary>
    public class CancelOrdersTask : SportsExchangeMarketWeightedTask
    {
        readonly List<string> betIds;
        readonly Action<string> answered;

        public CancelOrdersTask(MarketKey key, IEnumerable<string> betIds, Action<string> answered)
            : base(key, new APIRequest(), APITaskPriorityEnum.High, BetdaqFlag.Value)
        {
            this.betIds = betIds.ToList();
            this.answered = answered;
        }

        protected override object Call()
        {
            var result = betfairSportsExchangeService.MakeCall<CancelOrdersResult>(Request.header, new CancelOrdersRequest(MarketCalls.Uk(BettingExchange))
            {
                Params = new CancelOrdersParams() { MarketId = MarketKey.MarketId, Instructions = betIds.Select(id => new CancelInstruction() { BetId = id }).ToList() }
            });
            var error = MarketCalls.Error(result) ?? (result.Result != null && result.Result.Status != "SUCCESS" ? result.Result.ErrorCode ?? "API_ERROR" : null);
            if (answered != null)
                answered(error);
            return MarketCalls.Answer(new APIResponse(), result, error);
        }
    }
}
