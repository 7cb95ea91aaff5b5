/*
 * Defines a two-way price condition, a conditional bet that watches market price events and
 * submits a real bet once its condition holds, and a panel that lists the armed bets. Each bet
 * subscribes to the static Market.PricesChanged and Market.MarketClosed events, then checks the
 * condition once at construction. A caller hands a bet to the panel through
 * AddConditionalBetNoRefresh and then raises OcoEntity.ConditionalBetPlaced, which refreshes the
 * panel. On each refresh the panel drops expired bets before drawing. Double-clicking an entry
 * cancels that bet, raises ConditionalBetCancelled and refreshes the panel again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Controls.PendingBets.StopEntry;
using BetTypeEnum = BetfairAPI.Betfair.Sports.Exchange.BetTypeEnum;

namespace FenleVio.Controls.PendingBets
{
    /// <summary>
    /// These values choose the direction in which the watched price is compared against the trigger
    /// price; both comparisons include equality.
    /// </summary>
    public enum PendingBetTypeEnum
    {
        GREATER_THAN_OR_EQUAL_CONDITION,
        LESS_THAN_OR_EQUAL_CONDITION
    }
}

namespace FenleVio.Controls.PendingBets.StopEntry
{
    /// <summary>
    /// A bet held back until its runner's price meets the condition against the trigger price:
    /// the best back price for a back, the best lay price for a lay. It then places Amount at the
    /// then price through Ladder.SubmitBet and expires. The then price already holds any tick
    /// offset, so tickOffset, tickWindow, completePosition and verticallyFlip move nothing.
    /// </summary>
    public class ConditionalBet
    {
        /// <summary>
        /// The panel raises this with the cancelled bet after a double-click cancel.
        /// </summary>
        public static readonly VoidEventWithParam<ConditionalBet> ConditionalBetCancelled = new VoidEventWithParam<ConditionalBet>();

        /// <summary>
        /// This counter is shared by all bets, so local ids run C1, C2 and so on in creation order.
        /// </summary>
        static int localIds;
        readonly string localId = "C" + (++localIds);
        readonly PendingBetTypeEnum condition;
        readonly bool persist, hedging;

        /// <summary>
        /// ThenPrice is the price the bet is submitted at, as opposed to the trigger Price.
        /// </summary>
        public readonly double ThenPrice;
        public readonly BetTypeEnum BetType;

        public Selection Selection { get; private set; }

        /// <summary>
        /// The trigger price.
        /// </summary>
        public double Price { get; private set; }

        public double Amount { get; set; }

        public bool Expired { get; private set; }

        /// <summary>
        /// The bet placed when the condition was met; null before.
        /// </summary>
        public BetfairAPIImplementations.PlaceBet PlacedBet { get; private set; }

        public ConditionalBet(int tickOffset, int tickWindow, PendingBetTypeEnum condition, bool completePosition, bool verticallyFlip, double triggerPrice, double thenPrice,
            double amount, BetTypeEnum betType, bool persist, bool hedging, Selection selection)
        {
            this.condition = condition;
            this.persist = persist;
            this.hedging = hedging;
            Price = triggerPrice;
            ThenPrice = thenPrice;
            Amount = amount;
            BetType = betType;
            Selection = selection;
            // The subscriptions cover every market, so the handlers filter on Selection.Market
            // themselves.
            Market.PricesChanged.EventHandlers += OnPricesChanged;
            Market.MarketClosed.EventHandlers += OnMarketClosed;
            // The condition is checked at once. If it already holds, the bet is submitted and
            // expired before the constructor returns.
            OnPricesChanged(selection.Market);
        }

        /// <summary>
        /// A unique local id until the bet is placed, then the placed bet's id.
        /// </summary>
        public string BetId
        {
            get { return PlacedBet != null ? PlacedBet.BetId : localId; }
        }

        public string Description
        {
            get
            {
                // For example, a back of 10 at 3.5 triggered at 3.6 reads "Name: Back 10.00 @ 3.50
                // if >= 3.60". The panel also compares these strings to decide whether to rebuild
                // its list.
                return Selection.DisplayName + ": " + (BetType == BetTypeEnum.B ? "Back " : "Lay ") + Amount.ToString("0.00") + " @ " + ThenPrice.ToString("0.00")
                    + (condition == PendingBetTypeEnum.GREATER_THAN_OR_EQUAL_CONDITION ? " if >= " : " if <= ") + Price.ToString("0.00");
            }
        }

        void OnPricesChanged(Market market)
        {
            // Events for other markets, and every event after expiry, are ignored.
            if (Expired || market != Selection.Market)
                return;
            // A back watches the best back price and a lay watches the best lay price.
            double price = BetType == BetTypeEnum.B ? Selection.BestBackPrice : Selection.BestLayPrice;
            // A price of 1 or less never triggers, so a zero price cannot satisfy a "<="
            // condition.
            if (price <= 1)
                return;
            // For example, with "<=" and a trigger of 2.0, a best lay price falling to 1.98 fires
            // the bet.
            if (condition == PendingBetTypeEnum.GREATER_THAN_OR_EQUAL_CONDITION ? price >= Price : price <= Price)
            {
                // Expiry happens before submission, so any price event raised during SubmitBet
                // returns early and the bet fires at most once.
                Expire();
                PlacedBet = Ladder.SubmitBet(ThenPrice, Amount, BetType, persist, false, hedging, Selection, BetfairAPIImplementations.PlaceBetSource.CONDITIONAL_BET);
            }
        }

        void OnMarketClosed(Market market)
        {
            // Closing the bet's market disarms it without placing anything.
            if (market == Selection.Market)
                Expire();
        }

        void Expire()
        {
            // Unsubscribing from the static events means those events no longer call back into
            // this bet.
            Expired = true;
            Market.PricesChanged.EventHandlers -= OnPricesChanged;
            Market.MarketClosed.EventHandlers -= OnMarketClosed;
        }

        /// <summary>
        /// Disarms the bet; it never fires afterwards.
        /// </summary>
        public void CancelBet()
        {
            // A bet that has already expired is left as it is.
            if (!Expired)
                Expire();
        }
    }
}

namespace FenleVio.Controls.PendingBets.PendingBetsControlObjects
{
    /// <summary>
    /// Lists the conditional bets still armed; a double click cancels one.
    /// </summary>
    public class PendingBetsControl : MainInfoPanel.InfoControl
    {
        public class PendingBetsDisplayOptions : MainInfoPanel.InfoControl.InfoControlDisplayOptions
        {
            protected override FloatingForm.FloatingControlOptions NewObjectOptions()
            {
                return new PendingBetsDisplayOptions();
            }
        }

        /// <summary>
        /// This list holds every bet handed in, including expired ones until the next SetData
        /// removes them.
        /// </summary>
        readonly List<ConditionalBet> bets = new List<ConditionalBet>();
        /// <summary>
        /// These are the descriptions last drawn, kept so SetData can skip rebuilding the ListBox
        /// when nothing changed.
        /// </summary>
        List<string> shown = new List<string>();
        readonly ListBox list = new ListBox() { Dock = DockStyle.Fill, IntegralHeight = false, BorderStyle = BorderStyle.None };

        public PendingBetsControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            Name = HeaderMainText;
            // The count shows zero until the first SetData.
            Header.ItemCount = 0;
            list.DoubleClick += OnListDoubleClick;
            Controls.Add(list);
            // Both subscriptions are to static events. Every conditional bet that gets placed
            // triggers a refresh of this panel.
            FenleVio.Controls.OCO.OcoEntity.ConditionalBetPlaced.EventHandlers += Refresh;
            Market.PricesChanged.EventHandlers += OnMarketDataUpdated;
        }

        public override string HeaderMainText
        {
            get { return "Pending Bets"; }
        }

        public override string HelpFile
        {
            get { return "Pending Bets"; }
        }

        protected override MainInfoPanel.InfoControl.InfoControlDisplayOptions NewOptions
        {
            get { return new PendingBetsDisplayOptions(); }
        }

        /// <summary>
        /// Adds the bet to the list without redrawing; the caller raises
        /// OcoEntity.ConditionalBetPlaced afterwards.
        /// </summary>
        public void AddConditionalBetNoRefresh(ConditionalBet bet)
        {
            bets.Add(bet);
        }

        void OnListDoubleClick(object sender, EventArgs e)
        {
            // The list items are the bets themselves; the item is null when nothing is selected.
            var bet = list.SelectedItem as ConditionalBet;
            if (bet == null)
                return;
            bet.CancelBet();
            ConditionalBet.ConditionalBetCancelled.TriggerEvent(bet);
            // This refresh lets SetData remove the bet that was just cancelled and expired.
            Refresh();
        }

        protected override void SetData()
        {
            // Bets that fired, were cancelled or whose market closed are removed before counting
            // and drawing.
            bets.RemoveAll(b => b.Expired);
            var lines = bets.Select(b => b.Description).ToList();
            if (!lines.SequenceEqual(shown))
            {
                shown = lines;
                // Each item displays its Description property.
                list.DisplayMember = "Description";
                list.Items.Clear();
                list.Items.AddRange(bets.ToArray());
            }
            // The header count is updated on every refresh, even when the list is not rebuilt.
            Header.ItemCount = bets.Count;
        }

        protected override void SetColors()
        {
            list.BackColor = Options.Palette.Colour("Control Back Color");
        }

        protected override void DoLayout()
        {
            // The panel is at least one row high even with no bets. With 3 bets, an item height of
            // 13 and no padding, the height is 41.
            Height = Math.Max(1, bets.Count) * list.ItemHeight + Padding.Top + Padding.Bottom + 2;
        }
    }
}
