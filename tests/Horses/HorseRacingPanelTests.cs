using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BetfairAPI.TaskBase;
using FenleVio.Controls;
using FenleVio.CoreDataTypes;
using Xunit;

namespace FenleVio.Tests.Horses
{
    /// <summary>
    /// The two horse-racing browser panels as MainInfoPanel creates them, on the browser stand-in.
    /// </summary>
    [Collection("Exchange")]
    public class HorseRacingPanelTests
    {
        /// <summary>
        /// Reaches the private fields WebView2, AutoRefreshTimer and Panel, and the protected mouse
        /// handlers of Control.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        static HorseRacingLiveInfoControl Live { get { return ProgramFixture.Panel.HorseRacingLiveInfoControl; } }
        static HorseRacingLiveInfoControl Results { get { return ProgramFixture.Panel.HorseRacingQuickResultsControl; } }

        static MainInfoPanel.InfoControlBrowser2 Browser(HorseRacingLiveInfoControl c)
        {
            // The panel keeps its browser in a private field named WebView2;
            // DisposedBrowserIsNotNavigated swaps it for another.
            return (MainInfoPanel.InfoControlBrowser2)typeof(HorseRacingLiveInfoControl).GetField("WebView2", Hidden).GetValue(c);
        }

        static int Navigations(HorseRacingLiveInfoControl c) { return Ui.Run(() => Browser(c).Pages.Count); }

        /// <summary>
        /// Runs the body with the product Automatic and both panels unrolled in the bar, then
        /// restores the product and rolls them up again.
        /// </summary>
        static void Shown(Action body)
        {
            var main = ProgramFixture.Main;
            // Kept so the finally block can restore the product the other tests expect.
            var old = BetfairAPITask.BetdaqFlag.Value;
            try
            {
                BetfairAPITask.BetdaqFlag.Value = BetfairAPITask.ProductExchange.Automatic;
                // Unrolls both panels and refreshes the bar; the 200 ms pump lets the resulting
                // layout and loads happen before the body runs.
                Ui.Run(() => { Live.RolledUp = Results.RolledUp = false; ProgramFixture.Panel.SubControlsPanel.Refresh(); });
                Ui.Pump(200);
                body();
            }
            finally
            {
                BetfairAPITask.BetdaqFlag.Value = old;
                Ui.Run(() => { Live.RolledUp = Results.RolledUp = true; ProgramFixture.Panel.SubControlsPanel.Refresh(); });
            }
        }

        static void ClickRefreshLabel(HorseRacingLiveInfoControl c)
        {
            Ui.Run(() =>
            {
                var header = c.ControlContainer.Header;
                // A left click 3 pixels from the header's right edge, where the refresh label is
                // clicked: for a 300-pixel-wide header, x is 297 and y is 5.
                var e = new MouseEventArgs(MouseButtons.Left, 1, header.Width - 3, 5, 0);
                // OnMouseDown and OnMouseUp are protected, so they are invoked by reflection to
                // make the header handle a click as if it came from the mouse.
                typeof(Control).GetMethod("OnMouseDown", Hidden).Invoke(header, new object[] { e });
                typeof(Control).GetMethod("OnMouseUp", Hidden).Invoke(header, new object[] { e });
            });
        }

        static void ChooseInterval(HorseRacingLiveInfoControl c, string text)
        {
            // Single fails unless there is exactly one AutoRefreshSubMenu with exactly one item of
            // that text; PerformClick then runs that item's handler.
            Ui.Run(() => c.ControlContainer.ContextMenuStrip.Items.OfType<AutoRefreshSubMenu>().Single()
                .DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick());
        }

        [Fact]
        public void BothPanelsStandInTheBarOnlyForAutomatic()
        {
            // Each entry joins the Visible flag with the header text, such as "True" and "Horses -
            // Live Info". Once Shown has restored the product and rolled the panels up, both
            // containers must be hidden.
            Shown(() => Assert.Equal(new[] { "True Horses - Live Info", "True Horses - Quick Results" },
                Ui.Run(() => new[] { Live, Results }.Select(c => c.ControlContainer.Visible + " " + c.ControlContainer.Header.MainText).ToArray())));
            Assert.False(Ui.Run(() => Live.ControlContainer.Visible || Results.ControlContainer.Visible));
        }

        /// <summary>
        /// GetLeftPart(UriPartial.Path) drops any query, so only the scheme, host and path of the
        /// first page are compared.
        /// </summary>
        [Fact]
        public void EachLoadsItsAddressAtCreation()
        {
            // The first page a browser shows is its address, never the blank page it starts with.
            Shown(() => Assert.Equal(new[] { "https://sports.betfair.com/horse-racing", "https://www.timeform.com/horse-racing/widget/latestresults" },
                Ui.Run(() => new[] { Live, Results }.Select(c => new Uri(Browser(c).Pages[0]).GetLeftPart(UriPartial.Path)).ToArray())));
        }

        [Fact]
        public void RefreshLabelReloadsAtOnce()
        {
            Shown(() =>
            {
                int live = Navigations(Live), results = Navigations(Results);
                ClickRefreshLabel(Live);
                ClickRefreshLabel(Results);
                // One click adds exactly one navigation to each panel.
                Assert.Equal(new[] { live + 1, results + 1 }, new[] { Navigations(Live), Navigations(Results) });
            });
        }

        [Fact]
        public void NonZeroIntervalReloadsAtOnceAndOnEveryTick()
        {
            // The interval setting is shared display state, so its old value is put back in the
            // finally block.
            var interval = Live.DisplayOptions.AutoRefresh;
            var old = interval.Value;
            Shown(() =>
            {
                try
                {
                    int n = Navigations(Live);
                    // Choosing "1 min" must navigate at once and leave the timer enabled at 60000
                    // ms.
                    ChooseInterval(Live, "1 min");
                    Assert.Equal(n + 1, Navigations(Live));
                    var timer = (Timer)typeof(HorseRacingLiveInfoControl).GetField("AutoRefreshTimer", Hidden).GetValue(Live);
                    Assert.True(Ui.Run(() => timer.Enabled && timer.Interval == 60000));
                    // With Value 1, at least two more navigations are expected within 4 seconds.
                    Ui.Run(() => interval.Value = 1);
                    n = Navigations(Live);
                    Assert.True(Ui.WaitFor(() => Browser(Live).Pages.Count >= n + 2, 4000));
                }
                finally { Ui.Run(() => interval.Value = old); }
            });
        }

        [Fact]
        public void ZeroIntervalTurnsTheTimerOff()
        {
            var interval = Results.DisplayOptions.AutoRefresh;
            var old = interval.Value;
            Shown(() =>
            {
                try
                {
                    Ui.Run(() => interval.Value = 1);
                    int n = Navigations(Results);
                    // Choosing "Off" still reloads once. The 2.5-second pump then shows that no
                    // further tick comes, although the value had been 1.
                    ChooseInterval(Results, "Off");
                    Assert.Equal(n + 1, Navigations(Results));
                    Ui.Pump(2500);
                    Assert.Equal(n + 1, Navigations(Results));
                }
                finally { Ui.Run(() => interval.Value = old); }
            });
        }

        [Fact]
        public void DisposedBrowserIsNotNavigated()
        {
            var field = typeof(HorseRacingLiveInfoControl).GetField("WebView2", Hidden);
            foreach (var c in new[] { Live, Results })
            {
                var browser = Browser(c);
                var old = c.DisplayOptions.AutoRefresh.Value;
                // A fresh browser is created, disposed and put into the panel's field; neither the
                // refresh click nor an interval of 1 may move it off "about:blank".
                var disposed = Ui.Run(() => new MainInfoPanel.InfoControlBrowser2());
                try
                {
                    Ui.Run(() => { disposed.Dispose(); field.SetValue(c, disposed); c.DisplayOptions.AutoRefresh.Value = 1; });
                    ClickRefreshLabel(c);
                    Ui.Pump(1500);
                    Assert.Equal("about:blank", disposed.Source.ToString());
                }
                finally { Ui.Run(() => { field.SetValue(c, browser); c.DisplayOptions.AutoRefresh.Value = old; }); }
            }
        }

        [Fact]
        public void ResultsPageHasItsCaptionsRemovedByScript()
        {
            Shown(() =>
            {
                // Cleared so that only the scripts run by this refresh are counted.
                Ui.Run(() => Browser(Results).Scripts.Clear());
                ClickRefreshLabel(Results);
                var scripts = Ui.Run(() => Browser(Results).Scripts.Where(s => s.Contains("innerHTML")).ToList());
                // Four scripts touch innerHTML, and each of the four captions must appear in
                // exactly one of them.
                Assert.Equal(4, scripts.Count);
                foreach (var caption in new[] { "FULL RESULT", "QUICK RESULT", "LATEST HORSE RACING RESULTS", "Go to Horse Racing Results" })
                    Assert.Single(scripts, s => s.Contains(caption));
            });
        }

        [Fact]
        public void LiveInfoPageIsLeftAlone()
        {
            Shown(() =>
            {
                Ui.Run(() => Browser(Live).Scripts.Clear());
                ClickRefreshLabel(Live);
                // The live-info page gets only the height query, with no caption scripts.
                Assert.Equal(new[] { "document.body.scrollHeight" }, Ui.Run(() => Browser(Live).Scripts.ToArray()));
            });
        }

        [Fact]
        public void HeightFollowsTheBrowserPlusTwoWhenDocked()
        {
            // The panel is 32 pixels high as loaded; setting the browser to 120 must make it 120 +
            // 2 = 122.
            Shown(() => Assert.Equal(new[] { 32, 122 }, Ui.Run(() =>
            {
                int loaded = Live.Height;
                Browser(Live).Height = 120;
                return new[] { loaded, Live.Height };
            })));
        }

        [Fact]
        public void DraggingShowsTheBrowserSnapshot()
        {
            Shown(() =>
            {
                // The private Panel field is the overlay that holds the snapshot.
                var overlay = (Panel)typeof(HorseRacingLiveInfoControl).GetField("Panel", Hidden).GetValue(Live);
                try
                {
                    // DragDropChange.TriggerEvent(true) starts dragging: the overlay must show an
                    // image the size of a non-empty browser.
                    Ui.Run(() => MainInfoPanel.InfoControl.DragDropChange.TriggerEvent(true));
                    Assert.True(Ui.Run(() => overlay.Visible && overlay.BackgroundImage.Size == Browser(Live).Size && Browser(Live).Width > 0));
                }
                finally { Ui.Run(() => MainInfoPanel.InfoControl.DragDropChange.TriggerEvent(false)); }
                // After dragging ends, the overlay must be hidden and its image released.
                Assert.True(Ui.Run(() => !overlay.Visible && overlay.BackgroundImage == null));
            });
        }

        [Fact]
        public void TranslationReplacementsUseTheHorseResultsTranslations()
        {
            // TranslationReplacements is private and is called on the quick-results panel. Under
            // "cz", each English phrase must be replaced, and the number in "<EM>8 ran</EM>" must
            // be kept. The language is restored in the finally block.
            var method = typeof(HorseRacingQuickResultsControl).GetMethod("TranslationReplacements", Hidden);
            var old = TranslationManager.LanguageCode.Value;
            try
            {
                TranslationManager.LanguageCode.Value = "cz";
                Assert.Equal("Startovní kurzy, Oficiální, Stav: Doběhnuto, Stav: Převáženo, Stav: Výsledek, <EM>8 běželo</EM>, Rychlé výsledky se zde zobrazí po prvním dostihu dne.",
                    method.Invoke(Results, new object[] { "Starting Prices, Industry, Status: Finished, Status: Weighed In, Status: Result, <EM>8 ran</EM>, Fast results will appear here after the first race of the day." }));
            }
            finally { TranslationManager.LanguageCode.Value = old; }
        }
    }
}
