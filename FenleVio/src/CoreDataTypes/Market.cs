using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataRequests.MarketOperations;
using BetfairAPI.DataTypes;
using BetfairAPI.TaskBase;

namespace FenleVio.CoreDataTypes
{
    /// <summary>
    /// One exchange market: loaded from listMarketCatalogue, then kept up to date from
    /// listMarketBook by a MarketRefreshTask. Every change of state and every static event happens
    /// on the thread that started the refresh (the UI thread): answers of the API thread are
    /// posted there.
    /// </summary>
    public class Market
    {
        public static readonly VoidEventWithParam<Market> RunnersChanged = new VoidEventWithParam<Market>();
        public static readonly VoidEventWithParam<Market> MarketClosed = new VoidEventWithParam<Market>();
        public static readonly VoidEventWithParam<Market> PricesChanged = new VoidEventWithParam<Market>();
        public static readonly VoidEventWithParam<Market> TurnedInplay = new VoidEventWithParam<Market>();
        public static readonly VoidEventWithParam<Market> BetsChanged = new VoidEventWithParam<Market>();

        static readonly Dictionary<string, Market> loaded = new Dictionary<string, Market>();

        /// <summary>
        /// The error of the last Load that failed.
        /// </summary>
        public static string LastLoadError { get; private set; }

        public readonly MarketKey MarketKey;
        public readonly string MarketName;
        public readonly string EventName;
        public readonly string EventTypeId;
        public readonly DateTime StartTime;
        public readonly long ParentEventId;
        public readonly bool IsKeepBetsMarket;
        public readonly List<Selection> Selections = new List<Selection>();
        public readonly SelectionDisplayManager selectionDisplayManager;
        public readonly OddsManager OddsManager = new OddsManager();

        /// <summary>
        /// The exchange's status string (OPEN, SUSPENDED, CLOSED, INACTIVE); null before the first
        /// refresh.
        /// </summary>
        public string Status { get; private set; }
        public bool InPlay { get; private set; }
        public int Delay { get; private set; }
        public bool DataDelayed { get; private set; }
        public double TotalMatched { get; private set; }

        /// <summary>
        /// Prices are polled; the exchange stream is not used, so these stay false.
        /// </summary>
        public bool EsaRunning { get; private set; }
        public bool EsaHealthy { get; private set; }

        SynchronizationContext context;
        MarketRefreshTask refresh;
        string priceSignature, betSignature;
        internal readonly List<BetfairAPIImplementations.PlaceBet> liveBets = new List<BetfairAPIImplementations.PlaceBet>();

        Market(MarketKey key, MarketCatalogue c)
        {
            MarketKey = key;
            MarketName = c.MarketName;
            EventName = c.Event == null ? null : c.Event.Name;
            EventTypeId = c.EventType == null ? null : c.EventType.Id;
            StartTime = c.MarketStartTime ?? DateTime.MinValue;
            long eventId;
            ParentEventId = c.Event != null && long.TryParse(c.Event.Id, out eventId) ? eventId : 0;
            IsKeepBetsMarket = c.Description != null && c.Description.PersistenceEnabled;
            foreach (var r in (c.Runners ?? new List<RunnerDescription>()).OrderBy(r => r.SortPriority))
                Selections.Add(new Selection(this, r.SelectionId, r.RunnerName, r.SortPriority));
            selectionDisplayManager = new SelectionDisplayManager(this);
            context = SynchronizationContext.Current;
        }

        /// <summary>
        /// The market with this id, read from the exchange the first time; null when it cannot be
        /// read (LastLoadError says why). "2." ids are on the Australian exchange.
        /// </summary>
        public static Market Load(string marketId)
        {
            Market market;
            if (loaded.TryGetValue(marketId, out market))
                return market;
            var task = new MarketCatalogueTask(new MarketKey(marketId.StartsWith("2.") ? BettingExchangeType.AUS : BettingExchangeType.UK, marketId));
            if (!task.Execute())
            {
                LastLoadError = task.LastError;
                return null;
            }
            market = new Market(task.MarketKey, task.Catalogue);
            loaded[marketId] = market;
            return market;
        }

        public string MarketId
        {
            get { return MarketKey.MarketId; }
        }

        public bool Refreshing
        {
            get { return refresh != null && !refresh.Stopped; }
        }

        /// <summary>
        /// Starts the refresh; its answers are applied on the calling thread.
        /// </summary>
        public void StartRefresh()
        {
            if (SynchronizationContext.Current != null)
                context = SynchronizationContext.Current;
            if (Refreshing || Status == "CLOSED")
                return;
            refresh = new MarketRefreshTask(MarketKey, info => Post(() => Apply(info)));
            refresh.Start();
        }

        public void StopRefresh()
        {
            if (refresh != null)
                refresh.Stop();
        }

        public Selection FirstSelection
        {
            get { return selectionDisplayManager.Selections.FirstOrDefault(); }
        }

        public string DisplayMarketName
        {
            get { return string.IsNullOrEmpty(EventName) ? MarketName : EventName + " - " + MarketName; }
        }

        public BetfairAPI.MarketStatusEnum MarketStatus
        {
            get
            {
                switch (Status)
                {
                    case "OPEN": return InPlay ? BetfairAPI.MarketStatusEnum.ACTIVE_INPLAY : BetfairAPI.MarketStatusEnum.ACTIVE;
                    case "SUSPENDED": return BetfairAPI.MarketStatusEnum.SUSPENDED;
                    case "CLOSED": return BetfairAPI.MarketStatusEnum.CLOSED;
                    default: return BetfairAPI.MarketStatusEnum.INACTIVE;
                }
            }
        }

        public string DisplayMarketStatus
        {
            get
            {
                switch (MarketStatus)
                {
                    case BetfairAPI.MarketStatusEnum.ACTIVE: return StartTime == DateTime.MinValue ? TranslationManager.Translate("Market Status", "Active") : TimeToOff;
                    case BetfairAPI.MarketStatusEnum.ACTIVE_INPLAY: return TranslationManager.Translate("Market Status", "In-Play");
                    case BetfairAPI.MarketStatusEnum.SUSPENDED: return TranslationManager.Translate("Market Status", "Suspended");
                    case BetfairAPI.MarketStatusEnum.CLOSED: return TranslationManager.Translate("Market Status", "Closed");
                    default: return TranslationManager.Translate("Market Status", "Inactive");
                }
            }
        }

        /// <summary>
        /// The time to the scheduled start, with a leading '-' once the start has passed; the status
        /// panel colours it by that sign.
        /// </summary>
        string TimeToOff
        {
            get { return FenleVio.Controls.MarketStauusControl.SignedHours(StartTime.ToUniversalTime() - DateTime.UtcNow); }
        }

        /// <summary>
        /// The book percentage: the sum of 100 / best price over the active runners that have one.
        /// </summary>
        string Book(Func<Selection, double> price)
        {
            var prices = Selections.Where(s => s.Status == "ACTIVE" && price(s) > 1).Select(price).ToList();
            return prices.Count == 0 ? "" : prices.Sum(p => 100 / p).ToString("0.0") + "%";
        }

        public string DisplayBookBack
        {
            get { return Book(s => s.BestBackPrice); }
        }

        public string DisplayBookLay
        {
            get { return Book(s => s.BestLayPrice); }
        }

        /// <summary>
        /// The account's profit or loss from its matched bets if this runner wins.
        /// </summary>
        public double ProfitIfWins(Selection winner)
        {
            double pl = 0;
            foreach (var s in Selections)
                foreach (var m in s.BetManager.Matches)
                {
                    bool back = m.Side == "BACK";
                    pl += s == winner ? (back ? 1 : -1) * m.Size * (m.Price - 1) : (back ? -m.Size : m.Size);
                }
            return pl;
        }

        /// <summary>
        /// The worst outcome of the account's matched bets over every runner that can win.
        /// </summary>
        public double BookProfitLoss
        {
            get
            {
                var runners = Selections.Where(s => s.Status != "REMOVED").ToList();
                return runners.Count == 0 ? 0 : Math.Round(runners.Min(s => ProfitIfWins(s)), 2);
            }
        }

        public string DisplayBookProfitLoss
        {
            get { return BookProfitLoss.ToString("0.00"); }
        }

        /// <summary>
        /// Appends the matched bets of the selection (all selections when null): one line per
        /// matched part, each with its BetId, when perBet; otherwise one line per runner, side and
        /// price.
        /// </summary>
        public void GetMatchedBetDisplayItems(BetDisplayLine.BDL_List list, bool perBet, Selection selection)
        {
            foreach (var s in Selections)
            {
                if (selection != null && s != selection)
                    continue;
                foreach (var m in s.BetManager.Matches)
                {
                    var type = m.Side == "BACK" ? BetTypeEnum.B : BetTypeEnum.L;
                    var line = perBet ? null : list.Find(l => l.Selection == s && l.BetType == type && l.Price == m.Price);
                    if (line != null)
                        line.Size = Math.Round(line.Size + m.Size, 2);
                    else
                        list.Add(new BetDisplayLine(m.BetId, s, type, m.Price, m.Size, m.MatchDate));
                }
            }
        }

        /// <summary>
        /// Runs the action on the market's thread, logging what it throws.
        /// </summary>
        internal void Post(Action action)
        {
            SendOrPostCallback run = _ =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    ErrorManager.LogException(this, "Post()", ex);
                }
            };
            if (context == null)
                run(null);
            else
                context.Post(run, null);
        }

        /// <summary>
        /// Sends a limit order; the PlaceBet follows the answer and then the refreshes.
        /// </summary>
        internal BetfairAPIImplementations.PlaceBet Submit(Selection selection, double price, double stake, BetTypeEnum betType, bool persist, bool fillOrKill, BetfairAPIImplementations.PlaceBetSource source)
        {
            var bet = new BetfairAPIImplementations.PlaceBet(selection, price, stake, betType, source);
            liveBets.Add(bet);
            StartRefresh();
            var instruction = new PlaceInstruction()
            {
                SelectionId = selection.SelectionKey.SelectionId,
                Side = betType == BetTypeEnum.B ? "BACK" : "LAY",
                LimitOrder = new LimitOrder() { Price = price, Size = stake, PersistenceType = persist ? "PERSIST" : "LAPSE", TimeInForce = fillOrKill ? "FILL_OR_KILL" : null }
            };
            BetfairAPITask.API_Thread_Manager.Queue(new PlaceOrdersTask(MarketKey, instruction, answer => Post(() => Placed(bet, answer))));
            return bet;
        }

        void Placed(BetfairAPIImplementations.PlaceBet bet, PlaceOrderAnswer answer)
        {
            bet.Answered(answer);
            if (answer.Error != null)
            {
                liveBets.Remove(bet);
                ReportError(answer.Error);
                BetsChanged.TriggerEvent(this);
            }
            else if (bet.CancelWhenPlaced)
                Cancel(new[] { bet.BetId });
        }

        internal void Cancel(IEnumerable<string> betIds)
        {
            BetfairAPITask.API_Thread_Manager.Queue(new CancelOrdersTask(MarketKey, betIds, error =>
            {
                if (error != null)
                    Post(() => ReportError(error));
            }));
        }

        internal static void ReportError(string error)
        {
            FenleVio.Controls.MarketStauusControl.APIErrorHandler.TriggerEvent(error);
        }

        /// <summary>
        /// Takes in one refresh and raises the events for what changed: runners, bets, prices,
        /// the turn in-play, and last the close.
        /// </summary>
        void Apply(MarketPricesInfo info)
        {
            var book = info.Book;
            bool wasInPlay = InPlay, wasClosed = Status == "CLOSED", runnersChanged = false, removed = false;
            Status = book.Status;
            InPlay = book.Inplay;
            Delay = book.BetDelay;
            DataDelayed = book.IsMarketDataDelayed;
            TotalMatched = book.TotalMatched;
            var prices = new System.Text.StringBuilder(Status + InPlay);
            var bets = new System.Text.StringBuilder();
            foreach (var r in book.Runners ?? new List<RunnerBook>())
            {
                var s = Selections.Find(x => x.SelectionKey.SelectionId == r.SelectionId);
                if (s == null)
                    continue;
                if (s.Status != r.Status)
                {
                    runnersChanged = true;
                    removed |= r.Status == "REMOVED";
                }
                s.Update(r);
                prices.Append(s.Status).Append(s.BestBackPrice).Append(s.BestBackSize).Append(s.BestLayPrice).Append(s.BestLaySize).Append(s.LastPriceTraded).Append(';');
                foreach (var o in s.BetManager.Orders)
                    bets.Append(o.BetId).Append(o.SizeMatched).Append(o.SizeRemaining).Append(o.SizeLapsed).Append(o.SizeCancelled).Append(o.SizeVoided).Append(';');
            }
            bool betsChanged = bets.ToString() != betSignature;
            betSignature = bets.ToString();
            foreach (var bet in liveBets.ToList())
            {
                if (bet.Seen(info.Sequence))
                    betsChanged = true;
                if (!bet.Live)
                    liveBets.Remove(bet);
            }
            bool pricesChanged = prices.ToString() != priceSignature;
            priceSignature = prices.ToString();

            if (runnersChanged)
            {
                selectionDisplayManager.Refresh();
                RunnersChanged.TriggerEvent(this);
                if (removed)
                    FenleVio.Controls.MainInfoPanel.RemovedRunner.TriggerEvent(this);
            }
            if (betsChanged)
                BetsChanged.TriggerEvent(this);
            if (pricesChanged)
                PricesChanged.TriggerEvent(this);
            if (InPlay && !wasInPlay)
                TurnedInplay.TriggerEvent(this);
            if (Status == "CLOSED" && !wasClosed)
            {
                StopRefresh();
                loaded.Remove(MarketId);
                MarketClosed.TriggerEvent(this);
            }
        }
    }

    public static class MarketManager
    {
        /// <summary>
        /// The runner whose traded volume the Betdaq view follows; -1 for none.
        /// </summary>
        public static long TradedVolumeSelectionId { get; private set; } = -1;

        public static void BetDaqTradedVolumeSelections(long selectionId)
        {
            TradedVolumeSelectionId = selectionId;
        }
    }
}
