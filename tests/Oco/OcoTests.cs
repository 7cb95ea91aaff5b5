/*
 * Exercises one-cancels-other orders end to end. Each test fills the OcoControl found in the
 * panel's OcoInfoControl, presses Bet and watches the orders that reach the exchange server. The
 * constructor logs in, records how many orders exist so only newer ones count, collects
 * RemoveOcoEntity events in ended, and shows a default market. Bob sends counter orders through
 * the server's JSON-RPC handler to match the OCO legs, and SetPrices moves the book to reach the
 * stop. Checks wait with Ui.WaitFor because the program reacts on its own refresh cycle. Dispose
 * cancels every open order, restores the prices and cancels any stop left pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using FenleVio.Controls;
using FenleVio.Controls.OCO;
using FenleVio.Controls.PendingBets.StopEntry;
using FenleVio.CoreDataTypes;
using Xunit;
using BetTypeEnum = BetfairAPI.Betfair.Sports.Exchange.BetTypeEnum;
using Order = ExchangeServer.Order;
using PriceSize = ExchangeServer.PriceSize;

namespace FenleVio.Tests.Oco
{
    /// <summary>
    /// OCO orders through the OcoInfoControl that MainInfoPanel creates, on the stand-in: alice
    /// fills the panel and presses Bet; bob takes the other side of her resting bets.
    /// </summary>
    [Collection("Exchange")]
    public class OcoTests : IDisposable
    {
        static ExchangeServer.Server Server => ExchangeFixture.Server;

        readonly MainInfoPanel panel;
        readonly OcoControl control;
        /// <summary>
        /// Each OcoEntity that reports its removal is added here; AssertEnded expects exactly one
        /// per test.
        /// </summary>
        readonly List<OcoEntity> ended = new List<OcoEntity>();
        /// <summary>
        /// Orders below this index belong to earlier tests and are skipped by Alice.
        /// </summary>
        readonly int firstOrder;
        bool rolledUp;
        string marketId;
        long runner;
        /// <summary>
        /// The runner's book as Show found it, which Dispose puts back after tests move prices.
        /// </summary>
        List<PriceSize> back, lay;

        public OcoTests()
        {
            var main = ProgramFixture.Main;
            ProgramFixture.LogIn();
            panel = ProgramFixture.Panel;
            // Server.Sync guards the server's shared lists, here and in every later read.
            lock (Server.Sync)
                firstOrder = Server.Orders.Count;
            control = Ui.Run(() =>
            {
                OcoEntity.RemoveOcoEntity.EventHandlers += ended.Add;
                rolledUp = panel.OcoInfoControl.RolledUp;
                // Single fails unless the info control holds exactly one OcoControl.
                return Ui.All(panel.OcoInfoControl).OfType<OcoControl>().Single();
            });
            Show("1.100000001", 1001, "Red Rum");
        }

        // Shows the market as the program does, with the OCO panel unrolled.
        void Show(string id, long selectionId, string name)
        {
            marketId = id;
            runner = selectionId;
            // Price levels are copied into new PriceSize objects under the lock, so later price
            // changes on the server leave the saved book as it was.
            var r = Server.FindMarket(id).Runners.First(x => x.SelectionId == selectionId);
            lock (Server.Sync)
            {
                back = r.AvailableToBack.Select(p => new PriceSize(p.Price, p.Size)).ToList();
                lay = r.AvailableToLay.Select(p => new PriceSize(p.Price, p.Size)).ToList();
            }
            Ui.Run(() =>
            {
                var m = Market.Load(id);
                m.StartRefresh();
                panel.SetMarket(m.selectionDisplayManager);
                // The OCO panel is unrolled for the test; Dispose rolls it back to the saved
                // state.
                panel.OcoInfoControl.RolledUp = false;
                panel.Refresh();
            });
            // The market is ready once it is OPEN and the runner is in the first combo, the list
            // Bet selects from.
            Assert.True(Ui.WaitFor(() => panel.OcoInfoControl.Market.Status == "OPEN" && control.Controls.OfType<ComboBox>().First().Items.Contains(name)));
        }

        public void Dispose()
        {
            // Cancelling every remaining size means no order still rests when the next test
            // starts.
            lock (Server.Sync)
                foreach (var o in Server.Orders.Where(o => o.SizeRemaining > 0))
                    o.SizeCancelled += o.SizeRemaining;
            Server.SetPrices(marketId, runner, back, lay);
            Ui.Pump(600);
            Ui.Run(() =>
            {
                // A stop left by a failed test would fire in the next one.
                foreach (ConditionalBet stop in PendingList().Items)
                    stop.CancelBet();
                OcoEntity.ConditionalBetPlaced.TriggerEvent();
                OcoEntity.RemoveOcoEntity.EventHandlers -= ended.Add;
                panel.OcoInfoControl.RolledUp = rolledUp;
            });
        }

        // Fills the OCO panel as a user would and presses its Bet button.
        void Bet(bool backing, double entry, double stake, double exit, double stop, int ticks = 2, string name = "Red Rum")
        {
            Ui.Run(() =>
            {
                // Controls are found by type and position. The combos are runner, staking type and
                // tick offset; the first check box chooses back or lay; the up-downs hold entry,
                // exit and stop prices in that order.
                var c = control.Controls;
                var combos = c.OfType<ComboBox>().ToList();
                var prices = c.OfType<NumericUpDown>().ToList();
                // A name the market lacks is added first so it can still be selected, as
                // NoRunnerOfThatNamePlacesNothing needs.
                if (!combos[0].Items.Contains(name))
                    combos[0].Items.Add(name);
                combos[0].SelectedItem = name;
                combos[1].SelectedItem = FenleVio.Options.StakingTypeEnum.Stake;
                // By the tests' numbers, ticks is how far past the stop price the stop bet goes:
                // two ticks above 3.5 gives 3.6.
                combos[2].SelectedIndex = ticks;
                c.OfType<CheckBox>().First().Checked = backing;
                c.OfType<CheckBox>().Last().Checked = true;
                prices[0].Value = (decimal)entry;
                prices[1].Value = (decimal)exit;
                prices[2].Value = (decimal)stop;
                c.OfType<StakeControl>().Single().Text = FormattableString.Invariant($"{stake}");
                c.OfType<Button>().Single().PerformClick();
            });
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a null side returns all of the user's new
        /// orders on the runner. Otherwise only those at that side and price are returned.
        /// </summary>
        List<Order> Alice(string side = null, double price = 0)
        {
            lock (Server.Sync)
                return Server.Orders.Skip(firstOrder).Where(o => o.User == "alice" && o.SelectionId == runner && (side == null || o.Side == side && o.Price == price)).ToList();
        }

        Order Placed(string side, double price)
        {
            // Waits until exactly one such order exists, then returns it.
            Assert.True(Ui.WaitFor(() => Alice(side, price).Count == 1));
            return Alice(side, price).Single();
        }

        BetManager Bets()
        {
            return Ui.Run(() => panel.OcoInfoControl.Market.Selections.First(s => s.SelectionKey.SelectionId == runner).BetManager);
        }

        // Waits until the program lists the order among the unmatched bets, then a few refreshes.
        void Seen(Order order, double matched = 0)
        {
            var bets = Bets();
            // Waits until the program's own unmatched bets list this order with the given matched
            // size, then lets a few refreshes run.
            Assert.True(Ui.WaitFor(() => bets.UnmatchedBets.Any(b => b.BetId == order.BetId && b.SizeMatched == matched)));
            Ui.Pump(600);
        }

        ListBox PendingList()
        {
            return Ui.All(panel.PendingBetsControl).OfType<ListBox>().Single();
        }

        List<ConditionalBet> Pending()
        {
            return Ui.Run(() => PendingList().Items.Cast<ConditionalBet>().ToList());
        }

        ConditionalBet Stop()
        {
            Assert.True(Ui.WaitFor(() => Pending().Count == 1));
            return Pending().Single();
        }

        // Bob (or another user) places an order at the stand-in, on alice's runner.
        void Bob(string side, double price, double size, string user = "bob")
        {
            // Each call opens a new session for the named user, so this also places orders for
            // alice outside the OCO.
            var headers = new NameValueCollection { { "X-Authentication", Server.CreateSession("Betfair", user) }, { "X-Application", "app-key" } };
            // Doubled braces are literal braces of the JSON body, and the invariant format keeps
            // price and size with a decimal point.
            var body = FormattableString.Invariant($"{{'method':'SportsAPING/v1.0/placeOrders','params':{{'marketId':'{marketId}','instructions':[{{'selectionId':{runner},'side':'{side}','limitOrder':{{'size':{size},'price':{price}}}}}]}}}}");
            Assert.Contains("\"SUCCESS\"", Server.Handle("POST", "/api.betfair.com/exchange/betting/json-rpc/v1", headers, Encoding.UTF8.GetBytes(body)).Text);
        }

        // The order ended: the stop gone from the pending list, the exit's rest cancelled.
        void AssertEnded(Order exit)
        {
            // An ended order means one removal event and an empty pending list; when an exit is
            // given, its unmatched rest must also reach zero.
            Assert.True(Ui.WaitFor(() => ended.Count == 1 && Pending().Count == 0));
            if (exit != null)
                Assert.True(Ui.WaitFor(() => exit.SizeRemaining == 0));
        }

        [Fact]
        public void BackEntryMatchedPlacesTheExitLayAndTheStop()
        {
            // Back 10 at 3.0, exit 2.5, stop 3.5. The exit lay keeps the payout, 10 × 3.0 / 2.5 =
            // 12. The stop lays 30 / 3.5 ≈ 8.571, triggered at 3.5 and placed two ticks higher at
            // 3.6.
            Bet(true, 3.0, 10, 2.5, 3.5);

            Assert.Equal(10, Placed("BACK", 3.0).SizeMatched);
            Assert.Equal(12, Placed("LAY", 2.5).Size);
            var stop = Stop();
            Assert.Equal(BetTypeEnum.L, stop.BetType);
            Assert.Equal(3.5, stop.Price);
            Assert.Equal(3.6, stop.ThenPrice);
            Assert.Equal(30 / 3.5, stop.Amount, 6);
            Assert.Empty(ended);
        }

        [Fact]
        public void ExitPartlyMatchedResizesTheStopToTheRest()
        {
            Bet(true, 3.0, 10, 2.5, 3.5);
            var exit = Placed("LAY", 2.5);
            var stop = Stop();

            // Bob backs 5 at 2.5, matching 5 of the exit's 12; the stop is resized to the 7 left,
            // 7 × 2.5 / 3.5 = 5.
            Bob("BACK", 2.5, 5);

            Assert.True(Ui.WaitFor(() => Math.Abs(stop.Amount - 7 * 2.5 / 3.5) < 1e-6));
            Assert.False(stop.Expired);
            Assert.Empty(ended);
            // The resized stop closes the rest when the price reaches it.
            Server.SetPrices(marketId, runner, new[] { 3.45 }, new[] { 3.5, 3.6 });
            Assert.Equal(5, Placed("LAY", 3.6).Size);
            AssertEnded(exit);
        }

        [Fact]
        public void ExitFullyMatchedEndsTheOrderAndCancelsTheStop()
        {
            Bet(true, 3.0, 10, 2.5, 3.5);
            Placed("LAY", 2.5);
            var stop = Stop();

            // Bob takes all 12, so the exit is fully matched and the stop expires without placing
            // a bet.
            Bob("BACK", 2.5, 12);

            AssertEnded(null);
            Assert.True(stop.Expired);
            Assert.Null(stop.PlacedBet);
        }

        [Fact]
        public void PriceAtTheStopPlacesTheStopBetAndCancelsOnlyTheExit()
        {
            Bet(true, 3.0, 10, 2.5, 3.5);
            var exit = Placed("LAY", 2.5);
            Stop();
            // Alice's own lay at the exit price, apart from the order.
            Bob("LAY", 2.5, 4, "alice");
            var own = Alice("LAY", 2.5).Last();
            Seen(own);

            Server.SetPrices(marketId, runner, new[] { 3.45 }, new[] { 3.5, 3.55, 3.6 });

            // The stop lays 30 / 3.5, rounded to 8.57, at 3.6. Only the OCO's exit is cancelled,
            // so the separate lay keeps its 4.
            Assert.Equal(8.57, Placed("LAY", 3.6).SizeMatched);
            AssertEnded(exit);
            Ui.Pump(600);
            Assert.Equal(4, own.SizeRemaining);
        }

        [Fact]
        public void EntryLapsedAtTheTurnInPlayEndsTheOrder()
        {
            Bet(true, 5.0, 10, 4.0, 6.0);
            Placed("BACK", 5.0);
            try
            {
                // Going in-play lapses the unmatched entry, so Alice ends with only that one
                // order.
                Server.SetInPlay(marketId, true);
                AssertEnded(null);
            }
            finally
            {
                Server.SetInPlay(marketId, false);
            }
            Assert.Single(Alice());
        }

        [Fact]
        public void EntryCancelledByTheUserEndsTheOrder()
        {
            Bet(true, 5.0, 10, 4.0, 6.0);
            var entry = Placed("BACK", 5.0);

            var bets = Bets();
            // Cancels through the program's own bet manager at the entry price 5.0.
            Ui.Run(() => bets.CancelBets(5.0, false, true));

            AssertEnded(entry);
            Assert.Single(Alice());
        }

        [Fact]
        public void MarketClosingEndsTheOrderWithItsStop()
        {
            Show("1.100000002", 2001, "Arsenal");
            var navigator = panel.NavigatorControl.DisplayOptions;
            // The navigator's HideMe and RolledUp are saved here and put back after the market is
            // closed and reopened.
            var hidden = navigator.HideMe.Value;
            var rolled = navigator.RolledUp.Value;
            Bet(true, 2.5, 10, 2.2, 2.8, 1, "Arsenal");
            var exit = Placed("LAY", 2.2);
            var stop = Stop();
            try
            {
                Server.SetMarketStatus(marketId, "CLOSED");
                AssertEnded(exit);
            }
            finally
            {
                Server.SetMarketStatus(marketId, "OPEN");
                Ui.Run(() => { navigator.HideMe.Value = hidden; navigator.RolledUp.Value = rolled; });
            }
            Assert.True(stop.Expired);
        }

        [Fact]
        public void NoRunnerOfThatNamePlacesNothing()
        {
            // A runner the market lacks places no order and leaves no stop.
            Bet(true, 3.0, 10, 2.5, 3.5, 2, "No Such Horse");

            Ui.Pump(1000);
            Assert.Empty(Alice());
            Assert.Empty(Pending());
        }

        [Fact]
        public void LayEntryMirrorsWithABackExitAndAStopBelow()
        {
            // Lay 10 at 3.05 puts the exit back at 3.5 sized 30.5 / 3.5 ≈ 8.71. The stop backs
            // 30.5 / 2.6 ≈ 11.73, triggered at 2.6 and placed two ticks lower at 2.56.
            Bet(false, 3.05, 10, 3.5, 2.6);

            Assert.Equal(10, Placed("LAY", 3.05).SizeMatched);
            var exit = Placed("BACK", 3.5);
            Assert.Equal(8.71, exit.Size);
            var stop = Stop();
            Assert.Equal(BetTypeEnum.B, stop.BetType);
            Assert.Equal(2.56, stop.ThenPrice);
            Assert.Equal(30.5 / 2.6, stop.Amount, 6);

            Server.SetPrices(marketId, runner, new[] { 2.6, 2.58, 2.56 }, new[] { 2.62 });

            Assert.Equal(11.73, Placed("BACK", 2.56).SizeMatched);
            AssertEnded(exit);
        }

        [Fact]
        public void EntryPartlyMatchedWaitsForTheRestThenPlacesTheExitAndTheStop()
        {
            // Only 4 is offered at 3.0, so the entry of 10 matches 4 and rests with 6. Exit and
            // stop come only after Bob lays the other 6.
            Server.SetPrices(marketId, runner, new[] { new PriceSize(3.0, 4) }, lay);
            Bet(true, 3.0, 10, 2.5, 3.5);
            var entry = Placed("BACK", 3.0);
            Seen(entry, 4);

            Assert.Empty(ended);
            Assert.Single(Alice());

            Bob("LAY", 3.0, 6);

            Assert.Equal(12, Placed("LAY", 2.5).Size);
            Assert.Equal(30 / 3.5, Stop().Amount, 6);
            Assert.Empty(ended);
        }

        [Fact]
        public void EntryRefusedByTheExchangeEndsTheOrder()
        {
            // A stake of 1, which the exchange refuses, ends the order with no exit or stop.
            Bet(true, 3.0, 1, 2.5, 3.5);

            AssertEnded(null);
        }

        [Fact]
        public void StopCancelledFromThePendingListEndsTheOrder()
        {
            Bet(true, 3.0, 10, 2.5, 3.5);
            var exit = Placed("LAY", 2.5);
            var stop = Stop();
            Seen(exit);

            Ui.Run(() =>
            {
                PendingList().SelectedItem = stop;
                // OnDoubleClick is protected, so it is invoked by reflection on the pending list
                // with the stop selected, as a user cancels it.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(PendingList(), new object[] { EventArgs.Empty });
            });

            AssertEnded(exit);
        }
    }
}
