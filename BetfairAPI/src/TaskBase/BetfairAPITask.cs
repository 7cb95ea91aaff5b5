using System;
using System.Diagnostics;
using FenleVio;

namespace BetfairAPI.TaskBase
{
    public enum APITaskPriorityEnum
    {
        Low,
        Normal,
        High
    }

    /// <summary>
    /// A task whose completion yields the next task to run.
    /// </summary>
    public interface IRecursiveBetfairAPITask
    {
        BetfairAPITask NewTask { get; }
    }

    /// <summary>
    /// Base of every API task: the request, the exchange it is for, the header handling and one
    /// call through Execute.
    /// </summary>
    public abstract partial class BetfairAPITask
    {
        public enum ProductExchange
        {
            Betfair = 0,
            Betdaq,
            Matchbook,
            Smarkets,
            TxOdds,
            BetfairSports,
            PaddyPower,
            Automatic,
            Labs
        }

        /// <summary>
        /// The exchange product the program runs against.
        /// </summary>
        public static readonly EnhancedType<ProductExchange> BetdaqFlag = new EnhancedType<ProductExchange>(ProductExchange.Betfair);
        public static readonly EnhancedType<bool> TrainingMode = new EnhancedType<bool>(false);
        public static readonly EnhancedType<string> BetdaqDomain = new EnhancedType<string>("gbextrader.betdaq.com");
        public static readonly EnhancedType<bool> BetfairPriceStreaming = new EnhancedType<bool>(false);

        protected const int TIMEOUT = 10000;

        protected object de;

        protected object Response { get; set; }

        public ProductExchange Exchange { get; private set; }

        public APITaskPriorityEnum Priority { get; protected set; }

        /// <summary>
        /// The last header error, as "errorCode minorErrorCode"; null while none was seen.
        /// </summary>
        public string LastError { get; private set; }

        public virtual int Weight
        {
            get { return 1; }
        }

        protected BetfairAPITask(object request, ProductExchange exchange)
        {
            de = request;
            Exchange = exchange;
        }

        protected abstract void PrepareHeader();

        protected abstract bool ResponseHeaderError();

        /// <summary>
        /// Sends the prepared request and returns the response.
        /// </summary>
        protected abstract object Call();

        /// <summary>
        /// Prepares the header, makes the call and checks the response header; false when the call
        /// failed.
        /// </summary>
        public bool Execute()
        {
            PrepareHeader();
            Response = Call();
            return Response != null && !ResponseHeaderError();
        }

        protected string GetSession(ProductExchange exchange)
        {
            return SportsGlobalTask<object>.GetSessionToken(exchange);
        }

        protected void LogResponseHeaderError(string errorCode, string minorErrorCode)
        {
            LastError = (errorCode + " " + minorErrorCode).Trim();
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + GetType().Name + " " + LastError);
        }
    }

    /// <summary>
    /// A weighted exchange task with its own service proxy, so each task keeps its own timeout.
    /// </summary>
    public abstract class SportsExchangeWeightedTask : BetfairAPITask
    {
        protected readonly BetfairAPI.Betfair.Sports.Exchange.BFExchangeService betfairSportsExchangeService = new BetfairAPI.Betfair.Sports.Exchange.BFExchangeService();

        public BetfairAPI.Betfair.Sports.Exchange.BettingExchangeType BettingExchange { get; private set; }

        protected BetfairAPI.Betfair.Sports.Exchange.APIRequest Request
        {
            get { return de as BetfairAPI.Betfair.Sports.Exchange.APIRequest; }
        }

        protected BetfairAPI.Betfair.Sports.Exchange.APIResponse Response
        {
            get { return base.Response as BetfairAPI.Betfair.Sports.Exchange.APIResponse; }
        }

        protected SportsExchangeWeightedTask(SportsExchangeWeightedTask task, BetfairAPI.Betfair.Sports.Exchange.APIRequest request, ProductExchange exchange)
            : base(request, exchange)
        {
            Priority = task.Priority;
            BettingExchange = task.BettingExchange;
        }

        protected SportsExchangeWeightedTask(BetfairAPI.Betfair.Sports.Exchange.BettingExchangeType exch, BetfairAPI.Betfair.Sports.Exchange.APIRequest request, APITaskPriorityEnum priority, ProductExchange exchange)
            : base(request, exchange)
        {
            Priority = priority;
            BettingExchange = exch;
        }

        protected sealed override void PrepareHeader()
        {
            Request.header = new BetfairAPI.Betfair.Sports.Exchange.APIRequestHeader();
            Request.header.sessionToken = GetSession(Exchange);
        }

        protected sealed override bool ResponseHeaderError()
        {
            if (Response.header.errorCode != BetfairAPI.Betfair.Sports.Exchange.APIErrorEnum.OK)
            {
                LogResponseHeaderError(Response.header.errorCode.ToString(), Response.header.minorErrorCode);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A weighted exchange task for one market; it weighs 1.
    /// </summary>
    public abstract class SportsExchangeMarketWeightedTask : SportsExchangeWeightedTask
    {
        public BetfairAPI.DataTypes.MarketKey MarketKey { get; private set; }

        protected SportsExchangeMarketWeightedTask(BetfairAPI.DataTypes.MarketKey key, BetfairAPI.Betfair.Sports.Exchange.APIRequest request, APITaskPriorityEnum priority, ProductExchange exchange)
            : base(key.Exchange, request, priority, exchange)
        {
            MarketKey = key;
        }

        protected SportsExchangeMarketWeightedTask(SportsExchangeMarketWeightedTask task, BetfairAPI.Betfair.Sports.Exchange.APIRequest request, ProductExchange exchange)
            : base(task, request, exchange)
        {
            MarketKey = task.MarketKey;
        }
    }
}
