/*
 * Tests the info bar's Market & API Status panel. Show adds a new four-runner market to the
 * exchange server, loads it with Market.Load and sets it on the panel. Dispose stops refresh for
 * those markets, restores the previous selection display manager, and removes the markets and
 * their orders from the server. The panel's labels are private fields read by reflection, and S
 * joins a label's text, fore colour and back colour with "|" so one string checks all three. Tests
 * drive the panel through its context menu, protected On* methods, APIErrorHandler, and static
 * flags such as refresh suspension and the call rate limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BetfairAPI.Betdaq.Proxy;
using BetfairAPI.TaskBase;
using ExchangeServer;
using FenleVio.Controls;
using FenleVio.CoreDataTypes;
using Xunit;
using static BetfairAPI.TaskBase.BetfairAPITask;
using static FenleVio.Controls.MarketStauusControl;
using Market = FenleVio.CoreDataTypes.Market;

namespace FenleVio.Tests.Status
{
    /// <summary>
    /// The main info bar's Market &amp; API Status panel, on markets of its own added to the stand-in.
    /// </summary>
    [Collection("Exchange")]
    public class StatusPanelTests : IDisposable
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        static Server Server => ExchangeFixture.Server;
        /// <summary>
        /// Shared across tests so each Show gets a new id: the third call makes "1.199900003".
        /// </summary>
        static int seq;
        readonly List<Market> shown = new List<Market>();
        readonly MarketStauusControl ctl;
        readonly ClockControlDisplayOptions opts;
        /// <summary>
        /// The panel's previous display manager, set back in Dispose.
        /// </summary>
        readonly SelectionDisplayManager before;

        public StatusPanelTests()
        {
            var main = ProgramFixture.Main;
            // Logs the account in again so the test has a current session.
            SportsGlobalTask<object>.Login("alice", "secret1", "app-key", "International", ProductExchange.Betfair);
            ctl = Ui.Run(() => ProgramFixture.Panel.MarketStauusControl);
            opts = ctl.DisplayOptions;
            before = Ui.Run(() => ProgramFixture.Panel.LayoutManager.SelectionDisplayManager);
        }

        public void Dispose()
        {
            // The chained assignment clears both the Betdaq blacklist flag and the refresh
            // suspension.
            RecursiveTask.SuspendRefresh.Value = BetdaqService.Instance.IsBlacklisted = false;
            BetdaqFlag.Value = ProductExchange.Betfair;
            Ui.Run(() =>
            {
                // Puts back the option values that tests change through the panel menu.
                opts.ErrorThreshold.Value = 1000;
                opts.ErrorDisplay.Value = ErrorDisplayEnum.This_Window;
                opts.ErrorMessageRetain.Value = 5;
                opts.ShowBook.Value = opts.ShowAPIInfo.Value = true;
                shown.ForEach(m => m.StopRefresh());
                ProgramFixture.Panel.SetMarket(before);
            });
            var ids = shown.Select(m => m.MarketId).ToList();
            lock (Server.Sync)
            {
                Server.Data.Markets.RemoveAll(m => ids.Contains(m.MarketId));
                Server.Orders.RemoveAll(o => ids.Contains(o.MarketId));
            }
        }

        /// <summary>
        /// Adds a market to the stand-in (best backs 3, 4, 6, 8, lays a tick above) and shows it.
        /// </summary>
        Market Show(string status = "OPEN", bool inPlay = false, double hoursToOff = 2, string eventId = "39990001")
        {
            // The start time is written as UTC ISO text; a negative hoursToOff puts it in the
            // past.
            var sm = new ExchangeServer.Market { MarketId = "1.1999" + (++seq).ToString("00000"), EventId = eventId, EventTypeId = "7", Status = status, InPlay = inPlay,
                MarketStartTime = DateTime.UtcNow.AddHours(hoursToOff).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") };
            // Best backs give a back book of 1/3 + 1/4 + 1/6 + 1/8 = 0.875, shown as 87.5%. The
            // lays give about 0.855, shown as 85.5%.
            double[] back = { 3, 4, 6, 8 }, lay = { 3.05, 4.1, 6.2, 8.2 };
            for (int i = 0; i < 4; i++)
                sm.Runners.Add(new Runner { SelectionId = 9001 + i, RunnerName = "R" + i, SortPriority = i,
                    AvailableToBack = { new PriceSize(back[i], 99), new PriceSize(back[i] - 0.5, 99) }, AvailableToLay = { new PriceSize(lay[i], 99), new PriceSize(lay[i] + 0.5, 99) } });
            lock (Server.Sync)
                Server.Data.Markets.Add(sm);
            var m = Ui.Run(() => Market.Load(sm.MarketId));
            shown.Add(m);
            Ui.Run(() => { m.StartRefresh(); ProgramFixture.Panel.SetMarket(m.selectionDisplayManager); });
            // Waits for the first status, then pumps so the panel has drawn it.
            Assert.True(Ui.WaitFor(() => m.Status != null));
            Ui.Pump(300);
            return m;
        }

        Label L(string name) => (Label)typeof(MarketStauusControl).GetField(name, Hidden).GetValue(ctl);
        string S(string name) => Ui.Run(() => L(name).Text + "|" + L(name).ForeColor.Name + "|" + L(name).BackColor.Name);
        static string P(string colour) => Options.Palette.Colour(colour).Name;
        static string Status(string text, string colour) => text + "|" + P("Market Status - " + colour + " Text") + "|" + P("Market Status - " + colour);
        /// <summary>
        /// Runs the panel's update directly, without waiting for a refresh.
        /// </summary>
        void Update() => Ui.Run(() => ctl.OnMarketDataUpdated(null));
        /// <summary>
        /// Calls a protected On* method by reflection, as a user click would.
        /// </summary>
        static void Fire(Control c, string on) => Ui.Run(() => typeof(Control).GetMethod(on, Hidden).Invoke(c, new object[] { EventArgs.Empty }));
        static void Error(string e) => Ui.Run(() => APIErrorHandler.TriggerEvent(e));

        /// <summary>
        /// Walks the context menu by item text down the given path and clicks the last item.
        /// </summary>
        void Menu(params string[] path) => Ui.Run(() =>
        {
            var items = ctl.ContextMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (var text in path)
                items = (item = items.OfType<ToolStripMenuItem>().First(i => i.Text == text)).DropDownItems;
            item.PerformClick();
        });

        [Fact]
        public void StatusFollowsTheMarketStatusFromTheExchange()
        {
            var m = Show();
            // Two hours before the off the label counts down from 01 or 02 hours, blue on the
            // control's back colour.
            Assert.Matches(@"^0[12]:\d\d:\d\d\|Blue\|" + P("Control Back Color"), S("StatusLabel"));
            Server.SetMarketStatus(m.MarketId, "SUSPENDED");
            Assert.True(Ui.WaitFor(() => S("StatusLabel") == Status("Suspended", "Suspended")));
        }

        [Fact]
        public void ActiveTextIsRedOnceTheStartHasPassed()
        {
            Show(hoursToOff: -0.5);
            // Half an hour after the start the countdown is negative and red.
            Assert.Matches(@"^-00:[23]\d:\d\d\|Red\|", S("StatusLabel"));
        }

        [Fact]
        public void InPlayMarketShowsInPlayColours()
        {
            Show(inPlay: true);
            Assert.Equal(Status("In-Play", "In Play"), S("StatusLabel"));
        }

        [Fact]
        public void ClosedMarketShowsClosedColoursBeforeTheBarLetsItGo()
        {
            string seen = null;
            // The probe reads the label during PricesChanged, before the bar drops the closed
            // market; afterwards the panel holds no market.
            VoidEventWithParam<Market>.DataChangedDelegate<Market> probe = mk => seen = S("StatusLabel");
            Market.PricesChanged.EventHandlers += probe;
            try { Show("CLOSED"); }
            finally { Market.PricesChanged.EventHandlers -= probe; }
            Assert.Equal(Status("Closed", "Closed"), seen);
            Assert.Null(Ui.Run(() => ctl.Market));
        }

        [Fact]
        public void DoubleClickOnStatusStopsAndRestartsTheCalls()
        {
            var m = Show();
            Fire(L("StatusLabel"), "OnDoubleClick");
            // Double-clicking suspends every refresh and shows Stopped, white on red.
            Assert.Equal("True Stopped|White|Red", RecursiveTask.SuspendRefresh.Value + " " + S("StatusLabel"));
            Server.SetPrices(m.MarketId, 9001, new[] { 2.0 }, new[] { 2.02 });
            Ui.Pump(1500);
            // While suspended, no calls are made and the book stays at 87.5%. After restart the
            // back book is 1/2 + 1/4 + 1/6 + 1/8 ≈ 1.042, shown as 104.2%.
            Assert.Equal("0 87.5%", API_Thread_Manager.LastSecondWeightedCalls + " " + L("BookBackLabel").Text);
            Fire(L("StatusLabel"), "OnDoubleClick");
            Assert.False(RecursiveTask.SuspendRefresh.Value);
            Assert.True(Ui.WaitFor(() => L("BookBackLabel").Text == "104.2%"));
            Assert.Matches(@"^0[12]:", S("StatusLabel"));
        }

        [Fact]
        public void BookShowsBackAndLayPercentagesFromTheBestPrices()
        {
            Show();
            Assert.Equal("87.5% 85.5%", Ui.Run(() => L("BookBackLabel").Text + " " + L("BookLayLabel").Text));
        }

        [Fact]
        public void ProfitLossFromTheAccountsBetsAndItsClickHedges()
        {
            var m = Show();
            // Backs 10 at 3.0 on R0, and the position shows -10.00 with a hand cursor. The click
            // hedges by laying 10 × 3.0 / 3.05 ≈ 9.84 at the best lay, which leaves -0.17 and the
            // default cursor.
            Ui.Run(() => Ladder.SubmitBet(3.0, 10, BetfairAPI.Betfair.Sports.Exchange.BetTypeEnum.B, false, false, false, m.Selections[0], BetfairAPIImplementations.PlaceBetSource.CONDITIONAL_BET));
            Assert.True(Ui.WaitFor(() => S("MktPositionLabel") == "-10.00|White|" + P("Negative Value Color")));
            Assert.Equal(Cursors.Hand, Ui.Run(() => L("MktPositionLabel").Cursor));
            Fire(L("MktPositionLabel"), "OnClick");
            Assert.True(Ui.WaitFor(() => L("MktPositionLabel").Text == "-0.17"));
            lock (Server.Sync)
                Assert.Single(Server.Orders, o => o.MarketId == m.MarketId && o.Side == "LAY" && o.Price == 3.05 && o.SizeMatched == 9.84);
            Assert.Equal(Cursors.Default, Ui.Run(() => L("MktPositionLabel").Cursor));
        }

        [Fact]
        public void RpsShowsTheCallsOfTheLastSecondAndDelayTheLastTaskTime()
        {
            Show();
            int a = 0, b = 0, rps = 0;
            // The call count is read just before and after the update, and the label must fall
            // between them give or take one, since the count moves.
            Ui.Run(() => { a = API_Thread_Manager.LastSecondWeightedCalls; ctl.OnMarketDataUpdated(null); rps = int.Parse(L("RPSLabel").Text); b = API_Thread_Manager.LastSecondWeightedCalls; });
            Assert.True(a > 0);
            Assert.InRange(rps, Math.Min(a, b) - 1, Math.Max(a, b) + 1);
            // Suspending refresh lets the last task finish; the delay label then shows its time on
            // LightGreen.
            RecursiveTask.SuspendRefresh.Value = true;
            Ui.Pump(600);
            Update();
            Assert.True(HistoryQueue.LastCompletedTaskTime > 0);
            Assert.Equal(HistoryQueue.LastCompletedTaskTime + "|Black|LightGreen", S("APIDelayLabel"));
        }

        [Fact]
        public void CallsHeldBackByTheRateLimitShowTheirCountAndTheOldestInSalmon()
        {
            Show();
            Menu("API Error Threshold", "500");
            Assert.Equal(500, opts.ErrorThreshold.Value);
            // A limit of 0 stops every call, so calls queue. The label shows "count -- age" in
            // LightSalmon once the oldest has waited past the 500 threshold, and turns LightGreen
            // again after the limit goes back to 20.
            API_Thread_Manager.MaxWeightedCallsPerSecond = 0;
            try
            {
                Assert.True(Ui.WaitFor(() => S("APIDelayLabel").EndsWith("LightSalmon")));
                var n = Regex.Match(S("APIDelayLabel"), @"^(\d+) -- (\d+)\|").Groups;
                Assert.True(int.Parse(n[1].Value) >= 1 && int.Parse(n[2].Value) > 500);
            }
            finally { API_Thread_Manager.MaxWeightedCallsPerSecond = 20; }
            Assert.True(Ui.WaitFor(() => S("APIDelayLabel").EndsWith("LightGreen")));
        }

        [Fact]
        public void BlacklistedBetdaqAccountShowsBlackWithTheTimeLeft()
        {
            Show();
            BetdaqService.Instance.IsBlacklisted = true;
            // With an hour of blacklist left, the label shows the time left, 00:59:xx, white on
            // black; with no end time it reads Blacklisted.
            BetdaqService.Instance.BlacklistedUntil = DateTime.Now.AddHours(1);
            BetdaqFlag.Value = ProductExchange.Betdaq;
            Update();
            Assert.Matches(@"^00:59:[0-5]\d\|White\|Black$", S("APIDelayLabel"));
            Assert.EndsWith("|White|Black", S("RPSLabel"));
            BetdaqService.Instance.BlacklistedUntil = DateTime.MinValue;
            Update();
            Assert.Equal("Blacklisted|White|Black", S("APIDelayLabel"));
        }

        void Retain1()
        {
            Show();
            Menu("Retain error messages for..", "1 sec");
            Assert.Equal(1, opts.ErrorMessageRetain.Value);
            // Waits longer than the new one-second retain time before the test raises its error.
            Ui.Pump(1200);
        }

        [Fact]
        public void ApiErrorShowsInThePanelForTheRetainTimeThenClears()
        {
            Retain1();
            int height = Ui.Run(() => ctl.Height);
            // Underscores become spaces and the trailing " -- " is dropped. The error row makes
            // the control 32 taller, and both revert within 2.5 s.
            Error("MARKET_NOT_OPEN_FOR_BETTING -- ");
            Assert.Equal("MARKET NOT OPEN FOR BETTING|White|Red", S("LastErrorLabel"));
            Assert.True(Ui.Run(() => L("LastErrorLabel").Visible && ctl.Height == height + 32));
            Assert.True(Ui.WaitFor(() => L("LastErrorLabel").Text == "" && !L("LastErrorLabel").Visible && ctl.Height == height, 2500));
        }

        [Fact]
        public void ErrorsInsideTheRetainTimeAreDropped()
        {
            Retain1();
            Error("INSUFFICIENT_FUNDS");
            // The second error comes within the retain second and is dropped, so the first stays
            // shown.
            Error("INVALID_ODDS");
            Assert.StartsWith("INSUFFICIENT FUNDS|", S("LastErrorLabel"));
        }

        [Fact]
        public void ApiErrorInMessageBoxModeOpensAnErrorBox()
        {
            Retain1();
            Menu("Bet Error Display", "Message Boxes");
            Assert.Equal(ErrorDisplayEnum.Message_Boxes, opts.ErrorDisplay.Value);
            // In message box mode the error becomes one dialog, and the panel's error row stays
            // hidden.
            Assert.Equal("Error|INVALID BET SIZE|OK", Assert.Single(Ui.AnswerDialogs(() => APIErrorHandler.TriggerEvent("INVALID_BET_SIZE"))));
            Assert.False(Ui.Run(() => L("LastErrorLabel").Visible));
        }

        [Fact]
        public void VideoListIsFetchedOnceAMinuteAndAClipShowsTheTvIcon()
        {
            var last = typeof(MarketStauusControl).GetField("lastUpdateTime", Hidden);
            // Waits out the last seconds of a minute so the steps below don't cross into the next
            // one.
            while (DateTime.Now.Second > 55)
                Thread.Sleep(500);
            // clips is the panel's static video list, locked while cleared. Setting lastUpdateTime
            // to now means no fetch within 800 ms; moving it a minute back triggers a fetch of
            // every video on the server.
            Ui.Run(() => { lock (clips) clips.Clear(); last.SetValue(ctl, DateTime.Now); });
            Ui.Pump(800);
            Assert.Empty(clips);
            Ui.Run(() => last.SetValue(ctl, DateTime.Now.AddMinutes(-1)));
            Assert.True(Ui.WaitFor(() => clips.Count == Server.Data.Videos.Count));
            Assert.Contains(clips, c => c.exchangeId + c.marketId + c.marketEventId + c.providerId == "1100000001300000011");
            // This event has a clip, so the TV icon shows. Clicking it opens the floating video
            // form, unhidden, on the clip's market; finally hides it again.
            Show(eventId: "30000001");
            Assert.True(Ui.Run(() => L("pictureBox1").Visible));
            var video = Ui.Run(() => ProgramFixture.Panel.FloatingVideoForm);
            try
            {
                Fire(L("pictureBox1"), "OnClick");
                Assert.Equal("1.100000001 False", Ui.Run(() => video.marketEventId + " " + video.DisplayOptions.HideMe.Value.Value));
            }
            finally { Ui.Run(() => video.DisplayOptions.HideMe.Value = true); }
        }

        [Fact]
        public void MarketWithoutAClipShowsNoTvIcon()
        {
            // Waits for the fetched list so the missing icon comes from this event having no clip,
            // not from an empty list.
            Assert.True(Ui.WaitFor(() => clips.Count > 0));
            Show(eventId: "39990009");
            Assert.False(Ui.Run(() => L("pictureBox1").Visible));
        }

        [Fact]
        public void ClickOnRpsOrDelayOpensTheHelpWindowOnCharges()
        {
            var handlers = frmLogin.OpenHelpFile.EventHandlers;
            // With the handlers emptied, only the new login form receives the help event; the
            // saved list is restored before disposal.
            frmLogin.OpenHelpFile.EventHandlers = null;
            var login = Ui.Run(() => new frmLogin());
            Func<string, object> pick = n => ((ComboBox)typeof(frmLogin).GetField(n, Hidden).GetValue(login)).SelectedItem;
            try
            {
                // Both labels must open the help window on Betfair Links and Charges; it is hidden
                // again between them.
                foreach (var label in new[] { "RPSLabel", "APIDelayLabel" })
                {
                    Fire(L(label), "OnClick");
                    Assert.Equal("True Betfair Links Charges", Ui.Run(() => login.Visible + " " + pick("CategorySelector") + " " + pick("LinkSelector")));
                    Ui.Run(() => login.Visible = false);
                }
            }
            finally
            {
                frmLogin.OpenHelpFile.EventHandlers = handlers;
                Ui.Run(login.Dispose);
            }
        }

        [Fact]
        public void PanelMenuSetsRefreshBookAndApiInfo()
        {
            Show();
            int full = Ui.Run(() => ctl.Height);
            // API Refresh toggles the suspension. Show Book then hides its row, shrinking the
            // control by 25, and Show API Info hides another 20.
            Menu("API Refresh");
            Assert.StartsWith("True Stopped|", RecursiveTask.SuspendRefresh.Value + " " + S("StatusLabel"));
            Menu("API Refresh");
            Assert.False(RecursiveTask.SuspendRefresh.Value);
            Menu("Show Book");
            Assert.Equal(full - 25, Ui.Run(() => ctl.Height));
            Menu("Show API Info");
            Assert.Equal(full - 45, Ui.Run(() => ctl.Height));
            Assert.False(opts.ShowBook.Value || opts.ShowAPIInfo.Value || Ui.Run(() => L("BookBackLabel").Parent.Visible || L("RPSLabel").Parent.Visible));
        }
    }
}
