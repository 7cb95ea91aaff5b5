/*
 * Exercises the main info bar of the running program against a local exchange server fixture. The
 * constructor logs the fixture account in before each test; most tests then load a market with
 * Show and drive panels, menus and options on the UI thread through Run and WaitFor. Protected
 * handlers such as OnMouseDown and OnDragDrop are called by reflection to stand in for mouse and
 * drag input. Tests that change shared options, server state, language or panel order put them
 * back in finally blocks, because the program, options and server persist across the "Exchange"
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BetfairAPI.SportsGolbalTasks;
using FenleVio.Controls;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Options;
using Xunit;
using static FenleVio.Controls.MainInfoPanel;
using static FenleVio.Tests.Ui;
using Cap = FenleVio.Options.ApplicationOptions.CaptionDisplayEnum;
using Lay = FenleVio.Controls.LayoutManager.BetLayoutTypeEnum;
using Ex = BetfairAPI.Betfair.Sports.Exchange;

namespace FenleVio.Tests.InfoBar
{
    /// <summary>
    /// The main info bar in frmMain, as the program builds them behind the refused check.
    /// </summary>
    [Collection("Exchange")]
    public class InfoBarTests
    {
        /// <summary>
        /// Captured once when the class is first used; it is the options object that the program
        /// itself reads.
        /// </summary>
        static readonly ApplicationOptions App = ApplicationOptionsManager.ApplicationOptions;
        static ExchangeServer.Server Server => ExchangeFixture.Server;
        static MainInfoPanel P => ProgramFixture.Panel;
        /// <summary>
        /// The window text is read on the UI thread.
        /// </summary>
        static string Caption => Run(() => ProgramFixture.Main.Text);
        /// <summary>
        /// The cast throws if the sub-controls panel holds anything other than a ControlContainer.
        /// </summary>
        static IEnumerable<ControlContainer> Stack => P.SubControlsPanel.Controls.Cast<ControlContainer>();
        static void True(Func<bool> f) => Assert.True(Run(f));
        static void Click(ToolStripItem item) => Run(() => item.PerformClick());

        public InfoBarTests()
        {
            // Other tests log other accounts in: the bar is alice's.
            ProgramFixture.LogIn();
            Assert.NotNull(ProgramFixture.Main);
        }

        static Market Show(string id = "1.100000001")
        {
            // Loading and starting the refresh run on the UI thread; the wait ends once a refresh
            // has filled in Status, so the market is populated before the test uses it.
            var m = Run(() => Market.Load(id));
            Run(() => { m.StartRefresh(); P.SetMarket(m.selectionDisplayManager); });
            Assert.True(WaitFor(() => m.Status != null));
            return m;
        }

        static void Call(object o, Type type, string method, EventArgs e)
        {
            // Looks up the non-public instance handler on the given type and invokes it with one
            // event argument.
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { e });
        }

        [Fact]
        public void CaptionFollowsTheCaptionOption()
        {
            // Waits until the account's names have been fetched, since the captions below are
            // built from them.
            Assert.True(WaitFor(() => ViewProfileTask.Instance.FullName == "Alice Archer" && ForumNameDisplay == "alice_a"));
            // The Terms version and ExpiryDate are global, so both are saved here and put back in
            // finally.
            var terms = ApplicationOptionsManager.versionsFile.versionsTable.FindById("Terms");
            var expiry = ExpiryDate;
            // Sets the caption mode on the UI thread and returns the window text that results.
            Func<Cap, string> caption = mode => { Run(() => App.CaptionDisplay.Value = mode); return Caption; };
            try
            {
                // With no market shown, the caption is built from the mode rather than a market
                // name.
                Run(() => P.SetMarket(null));
                ExpiryDate = "31/12/2026";
                Assert.Equal("alice", caption(Cap.Betfair_Username));
                // Only the suffix is checked: the version constant followed by " - Betfair".
                Assert.EndsWith(" " + BetfairAPI.Constants.VersionConstant.Version + " - Betfair", caption(Cap.Default));
                Assert.Equal("alice_a - 31/12/2026", caption(Cap.Forum_Name));
                // With the Terms version at 0, a refresh leaves the forum name without the date
                // that the previous assert expects.
                terms.Version = 0;
                Run(() => P.Refresh());
                Assert.Equal("alice_a", Caption);
                Assert.Equal("Alice Archer", caption(Cap.Full_Name));
                // The time is written on each recursive API call while no market is shown.
                caption(Cap.The_Time);
                // The caption is overwritten, then a market that is not shown in the bar starts
                // refreshing; the wait passes once those calls write DefaultCaptionText again.
                Run(() => ProgramFixture.Main.Text = "stale");
                var other = Run(() => { var m = Market.Load("1.100000002"); m.StartRefresh(); return m; });
                Assert.True(WaitFor(() => ProgramFixture.Main.Text == DefaultCaptionText()));
                // Stopped so the extra market does not keep refreshing during later tests.
                Run(() => other.StopRefresh());
            }
            finally { terms.Version = 1; ExpiryDate = expiry; caption(Cap.Default); }
        }

        [Fact]
        public void EveryPanelStandsInTheStackAndInTheShowHideMenu()
        {
            Show();
            var items = Run(() => P.showHideControlsMenu.DropDownItems.Cast<ToolStripItem>().ToList());
            var texts = items.Select(i => i.Text).ToList();
            // Each floating tool must have its own entry in the Show / Hide menu.
            foreach (var tool in new[] { "Audio Alerts Manager", "API Settings Manager", "Shortcut Key Manager", "Market Overview", "Multi Bet Tool", "In-Play Interface", "Betfair Live Video", "Head To Head" })
                Assert.Contains(tool, texts);
            // Header texts are compared with "&" doubled, as menu text escapes it, so a header "A
            // & B" must appear as "A && B"; the quick results panel must also sit in the stack.
            True(() => Stack.All(c => texts.Contains(c.InfoPanel.HeaderMainText.Replace("&", "&&"))) && P.HorseRacingQuickResultsControl.ControlContainer.Parent == P.SubControlsPanel);
            var nav = P.NavigatorControl;
            // Single fails unless the navigator has exactly one hide entry.
            var entry = items.OfType<InfoControl.Hide_MenuItem>().Single(i => i.MenuObject == nav);
            try
            {
                Run(() => { TranslationManager.LanguageCode.Value = "cz"; P.Refresh(); });
                // In another language, more than three panels stay visible, and every visible
                // header shows the translated control name.
                True(() => Stack.Count(c => c.Visible) > 3 && Stack.Where(c => c.Visible).All(c => c.Header.MainText == TranslationManager.Translate("Control Name", c.InfoPanel.HeaderMainText).Replace("&", "&&")));
                // The entry toggles: the first click hides the navigator and the second shows it
                // again.
                Click(entry);
                True(() => nav.HideMe && !nav.ControlContainer.Visible);
                Click(entry);
                True(() => !nav.HideMe && nav.ControlContainer.Visible);
                // A right-click on a hidden panel's entry also flips docked.
                Click(entry);
                // OnMouseDown with the right button is delivered just before the click, so the
                // entry handles a right-button click.
                Run(() => { Call(entry, typeof(ToolStripItem), "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)); entry.PerformClick(); });
                True(() => !nav.HideMe && !nav.IsDocked && nav.FloatingForm.Visible);
                Click(items.Single(i => i.Text == "Market Overview"));
                True(() => P.FloatingMarketOverviewForm.Visible);
            }
            finally
            {
                // Restores the language, hides the market overview again and redocks the
                // navigator.
                Run(() => { TranslationManager.LanguageCode.Value = "en"; ApplicationOptionsManager.GraphOptions.FloatingMarketOverviewOptions.HideMe.Value = true; nav.HideMe = false; nav.IsDocked = true; P.Refresh(); });
            }
        }

        [Fact]
        public void APanelsMenuDocksOrFloatsItAndWidthsFollowTheLayout()
        {
            Show();
            var nav = P.NavigatorControl;
            var menu = Run(() => nav.ContextMenuStrip.Items.Cast<ToolStripItem>().ToList());
            // Single fails unless the panel menu has exactly one dock item.
            var dock = menu.OfType<InfoControl.DockMenuItem>().Single();
            try
            {
                Click(dock);
                // Undocking moves the navigator into its floating form and hides its slot in the
                // stack.
                True(() => !nav.IsDocked && nav.Parent == nav.FloatingForm && nav.FloatingForm.Visible && !nav.ControlContainer.Visible);
                // The third layout item sets the floating layout, which gives the navigator a
                // width of 500.
                Click(Run(() => menu.OfType<LayoutTypeSubMenu>().Single().DropDownItems[2]));
                Assert.Equal(500, Run(() => nav.Width));
                // Display options are saved, and loaded at the next start.
                ObjectOptions.SaveAll();
                // Reading the saved options back must give List as the floating layout, so the
                // third item is List.
                Assert.Equal(Lay.List, ((NavigatorControl.NavigatorOptions)ObjectOptions<FloatingForm.FloatingControlOptions>.LoadCoreOptions(new NavigatorControl.NavigatorOptions())).FloatingLayout.Value);
                Click(dock);
                True(() => nav.IsDocked && nav.Parent == nav.ControlContainer && !nav.FloatingForm.Visible && nav.ControlContainer.Visible);
                Run(() => { nav.RolledUp = true; nav.Refresh(); });
                // When rolled up, the container stays visible while the panel body is hidden.
                True(() => nav.ControlContainer.Visible && !nav.Visible);
                Run(() => App.Layout.Value = Lay.Slim);
                // The Slim layout gives every visible panel a width of 302.
                True(() => Stack.Where(c => c.Visible).All(c => c.InfoPanel.Width == 302));
                // The bar is 2 wider than the panels, plus a vertical scroll bar when the stack is
                // taller than its container: 304 without a scroll bar.
                var scroll = Run(() => P.SubControlsPanel.Height > P.SubControlPanelContainer.Height) ? SystemInformation.VerticalScrollBarWidth : 0;
                Assert.Equal(304 + scroll, Run(() => P.Width));
            }
            finally { Run(() => { App.Layout.Value = Lay.Standard; nav.IsDocked = true; nav.DisplayOptions.FloatingLayout.Value = Lay.Slim; nav.Refresh(); ObjectOptions.SaveAll(); }); }
        }

        static DragEventArgs Drop(InfoControl dragged, Point screen)
        {
            // The drag data carries the dragged panel's header under the header type's full name,
            // with Move as both the allowed and the chosen effect; the drop point is in screen
            // coordinates.
            return new DragEventArgs(new DataObject(typeof(SubControlHeader).FullName, dragged.ControlContainer.Header), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move);
        }

        [Fact]
        public void DraggingAHeaderMovesThePanelAboveOrBelowAnotherOrToTheBottom()
        {
            Show();
            var list = P.LayoutManager.MarketControls;
            // The current order is kept so it can be restored and compared at the end.
            var before = Run(() => list.Values.ToList());
            InfoControl a = P.MatchedBetsControl, b = P.MarketStauusControl;
            // b's roll-up state is saved; b is unrolled so its body can take a drop, and finally
            // restores the state.
            var rolled = Run(() => b.RolledUp);
            try
            {
                Run(() => { b.RolledUp = false; P.Refresh(); });
                // Onto b's header: above b; onto the lower half of its body: below b.
                Run(() => b.OnDragDrop(b, Drop(a, b.ControlContainer.Header.PointToScreen(new Point(5, 1)))));
                True(() => list.IndexOfValue(b) - 1 == list.IndexOfValue(a) && a.ControlContainer.Top < b.ControlContainer.Top);
                Run(() => b.OnDragDrop(b, Drop(a, b.PointToScreen(new Point(5, b.Height - 2)))));
                // The move also rewrites a's MarketViewOrder to its new index in the list.
                True(() => list.IndexOfValue(b) + 1 == list.IndexOfValue(a) && a.ControlContainer.Top > b.ControlContainer.Top && a.DisplayOptions.MarketViewOrder == list.IndexOfValue(a));
                // Onto empty space: to the bottom.
                Run(() => Call(P.SubControlPanelContainer, typeof(Control), "OnDragDrop", Drop(b, Point.Empty)));
                True(() => list.IndexOfValue(b) == before.Count - 1);
            }
            finally { Run(() => { for (int i = 0; i < before.Count; i++) before[i].DisplayOptions.MarketViewOrder = i; P.SetControlList(); b.RolledUp = rolled; P.Refresh(); }); }
            // Saved view orders are applied as at start.
            Assert.Equal(before, Run(() => list.Values.ToList()));
        }

        [Fact]
        public void MarketSwitchingFollowsSetMarketARunnerClickAndALadderAndTheBalanceFollows()
        {
            var horses = Show();
            var soccer = Run(() => Market.Load("1.100000002"));
            // Exactly one balance control must exist under the panel.
            var balance = Run(() => All(P).OfType<MainInfoPanelBalanceControl>().Single());
            // Reads the balance through the API and formats it as the control shows it; under an
            // English culture, 1234.5 gives "Balance: 1,234.50".
            Func<string> funds = () => "Balance: " + new BetfairAPI.ApiNg_Proxy.AccountFundsTask(Ex.BettingExchangeType.UK).Execute().availBalance.ToString("N2");
            var wallet = Server.FindAccount("alice").GetWallet("UK");
            try
            {
                Assert.Equal(horses.DisplayMarketName, Caption);
                True(() => P.Market == horses && P.MatchedBetsControl.ControlContainer.Visible);
                // The server balance is raised under the server's lock; the sleep lets over two
                // seconds pass before the new funds are read.
                lock (Server.Sync) wallet.Balance += 100;
                Thread.Sleep(2100);
                var now = funds();
                Run(() => ShowSelection.TriggerEvent(horses.Selections[2]));
                // Showing a runner moves the layout's selection to it, and the longer wait allows
                // the balance label to catch up with the new funds.
                Assert.True(WaitFor(() => P.LayoutManager.Selection == horses.Selections[2] && balance.Text.StartsWith(now), 15000));
                Run(() => ShowSelection.TriggerEvent(soccer.Selections[1]));
                // A runner from another market switches the bar to that market.
                True(() => P.Market == soccer && P.LayoutManager.Selection == soccer.Selections[1]);
                // Another market's ladder is followed only on the mouse-over option.
                Run(() => Ladder.currentLadder.Value = new Ladder(horses.Selections[1]));
                Assert.Same(soccer, Run(() => P.Market));
                Run(() => { App.MainInfoLadderSelect.Value = ApplicationOptions.MainInfoBarMarketSwitch.Mouse_Over_Selection; Ladder.currentLadder.Value = new Ladder(horses.Selections[3]); });
                // With the mouse-over option, another market's ladder switches the bar to it.
                True(() => P.Market == horses && P.LayoutManager.Selection == horses.Selections[3]);
                Run(() => P.SetMarket(null));
                // With no market, only navigator and general panels stay visible.
                True(() => P.Market == null && Stack.Where(c => c.Visible).All(c => c.InfoPanel.IsNavigatorControl || c.InfoPanel.IsGeneralControl));
            }
            finally
            {
                // The 100 added above is taken back under the same lock.
                lock (Server.Sync) wallet.Balance -= 100;
                Run(() => { App.MainInfoLadderSelect.Value = ApplicationOptions.MainInfoBarMarketSwitch.Same_Market_Only; Ladder.currentLadder.Value = null; });
            }
        }

        [Fact]
        public void ARemovedRunnerShowsTheNoticeAndAClosingMarketTheNavigatorAsTheOptionsSay()
        {
            var market = Show();
            // The market's last runner on the server side.
            var runner = Server.FindMarket(market.MarketId).Runners.Last();
            // set changes that runner's status on the server, pumps messages for two seconds so
            // the program picks it up, and returns the strings AnswerDialogs gathered while this
            // ran.
            Func<string, List<string>> set = status => AnswerDialogs(() =>
            {
                lock (Server.Sync) runner.Status = status;
                for (var until = DateTime.Now.AddSeconds(2); DateTime.Now < until; Thread.Sleep(20))
                    Application.DoEvents();
                Assert.Equal(status, market.Selections.Last().Status);
            });
            var nav = P.NavigatorControl;
            try
            {
                // Removing a runner raises the notice while the option is on; once the runner is
                // active again and the option is off, no notice appears.
                Assert.Contains(set("REMOVED"), t => t.Contains("One or more runners have been removed from the market."));
                set("ACTIVE");
                App.RemovedRunnerNotification.Value = false;
                Assert.Empty(set("REMOVED"));
                foreach (var show in new[] { false, true })
                {
                    // The market is reopened first, because the previous round closed it.
                    Server.SetMarketStatus("1.100000002", "OPEN");
                    Show("1.100000002");
                    // The navigator is hidden and rolled up before the market closes, so only the
                    // Show setting can bring it back open.
                    Run(() => { nav.DisplayOptions.AfterMarketClose.Value = show ? NavigatorControl.AfterMarketCloseEnum.Show : NavigatorControl.AfterMarketCloseEnum.Leave_As_Is; nav.HideMe = true; nav.RolledUp = true; P.Refresh(); });
                    Server.SetMarketStatus("1.100000002", "CLOSED");
                    Assert.True(WaitFor(() => P.Market == null));
                    Assert.Equal(show, Run(() => nav.ControlContainer.Visible && nav.Visible));
                }
            }
            finally
            {
                // Restores the notification option, the runner's status, the second market and the
                // navigator.
                App.RemovedRunnerNotification.Value = true;
                set("ACTIVE");
                Server.SetMarketStatus("1.100000002", "OPEN");
                Run(() => { nav.HideMe = false; nav.RolledUp = true; P.Refresh(); });
            }
        }

        [Fact]
        public void MatchedBetsIsATableWithOneRowPerMatchedBetAndGridLineToggles()
        {
            var market = Show();
            var table = P.MatchedBetsControl;
            // Counts the matches across the account's orders in this market, read under the server
            // lock.
            Func<int> matched = () => { lock (Server.Sync) return Server.Orders.Where(o => o.User == "alice" && o.MarketId == market.MarketId).Sum(o => o.Matches.Count); };
            try
            {
                Run(() => { table.RolledUp = false; table.Refresh(); });
                // Places a bet on the first runner; a null result fails the test.
                Assert.NotNull(Run(() => Ladder.SubmitBet(1.01, 2, Ex.BetTypeEnum.B, false, false, false, market.Selections[0], BetfairAPIImplementations.PlaceBetSource.MARKET_STATUS_CONTROL_CLICK)));
                // The header count must equal the number of matches, not the number of orders.
                Assert.True(WaitFor(() => matched() > 0 && table.ControlContainer.Header.ItemCount == matched()));
                // The table's height is 16 per match plus 21, so two matches give 53.
                Assert.Equal(matched() * 16 + 18 + 3, Run(() => table.Height));
                // Clicking each bool item must turn both grid line options on, since finally keeps
                // them off between runs.
                Run(() => { foreach (var grid in table.ContextMenuStrip.Items.OfType<EnhancedTypeBoolMenuItem>()) grid.PerformClick(); });
                True(() => table.DisplayOptions.ShowHorizontalLines.Value && table.DisplayOptions.ShowVerticalLines.Value);
            }
            finally { Run(() => { table.DisplayOptions.ShowHorizontalLines.Value = false; table.DisplayOptions.ShowVerticalLines.Value = false; table.RolledUp = true; table.Refresh(); }); }
        }

        static void Sh(string command)
        {
            // Runs the command through sh and waits for it to finish; the command is wrapped in
            // double quotes, so it cannot contain any itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void LoadErrorReadsTheCodeFromTheErrorFile()
        {
            // Under MONO_IOMAP=all File.Exists takes "C:\LastError.txt" as a name in the working
            // folder but the FileStream opens "C:/LastError.txt": the code goes in both.
            Assert.Equal(0, LoadError);
            try
            {
                // The code 207 is written under both names, so LoadError finds the file and reads
                // it.
                Sh("mkdir -p C: && printf 207 > C:/LastError.txt && printf 207 > 'C:\\LastError.txt'");
                Assert.Equal(207, LoadError);
            }
            finally { Sh("rm -rf C: 'C:\\LastError.txt'"); }
            // Once both files are removed, LoadError is 0 again.
            Assert.Equal(0, LoadError);
        }
    }
}
