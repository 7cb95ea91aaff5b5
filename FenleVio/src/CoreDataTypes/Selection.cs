using System;
using System.Collections.Generic;
using System.Linq;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.Betfair.Sports.Exchange;

namespace FenleVio.CoreDataTypes
{
    public class SelectionKey
    {
        public readonly long SelectionId;

        public SelectionKey(long selectionId)
        {
            SelectionId = selectionId;
        }
    }

    /// <summary>
    /// One runner of a market, with its best prices and the account's bets on it.
    /// </summary>
    public class Selection
    {
        public readonly Market Market;
        public readonly SelectionKey SelectionKey;
        public readonly string DisplayName;
        public readonly int SortPriority;
        public readonly BetManager BetManager;

        /// <summary>
        /// ACTIVE, WINNER, LOSER, REMOVED... as the exchange reports it.
        /// </summary>
        public string Status { get; private set; } = "ACTIVE";

        /// <summary>
        /// The best prices and sizes on offer; 0 when there is none.
        /// </summary>
        public double BestBackPrice { get; private set; }
        public double BestBackSize { get; private set; }
        public double BestLayPrice { get; private set; }
        public double BestLaySize { get; private set; }
        public double LastPriceTraded { get; private set; }
        public double TotalMatched { get; private set; }

        public Selection(Market market, long selectionId, string name, int sortPriority)
        {
            Market = market;
            SelectionKey = new SelectionKey(selectionId);
            DisplayName = name;
            SortPriority = sortPriority;
            BetManager = new BetManager(this);
        }

        internal void Update(RunnerBook r)
        {
            Status = r.Status;
            var back = r.Ex == null || r.Ex.AvailableToBack == null ? null : r.Ex.AvailableToBack.OrderByDescending(p => p.Price).FirstOrDefault();
            var lay = r.Ex == null || r.Ex.AvailableToLay == null ? null : r.Ex.AvailableToLay.OrderBy(p => p.Price).FirstOrDefault();
            BestBackPrice = back == null ? 0 : back.Price;
            BestBackSize = back == null ? 0 : back.Size;
            BestLayPrice = lay == null ? 0 : lay.Price;
            BestLaySize = lay == null ? 0 : lay.Size;
            LastPriceTraded = r.LastPriceTraded ?? 0;
            TotalMatched = r.TotalMatched;
            BetManager.Orders = r.Orders ?? new List<RunnerOrder>();
            BetManager.Matches = r.Matches ?? new List<RunnerMatch>();
        }

        /// <summary>
        /// The stake that levels this runner's win and lose outcomes at the best price on offer:
        /// positive to back, negative to lay, 0 when level or no price.
        /// </summary>
        public double QuickHedgeStake
        {
            get
            {
                double win = 0, lose = 0;
                foreach (var m in BetManager.Matches)
                {
                    int sign = m.Side == "BACK" ? 1 : -1;
                    win += sign * m.Size * (m.Price - 1);
                    lose -= sign * m.Size;
                }
                double stake = win > lose ? (BestLayPrice > 1 ? -(win - lose) / BestLayPrice : 0) : (BestBackPrice > 1 ? (lose - win) / BestBackPrice : 0);
                return Math.Round(stake, 2);
            }
        }
    }

    /// <summary>
    /// The runners of one market in display order, and the one selected.
    /// </summary>
    public class SelectionDisplayManager
    {
        public static readonly VoidEventWithParam<SelectionDisplayManager> DisplayChanged = new VoidEventWithParam<SelectionDisplayManager>();

        public readonly Market Market;

        public Selection Selected { get; set; }

        /// <summary>
        /// The market's runners that are not removed, by sort priority.
        /// </summary>
        public List<Selection> Selections { get; private set; }

        public SelectionDisplayManager(Market market)
        {
            Market = market;
            Selections = market.Selections.Where(s => s.Status != "REMOVED").ToList();
        }

        internal void Refresh()
        {
            Selections = Market.Selections.Where(s => s.Status != "REMOVED").ToList();
            if (Selected != null && !Selections.Contains(Selected))
                Selected = null;
            DisplayChanged.TriggerEvent(this);
        }
    }

    /// <summary>
    /// The account's orders and matches on one runner, as the last refresh reported them.
    /// </summary>
    public class BetManager
    {
        readonly Selection selection;
        internal List<RunnerOrder> Orders = new List<RunnerOrder>();
        internal List<RunnerMatch> Matches = new List<RunnerMatch>();

        public BetManager(Selection selection)
        {
            this.selection = selection;
        }

        /// <summary>
        /// The runner's unmatched bets on both sides, with the unmatched part of partly matched
        /// ones, and the bets sent but not yet seen in a refresh (under their PlaceBet's BetId).
        /// A new list each time.
        /// </summary>
        public List<Bet> UnmatchedBets
        {
            get
            {
                var bets = Orders.Where(o => o.SizeRemaining > 0).Select(o => new Bet(o.BetId, selection, o.Side == "BACK" ? BetTypeEnum.B : BetTypeEnum.L, o.Price, o.SizeRemaining, o.SizeMatched)).ToList();
                foreach (var p in selection.Market.liveBets)
                    if (p.Selection == selection && p.Pending && p.Error == null)
                        bets.Add(new Bet(p.BetId, selection, p.BetType, p.Price, p.Size, 0));
                return bets;
            }
        }

        /// <summary>
        /// Cancels the runner's unmatched bets, either side, at the price (at every price when
        /// allPrices). With includePending, bets still being placed at that price are cancelled
        /// as soon as the exchange has taken them.
        /// </summary>
        public void CancelBets(double price, bool allPrices, bool includePending)
        {
            var ids = Orders.Where(o => o.SizeRemaining > 0 && (allPrices || Math.Abs(o.Price - price) < 1e-6)).Select(o => o.BetId).ToList();
            if (includePending)
                foreach (var p in selection.Market.liveBets)
                    if (p.Selection == selection && p.Pending && (allPrices || Math.Abs(p.Price - price) < 1e-6))
                    {
                        if (p.Confirmed)
                            ids.Add(p.BetId);
                        else
                            p.CancelWhenPlaced = true;
                    }
            if (ids.Count > 0)
                selection.Market.Cancel(ids.Distinct());
        }
    }

    /// <summary>
    /// One unmatched bet: Size is the part still unmatched.
    /// </summary>
    public class Bet
    {
        public readonly string BetId;
        public readonly Selection Selection;
        public readonly BetTypeEnum BetType;
        public readonly double Price;
        public readonly double Size;
        public readonly double SizeMatched;

        public Bet(string betId, Selection selection, BetTypeEnum betType, double price, double size, double sizeMatched)
        {
            BetId = betId;
            Selection = selection;
            BetType = betType;
            Price = price;
            Size = size;
            SizeMatched = sizeMatched;
        }
    }

    /// <summary>
    /// One matched bet, or matched part, as a display line.
    /// </summary>
    public class BetDisplayLine
    {
        public class BDL_List : List<BetDisplayLine>
        {
            public readonly SelectionDisplayManager SelectionDisplayManager;

            public BDL_List(SelectionDisplayManager manager)
            {
                SelectionDisplayManager = manager;
            }
        }

        public readonly string BetId;
        public readonly Selection Selection;
        public readonly BetTypeEnum BetType;
        public readonly double Price;
        public readonly DateTime? MatchDate;
        public double Size { get; internal set; }

        public BetDisplayLine(string betId, Selection selection, BetTypeEnum betType, double price, double size, DateTime? matchDate)
        {
            BetId = betId;
            Selection = selection;
            BetType = betType;
            Price = price;
            Size = size;
            MatchDate = matchDate;
        }
    }

    public class PlaceBetToggleEventInfo
    {
        public readonly SelectionDisplayManager SelectionDisplayManager;
        public readonly Selection Selection;
        public readonly BetCategoryTypeEnum BetCategoryType;

        public PlaceBetToggleEventInfo(SelectionDisplayManager selectionDisplayManager, Selection selection, BetCategoryTypeEnum betCategoryType)
        {
            SelectionDisplayManager = selectionDisplayManager;
            Selection = selection;
            BetCategoryType = betCategoryType;
        }
    }
}
