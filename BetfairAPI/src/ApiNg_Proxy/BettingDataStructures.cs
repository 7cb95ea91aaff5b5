/*
 * Defines the request and answer shapes for four betting JSON-RPC calls, listMarketCatalogue,
 * listMarketBook, placeOrders and cancelOrders, as JSON.NET classes whose property names are the
 * wire names. Each request type fixes its method name in a serialized field, passes the UK flag to
 * its base, and carries a params object. Each result type derives from BetFairResult and holds the
 * call's result, which stays null when the call failed. Several params classes set projections and
 * limits in field initializers, so a caller that fills in only the market ids still sends a
 * complete request.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BetfairAPI.ApiNg_Proxy
{
    // The betting JSON-RPC calls (SportsAPING/v1.0/...) and their answers, in Betfair's shapes.
    // Sides are "BACK"/"LAY"; statuses are Betfair's strings.

    public class MarketFilter
    {
        /// <summary>
        /// Only market ids are filtered on; a null list is sent as a JSON null because no null
        /// handling is set here.
        /// </summary>
        [JsonProperty(PropertyName = "marketIds")]
        public List<string> MarketIds { get; set; }
    }

    public class MarketCatalogueParams
    {
        [JsonProperty(PropertyName = "filter")]
        public MarketFilter Filter { get; set; }

        /// <summary>
        /// The five projections match the optional parts MarketCatalogue reads: event, event type,
        /// start time, description and runners.
        /// </summary>
        [JsonProperty(PropertyName = "marketProjection")]
        public List<string> MarketProjection = new List<string> { "EVENT", "EVENT_TYPE", "MARKET_START_TIME", "MARKET_DESCRIPTION", "RUNNER_DESCRIPTION" };

        /// <summary>
        /// An upper bound on the catalogues in one answer; the one-market filter
        /// MarketCatalogueTask sends needs only one.
        /// </summary>
        [JsonProperty(PropertyName = "maxResults")]
        public int MaxResults = 1000;
    }

    public class ListMarketCatalogueRequest : BettingApiRequest
    {
        [JsonProperty(PropertyName = "method")]
        public string Method = "SportsAPING/v1.0/listMarketCatalogue";

        public ListMarketCatalogueRequest(bool uk) : base(uk)
        {
        }

        [JsonProperty(PropertyName = "params")]
        public MarketCatalogueParams Params { get; set; }
    }

    /// <summary>
    /// SelectionId is the runner key that RunnerBook.SelectionId and PlaceInstruction.SelectionId
    /// also use.
    /// </summary>
    public class RunnerDescription
    {
        [JsonProperty(PropertyName = "selectionId")]
        public long SelectionId { get; set; }

        [JsonProperty(PropertyName = "runnerName")]
        public string RunnerName { get; set; }

        [JsonProperty(PropertyName = "sortPriority")]
        public int SortPriority { get; set; }
    }

    public class MarketEvent
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty(PropertyName = "venue")]
        public string Venue { get; set; }
    }

    public class MarketEventType
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    public class MarketDescription
    {
        [JsonProperty(PropertyName = "persistenceEnabled")]
        public bool PersistenceEnabled { get; set; }
    }

    public class MarketCatalogue
    {
        [JsonProperty(PropertyName = "marketId")]
        public string MarketId { get; set; }

        [JsonProperty(PropertyName = "marketName")]
        public string MarketName { get; set; }

        /// <summary>
        /// Nullable, so a start time missing from the answer stays null.
        /// </summary>
        [JsonProperty(PropertyName = "marketStartTime")]
        public DateTime? MarketStartTime { get; set; }

        [JsonProperty(PropertyName = "description")]
        public MarketDescription Description { get; set; }

        [JsonProperty(PropertyName = "runners")]
        public List<RunnerDescription> Runners { get; set; }

        [JsonProperty(PropertyName = "event")]
        public MarketEvent Event { get; set; }

        [JsonProperty(PropertyName = "eventType")]
        public MarketEventType EventType { get; set; }
    }

    public class ListMarketCatalogueResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public List<MarketCatalogue> Result { get; set; }
    }

    /// <summary>
    /// EX_BEST_OFFERS asks for the best back and lay prices, which fill ExchangePrices.
    /// </summary>
    public class PriceProjection
    {
        [JsonProperty(PropertyName = "priceData")]
        public List<string> PriceData = new List<string> { "EX_BEST_OFFERS" };
    }

    public class MarketBookParams
    {
        [JsonProperty(PropertyName = "marketIds")]
        public List<string> MarketIds { get; set; }

        /// <summary>
        /// Set in the initializer, so a new MarketBookParams always sends a price projection.
        /// </summary>
        [JsonProperty(PropertyName = "priceProjection")]
        public PriceProjection PriceProjection = new PriceProjection();

        /// <summary>
        /// ALL and NO_ROLLUP ask for all of the account's orders and for each match separately,
        /// which fill RunnerBook.Orders and Matches.
        /// </summary>
        [JsonProperty(PropertyName = "orderProjection")]
        public string OrderProjection = "ALL";

        [JsonProperty(PropertyName = "matchProjection")]
        public string MatchProjection = "NO_ROLLUP";
    }

    public class ListMarketBookRequest : BettingApiRequest
    {
        [JsonProperty(PropertyName = "method")]
        public string Method = "SportsAPING/v1.0/listMarketBook";

        public ListMarketBookRequest(bool uk) : base(uk)
        {
        }

        [JsonProperty(PropertyName = "params")]
        public MarketBookParams Params { get; set; }
    }

    /// <summary>
    /// One price level: the odds and the amount offered at them.
    /// </summary>
    public class PriceSize
    {
        [JsonProperty(PropertyName = "price")]
        public double Price { get; set; }

        [JsonProperty(PropertyName = "size")]
        public double Size { get; set; }
    }

    public class ExchangePrices
    {
        [JsonProperty(PropertyName = "availableToBack")]
        public List<PriceSize> AvailableToBack { get; set; }

        [JsonProperty(PropertyName = "availableToLay")]
        public List<PriceSize> AvailableToLay { get; set; }
    }

    /// <summary>
    /// One of the account's orders on a runner, as listMarketBook reports it.
    /// </summary>
    public class RunnerOrder
    {
        [JsonProperty(PropertyName = "betId")]
        public string BetId { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "side")]
        public string Side { get; set; }

        [JsonProperty(PropertyName = "price")]
        public double Price { get; set; }

        [JsonProperty(PropertyName = "size")]
        public double Size { get; set; }

        /// <summary>
        /// The size fields are plain doubles, so any missing from the answer read as 0. Together
        /// they split the order's size into matched, remaining, lapsed, cancelled and voided
        /// amounts.
        /// </summary>
        [JsonProperty(PropertyName = "avgPriceMatched")]
        public double AvgPriceMatched { get; set; }

        [JsonProperty(PropertyName = "sizeMatched")]
        public double SizeMatched { get; set; }

        [JsonProperty(PropertyName = "sizeRemaining")]
        public double SizeRemaining { get; set; }

        [JsonProperty(PropertyName = "sizeLapsed")]
        public double SizeLapsed { get; set; }

        [JsonProperty(PropertyName = "sizeCancelled")]
        public double SizeCancelled { get; set; }

        [JsonProperty(PropertyName = "sizeVoided")]
        public double SizeVoided { get; set; }
    }

    /// <summary>
    /// One matched part of one of the account's orders.
    /// </summary>
    public class RunnerMatch
    {
        [JsonProperty(PropertyName = "betId")]
        public string BetId { get; set; }

        [JsonProperty(PropertyName = "side")]
        public string Side { get; set; }

        [JsonProperty(PropertyName = "price")]
        public double Price { get; set; }

        [JsonProperty(PropertyName = "size")]
        public double Size { get; set; }

        /// <summary>
        /// Nullable, so a match without a date stays null.
        /// </summary>
        [JsonProperty(PropertyName = "matchDate")]
        public DateTime? MatchDate { get; set; }
    }

    public class RunnerBook
    {
        [JsonProperty(PropertyName = "selectionId")]
        public long SelectionId { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Nullable, so a runner with no traded price in the answer keeps null rather than 0.
        /// </summary>
        [JsonProperty(PropertyName = "lastPriceTraded")]
        public double? LastPriceTraded { get; set; }

        [JsonProperty(PropertyName = "totalMatched")]
        public double TotalMatched { get; set; }

        [JsonProperty(PropertyName = "ex")]
        public ExchangePrices Ex { get; set; }

        [JsonProperty(PropertyName = "orders")]
        public List<RunnerOrder> Orders { get; set; }

        [JsonProperty(PropertyName = "matches")]
        public List<RunnerMatch> Matches { get; set; }
    }

    public class MarketBook
    {
        [JsonProperty(PropertyName = "marketId")]
        public string MarketId { get; set; }

        [JsonProperty(PropertyName = "isMarketDataDelayed")]
        public bool IsMarketDataDelayed { get; set; }

        /// <summary>
        /// MarketRefreshTask stops its refresh chain once this reads "CLOSED".
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "betDelay")]
        public int BetDelay { get; set; }

        [JsonProperty(PropertyName = "inplay")]
        public bool Inplay { get; set; }

        [JsonProperty(PropertyName = "totalMatched")]
        public double TotalMatched { get; set; }

        [JsonProperty(PropertyName = "runners")]
        public List<RunnerBook> Runners { get; set; }
    }

    public class ListMarketBookResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public List<MarketBook> Result { get; set; }
    }

    public class LimitOrder
    {
        [JsonProperty(PropertyName = "size")]
        public double Size { get; set; }

        [JsonProperty(PropertyName = "price")]
        public double Price { get; set; }

        [JsonProperty(PropertyName = "persistenceType")]
        public string PersistenceType { get; set; }

        /// <summary>
        /// Left out of the JSON when null, so the exchange applies its own default.
        /// </summary>
        [JsonProperty(PropertyName = "timeInForce", NullValueHandling = NullValueHandling.Ignore)]
        public string TimeInForce { get; set; }
    }

    public class PlaceInstruction
    {
        /// <summary>
        /// Defaults to LIMIT, the only order kind this class has a body for, via LimitOrder.
        /// </summary>
        [JsonProperty(PropertyName = "orderType")]
        public string OrderType = "LIMIT";

        [JsonProperty(PropertyName = "selectionId")]
        public long SelectionId { get; set; }

        /// <summary>
        /// A plain double, so it is always sent, as 0 unless set.
        /// </summary>
        [JsonProperty(PropertyName = "handicap")]
        public double Handicap { get; set; }

        [JsonProperty(PropertyName = "side")]
        public string Side { get; set; }

        [JsonProperty(PropertyName = "limitOrder")]
        public LimitOrder LimitOrder { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [JsonProperty(PropertyName = "customerOrderRef", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerOrderRef { get; set; }
    }

    public class PlaceOrdersParams
    {
        [JsonProperty(PropertyName = "marketId")]
        public string MarketId { get; set; }

        /// <summary>
        /// PlaceOrdersTask sends exactly one instruction per call.
        /// </summary>
        [JsonProperty(PropertyName = "instructions")]
        public List<PlaceInstruction> Instructions { get; set; }
    }

    public class PlaceOrdersRequest : BettingApiRequest
    {
        [JsonProperty(PropertyName = "method")]
        public string Method = "SportsAPING/v1.0/placeOrders";

        public PlaceOrdersRequest(bool uk) : base(uk)
        {
        }

        [JsonProperty(PropertyName = "params")]
        public PlaceOrdersParams Params { get; set; }
    }

    public class PlaceInstructionReport
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// PlaceOrdersTask prefers this code to the report-level one, except when it is
        /// ERROR_IN_ORDER.
        /// </summary>
        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty(PropertyName = "betId")]
        public string BetId { get; set; }

        [JsonProperty(PropertyName = "sizeMatched")]
        public double SizeMatched { get; set; }

        [JsonProperty(PropertyName = "averagePriceMatched")]
        public double AveragePriceMatched { get; set; }
    }

    public class PlaceExecutionReport
    {
        /// <summary>
        /// PlaceOrdersTask treats the placement as successful only when this is SUCCESS and the
        /// first instruction report has a bet id.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty(PropertyName = "marketId")]
        public string MarketId { get; set; }

        [JsonProperty(PropertyName = "instructionReports")]
        public List<PlaceInstructionReport> InstructionReports { get; set; }
    }

    public class PlaceOrdersResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public PlaceExecutionReport Result { get; set; }
    }

    /// <summary>
    /// Only the bet id is sent, with no size to reduce by, so the whole unmatched remainder is
    /// cancelled.
    /// </summary>
    public class CancelInstruction
    {
        [JsonProperty(PropertyName = "betId")]
        public string BetId { get; set; }
    }

    public class CancelOrdersParams
    {
        [JsonProperty(PropertyName = "marketId")]
        public string MarketId { get; set; }

        [JsonProperty(PropertyName = "instructions")]
        public List<CancelInstruction> Instructions { get; set; }
    }

    public class CancelOrdersRequest : BettingApiRequest
    {
        [JsonProperty(PropertyName = "method")]
        public string Method = "SportsAPING/v1.0/cancelOrders";

        public CancelOrdersRequest(bool uk) : base(uk)
        {
        }

        [JsonProperty(PropertyName = "params")]
        public CancelOrdersParams Params { get; set; }
    }

    /// <summary>
    /// CancelOrdersTask treats any status other than SUCCESS as failure, using ErrorCode or, when
    /// that is null, API_ERROR.
    /// </summary>
    public class CancelExecutionReport
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }
    }

    public class CancelOrdersResult : BetFairResult
    {
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public CancelExecutionReport Result { get; set; }
    }
}
