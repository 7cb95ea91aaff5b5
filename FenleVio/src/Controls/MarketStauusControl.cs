/*
 * A docked panel shows the current market's status, book percentages, profit or loss, API call
 * rate and delay, and the latest API error, and opens the video window for the market's event. A
 * shared static timer ticks every 250 ms and drives two handlers on each panel. SetData repaints
 * from the market and API state. The other handler starts a background download, at most once per
 * clock minute, that rebuilds the static clip list. DoLayout sizes the rows from the display
 * options, and API errors arrive through a static event that shows them in a label or a message
 * box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Controls.Video;
using FenleVio.Options;
using BetfairAPI.TaskBase;
using FenleVio.Forms.Floating_Controls;
using BetfairAPI;
using FenleVio.Forms;
using FenleVio.Sounds;

namespace FenleVio.Controls
{
    /// <summary>
    /// An info panel with three stacked rows, all docked to the top. The status row holds two icons
    /// and the status text, the book row holds the back, lay and position labels, and the API row
    /// holds the call rate, delay and error labels.
    /// </summary>
    public class MarketStauusControl : MainInfoPanel.InfoControl
    {
        private DBLabel pictureBox1;
        private DBLabel pictureBox2;
        private DBPanel StatusPanel;
        private DBLabel StatusLabel;
        private DBPanel BookPanel;
        private DBLabel BookBackLabel;
        private DBLabel BookLayLabel;
        private DBLabel MktPositionLabel;
        private DBPanel APIStatusPanel;
        private DBLabel RPSLabel;
        private DBLabel APIDelayLabel;

        private DBLabel LastErrorLabel;
        /// <summary>
        /// MinValue lets the first error through the retain-time throttle in OnAPIErrorHandler and
        /// keeps the clearing test in SetData true until an error arrives.
        /// </summary>
        private DateTime LastErrorAt = DateTime.MinValue;

        /// <summary>
        /// Minute stamp of the last clip download. The retain test compares only its Minute field
        /// with the clock's.
        /// </summary>
        private DateTime lastUpdateTime;

        /// <summary>
        /// Shared by every panel and replaced from a background thread. Readers and the writer both
        /// lock on the list itself.
        /// </summary>
        public static List<BetFairClip> clips = new List<BetFairClip>();
        /// <summary>
        /// The clip matched to this panel's market event, or null when none matched. The icon click
        /// reads it to open the video.
        /// </summary>
        private BetFairClip betFairClip;

        public MarketStauusControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            DateTime now = DateTime.Now;
            // Starting ten minutes back makes the minute differ on the first tick, so the clip
            // download begins at once.
            lastUpdateTime = now.Subtract(new TimeSpan(0, 10, 0));

            pictureBox1 = new DBLabel();
            pictureBox2 = new DBLabel();

            StatusPanel = new DBPanel();
            StatusLabel = new DBLabel();

            BookPanel = new DBPanel();

            BookBackLabel = new DBLabel();
            BookLayLabel = new DBLabel();
            MktPositionLabel = new DBLabel();

            APIStatusPanel = new DBPanel();
            RPSLabel = new DBLabel();
            APIDelayLabel = new DBLabel();
            LastErrorLabel = new DBLabel();

            // The timer is static and shared by every instance. Each constructor adds its own Tick
            // handlers, so each control runs SetData four times a second until Dispose removes
            // them.
            ClockTimer.Interval = 250;
            ClockTimer.Start();

            // The image is copied into a Bitmap and the loaded one disposed, because
            // Image.FromFile keeps the icon file locked until the image it returns is disposed.
            Image img = Image.FromFile(Path.Combine(frmMain.IconsDir, "General", "Television2.ICO"));
            Bitmap m_Bitmap = new Bitmap(img);
            img.Dispose();

            pictureBox1.Dock = DockStyle.Left;
            pictureBox1.Location = new Point(0, 0);
            pictureBox1.Size = new Size(18, 30);
            pictureBox1.TabIndex = 0;
            pictureBox1.Image = m_Bitmap;
            pictureBox1.ImageAlign = ContentAlignment.MiddleLeft;

            pictureBox2.Dock = DockStyle.Right;
            pictureBox2.Location = new Point(0, 0);
            pictureBox2.Size = new Size(20, 30);
            pictureBox2.Image = IconManager.m_ImageList.Images["201"];
            pictureBox2.ImageAlign = ContentAlignment.MiddleRight;

            this.AutoSize = true;
            this.Name = HeaderMainText;

            APIStatusPanel.Dock = DockStyle.Top;
            RPSLabel.Dock = DockStyle.Left;
            APIDelayLabel.Dock = DockStyle.Right;
            LastErrorLabel.Dock = DockStyle.Bottom;
            LastErrorLabel.Visible = false;

            APIStatusPanel.Controls.Add(RPSLabel);
            APIStatusPanel.Controls.Add(APIDelayLabel);
            APIStatusPanel.Controls.Add(LastErrorLabel);
            RPSLabel.TextAlign = APIDelayLabel.TextAlign = LastErrorLabel.TextAlign = ContentAlignment.MiddleCenter;
            RPSLabel.Font = APIDelayLabel.Font = new Font("Tahoma", 12.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            LastErrorLabel.Font = new Font("Tahoma", 10.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            RPSLabel.Text = "15";
            APIDelayLabel.Text = "230";
            LastErrorLabel.Text = "";
            this.Controls.Add(APIStatusPanel);
            RPSLabel.Cursor = APIDelayLabel.Cursor = Cursors.Hand;
            LastErrorLabel.Cursor = Cursors.Arrow;

            BookPanel.Dock = DockStyle.Top;
            BookBackLabel.Dock = DockStyle.Left;
            BookLayLabel.Dock = DockStyle.Right;
            MktPositionLabel.Dock = DockStyle.Fill;
            BookPanel.Controls.Add(MktPositionLabel);
            BookPanel.Controls.Add(BookLayLabel);
            BookPanel.Controls.Add(BookBackLabel);
            this.Controls.Add(BookPanel);

            MktPositionLabel.Font = BookBackLabel.Font = BookLayLabel.Font = new Font("Tahoma", 12.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            MktPositionLabel.ForeColor = Color.White;

            StatusLabel.Dock = DockStyle.Right;
            StatusLabel.Location = new Point(19, 0);
            StatusLabel.Size = new Size(223, 30);
            StatusLabel.TabIndex = 1;
            // 18 points fit the 30-pixel row: Mono draws no text line that does not fit whole.
            StatusLabel.Font = new Font("Tahoma", 18.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));

            BookBackLabel.TextAlign = BookLayLabel.TextAlign = StatusLabel.TextAlign = ContentAlignment.MiddleCenter;
            StatusPanel.Controls.Add(pictureBox1);
            StatusPanel.Controls.Add(StatusLabel);
            StatusPanel.Controls.Add(pictureBox2);

            StatusPanel.Dock = DockStyle.Top;

            this.Controls.Add(StatusPanel);

            // Fills the labels once so the panel has content before the first timer tick.
            SetData();
            this.Refresh();

            // These handlers go onto static events, so each must be removed in Dispose or the
            // disposed panel stays reachable and keeps being called.
            Market.PricesChanged.EventHandlers += new VoidEventWithParam<Market>.DataChangedDelegate<Market>(OnMarketDataUpdated);

            BetfairAPITask.RecursiveTask.SuspendRefresh.OnChanged.EventHandlers += new VoidEvent.VoidDelegate(this.Refresh);

            Market.TurnedInplay.EventHandlers += new VoidEventWithParam<Market>.DataChangedDelegate<Market>(this.doInPlayLayout);

            ClockTimer.Tick += new EventHandler(this.ClockTimer_Tick);
            // Resolves to the two-argument overload, which throttles and then runs the
            // parameterless download on a worker thread.
            ClockTimer.Tick += new EventHandler(this.retrieveBetFairClips);

            StatusLabel.DoubleClick += new EventHandler(this.Label_DoubleClick);
            // The icon opens the video on a single click, though the handler's name says double
            // click.
            pictureBox1.Click += new EventHandler(this.pictureBox1_DoubleClick);
            RPSLabel.Click += new EventHandler(this.APILabel_Click);
            APIDelayLabel.Click += new EventHandler(this.APILabel_Click);
            MktPositionLabel.Click += new EventHandler(this.MktPositionLabel_Click);

            APIErrorHandler.EventHandlers += new VoidEventWithParam<string>.DataChangedDelegate<string>(OnAPIErrorHandler);

            DisplayOptions.ErrorDisplay.OnChanged.EventHandlers += new VoidEvent.VoidDelegate(this.DoLayout);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer and the events are static, so a disposed panel leaves them.
            if (disposing)
            {
                // Removing a newly built delegate works because delegates compare equal when they
                // share the target and the method.
                Market.PricesChanged.EventHandlers -= new VoidEventWithParam<Market>.DataChangedDelegate<Market>(OnMarketDataUpdated);
                BetfairAPITask.RecursiveTask.SuspendRefresh.OnChanged.EventHandlers -= new VoidEvent.VoidDelegate(this.Refresh);
                Market.TurnedInplay.EventHandlers -= new VoidEventWithParam<Market>.DataChangedDelegate<Market>(this.doInPlayLayout);
                ClockTimer.Tick -= new EventHandler(this.ClockTimer_Tick);
                ClockTimer.Tick -= new EventHandler(this.retrieveBetFairClips);
                APIErrorHandler.EventHandlers -= new VoidEventWithParam<string>.DataChangedDelegate<string>(OnAPIErrorHandler);
                DisplayOptions.ErrorDisplay.OnChanged.EventHandlers -= new VoidEvent.VoidDelegate(this.DoLayout);
            }
            base.Dispose(disposing);
        }

        public override string HeaderMainText
        {
            get
            {
                return "Market & API Status";
            }
        }

        public override bool IsSelectionControl
        {
            get
            {
                return true;
            }
        }

        public override bool IsGeneralControl
        {
            get
            {
                return false;
            }
        }

        public override string HelpFile
        {
            get
            {
                return "Market & API Status";
            }
        }

        /// <summary>
        /// Windows Forms timer, so Tick runs on the UI thread and the handlers may touch controls
        /// directly.
        /// </summary>
        public static readonly System.Windows.Forms.Timer ClockTimer = new System.Windows.Forms.Timer();

        protected override void SetColors()
        {
            this.BackColor = Palette.Colour("Header Dark Shade");
            BookPanel.BackColor = Color.Beige;
            BookBackLabel.BackColor = Palette.Colour("Back Button");
            BookBackLabel.ForeColor = Palette.Colour("Back Button Text");
            BookLayLabel.BackColor = Palette.Colour("Lay Button");
            BookLayLabel.ForeColor = Palette.Colour("Lay Button Text");
            APIDelayLabel.BackColor = Color.LightGreen;
            LastErrorLabel.BackColor = Palette.Colour("Control Back Color");
            LastErrorLabel.ForeColor = Color.White;
            RPSLabel.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Runs four times a second from the timer and again on each price change. It sets colours
        /// and text, and its later checks override earlier ones in a fixed order: suspended refresh
        /// first, then no market, then the market status.
        /// </summary>
        protected override void SetData()
        {
            // Passes the error threshold option to the history queue on every refresh, so a change
            // from the menu takes effect within a tick.
            BetfairAPITask.HistoryQueue.SetLogProperties(this.DisplayOptions.ErrorThreshold.Value);
            RPSLabel.Text = BetfairAPITask.API_Thread_Manager.LastSecondWeightedCalls.ToString();
            // A black call-rate label marks a blacklisted session, and only when the Betdaq
            // exchange is the one selected.
            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betdaq && BetfairAPI.Betdaq.Proxy.BetdaqService.Instance.IsBlacklisted)
            {
                RPSLabel.BackColor = Color.Black;
                RPSLabel.ForeColor = Color.White;
            }
            else
            {
                RPSLabel.BackColor = Color.LightGreen;
                RPSLabel.ForeColor = Color.Black;
            }

            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betdaq && BetfairAPI.Betdaq.Proxy.BetdaqService.Instance.IsBlacklisted)
            {
                APIDelayLabel.BackColor = Color.Black;
                APIDelayLabel.ForeColor = Color.White;
                // MinValue stands for a blacklist with no known end, which shows as plain text.
                // Otherwise the remaining time counts down, and once the end has passed it is
                // shown negative.
                if (BetfairAPI.Betdaq.Proxy.BetdaqService.Instance.BlacklistedUntil != DateTime.MinValue)
                {
                    var blacklistRemaining = BetfairAPI.Betdaq.Proxy.BetdaqService.Instance.BlacklistedUntil - DateTime.Now;
                    APIDelayLabel.Text = SignedHours(blacklistRemaining);
                }
                else
                {
                    APIDelayLabel.Text = "Blacklisted";
                }
            }
            else
            {
                // With calls overdue, the label shows the overdue count and the oldest waiting
                // task on salmon. With none, it shows the last completed task time on green.
                int overdueCalls = BetfairAPITask.HistoryQueue.OverdueCalls;
                if (overdueCalls > 0)
                {
                    APIDelayLabel.Text = overdueCalls.ToString() + " -- " + BetfairAPITask.HistoryQueue.OldestWaitingTask.ToString();
                    APIDelayLabel.BackColor = Color.LightSalmon;
                }
                else
                {
                    APIDelayLabel.Text = BetfairAPITask.HistoryQueue.LastCompletedTaskTime.ToString();
                    APIDelayLabel.BackColor = Color.LightGreen;
                }

                APIDelayLabel.ForeColor = Color.Black;
            }

            // Suspended refresh takes precedence. The book labels are then not updated, so they
            // keep their last values.
            if (BetfairAPITask.RecursiveTask.SuspendRefresh == true)
            {
                StatusLabel.BackColor = Color.Red;
                pictureBox1.BackColor = Color.Red;
                pictureBox2.BackColor = Color.Red;
                StatusLabel.ForeColor = Color.White;
                StatusLabel.Text = TranslationManager.Translate("API Errors / Status", "Stopped");
            }
            else
            {
                if (Market == null)
                {
                    StatusLabel.Text = "";
                    StatusLabel.BackColor = Palette.Colour("Control Back Color");
                    pictureBox1.BackColor = Palette.Colour("Control Back Color");
                    pictureBox2.BackColor = Palette.Colour("Control Back Color");
                }
                else
                {
                    BookBackLabel.Text = Market.DisplayBookBack;
                    BookLayLabel.Text = Market.DisplayBookLay;

                    MarketStatusEnum stat = Market.MarketStatus;
                    StatusLabel.Text = Market.DisplayMarketStatus;

                    // Only the first matching test applies: delayed data, then stream not running,
                    // then stream unhealthy, else normal in-play colours. The streaming tests
                    // apply only with price streaming on and the Betfair exchange selected.
                    if (stat == MarketStatusEnum.ACTIVE_INPLAY)
                    {
                        if (Market.DataDelayed && BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                        {
                            StatusLabel.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox1.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox2.BackColor = Palette.Colour("Market Status - Delayed API Data");
                        }
                        else if (!Market.EsaRunning && BetfairAPITask.BetfairPriceStreaming.Value && BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                        {
                            StatusLabel.BackColor = Palette.Colour("Market Status - Closed");
                            pictureBox1.BackColor = Palette.Colour("Market Status - Closed");
                            pictureBox2.BackColor = Palette.Colour("Market Status - Closed");
                            // Replaces the market status text set above, so a stopped stream reads
                            // as such whatever the market is doing.
                            StatusLabel.Text = TranslationManager.Translate("API Errors / Status", "Stream Down");
                        }
                        else if (!Market.EsaHealthy && BetfairAPITask.BetfairPriceStreaming.Value && BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                        {
                            StatusLabel.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox1.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox2.BackColor = Palette.Colour("Market Status - Delayed API Data");
                        }
                        else
                        {
                            StatusLabel.BackColor = Palette.Colour("Market Status - In Play");
                            pictureBox1.BackColor = Palette.Colour("Market Status - In Play");
                            pictureBox2.BackColor = Palette.Colour("Market Status - In Play");
                            StatusLabel.ForeColor = Palette.Colour("Market Status - In Play Text");
                        }
                    }
                    else if (stat != MarketStatusEnum.ACTIVE && stat != MarketStatusEnum.SUSPENDED)
                    {
                        StatusLabel.BackColor = Palette.Colour("Market Status - Closed");
                        pictureBox1.BackColor = Palette.Colour("Market Status - Closed");
                        pictureBox2.BackColor = Palette.Colour("Market Status - Closed");
                        StatusLabel.ForeColor = Palette.Colour("Market Status - Closed Text");
                    }
                    else if (stat == MarketStatusEnum.SUSPENDED)
                    {
                        StatusLabel.BackColor = Palette.Colour("Market Status - Suspended");
                        pictureBox1.BackColor = Palette.Colour("Market Status - Suspended");
                        pictureBox2.BackColor = Palette.Colour("Market Status - Suspended");
                        StatusLabel.ForeColor = Palette.Colour("Market Status - Suspended Text");
                    }
                    else if (stat == MarketStatusEnum.ACTIVE)
                    {
                        // The length check guards the character index, since the status text can
                        // be empty. A leading minus paints the text red and any other text blue.
                        if (StatusLabel.Text.Length > 0)
                        {
                            if (StatusLabel.Text[0] == '-')
                                StatusLabel.ForeColor = Color.Red;
                            else
                                StatusLabel.ForeColor = Color.Blue;
                        }
                        if (Market.DataDelayed && BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                        {
                            StatusLabel.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox1.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox2.BackColor = Palette.Colour("Market Status - Delayed API Data");
                        }
                        else if (!Market.EsaRunning && BetfairAPITask.BetfairPriceStreaming.Value && BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                        {
                            StatusLabel.BackColor = Palette.Colour("Market Status - Closed");
                            pictureBox1.BackColor = Palette.Colour("Market Status - Closed");
                            pictureBox2.BackColor = Palette.Colour("Market Status - Closed");
                            StatusLabel.Text = TranslationManager.Translate("API Errors / Status", "Stream Down");
                        }
                        else if (!Market.EsaHealthy && BetfairAPITask.BetfairPriceStreaming.Value && BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                        {
                            StatusLabel.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox1.BackColor = Palette.Colour("Market Status - Delayed API Data");
                            pictureBox2.BackColor = Palette.Colour("Market Status - Delayed API Data");
                        }
                        else
                        {
                            StatusLabel.BackColor = Palette.Colour("Control Back Color");
                            pictureBox1.BackColor = Palette.Colour("Control Back Color");
                            pictureBox2.BackColor = Palette.Colour("Control Back Color");
                        }
                    }
                }
            }
            Header.ItemCount = -1;

            if (Market != null)
            {
                MktPositionLabel.Text = Market.DisplayBookProfitLoss;
                // An empty profit-or-loss string shows as 0 so the label never goes blank.
                if (MktPositionLabel.Text == "")
                    MktPositionLabel.Text = "0";
                Boolean showHedge = false;
                // One selection with a non-zero quick-hedge stake is enough to switch on the
                // filled style and the hand cursor.
                foreach (Selection sel in Market.Selections)
                {
                    if (sel.QuickHedgeStake != 0.0D)
                        showHedge = true;
                }
                MktPositionLabel.Cursor = (showHedge) ? Cursors.Hand : Cursors.Default;
                if (showHedge)
                {
                    // Zero counts as positive. A hedgeable position gets a coloured background
                    // with white text, while any other position gets coloured text on white.
                    MktPositionLabel.BackColor = (Market.BookProfitLoss >= 0.0D) ? Palette.Colour("Positive Value Color") : Palette.Colour("Negative Value Color");
                    MktPositionLabel.ForeColor = Color.White;
                }
                else
                {
                    MktPositionLabel.ForeColor = (Market.BookProfitLoss >= 0.0D) ? Palette.Colour("Positive Value Color") : Palette.Colour("Negative Value Color");
                    MktPositionLabel.BackColor = Color.White;
                }
            }

            // The error is cleared once it is older than the retain option in seconds. The text
            // check means DoLayout runs once per error and not on every tick.
            if ((DateTime.Now - LastErrorAt).TotalSeconds > DisplayOptions.ErrorMessageRetain.Value && LastErrorLabel.Text != "")
            {
                LastErrorLabel.BackColor = Palette.Colour("Control Back Color");
                LastErrorLabel.Text = "";
                LastErrorLabel.Visible = false;
                DoLayout();
            }
        }

        /// <summary>
        /// A span as hh:mm:ss. Floor of TotalHours lets spans over a day keep counting in hours,
        /// e.g. 27:05:09. A time already past is shown with a leading minus built from absolute
        /// parts, because the format strings cannot show a negative TimeSpan directly.
        /// </summary>
        public static string SignedHours(TimeSpan span)
        {
            // Worked example: minus 90 seconds gives TotalHours -0.025, floored absolute 0,
            // Minutes -1 and Seconds -30. The result is -00:01:30.
            if (span.TotalSeconds >= 0)
                return String.Format("{0:00}:{1:00}:{2:00}", Math.Floor(span.TotalHours), span.Minutes, span.Seconds);
            else
                return String.Format("-{0:00}:{1:00}:{2:00}", Math.Floor(Math.Abs(span.TotalHours)), Math.Abs(span.Minutes), Math.Abs(span.Seconds));
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Setting Width here raises SizeChanged again, but the second pass computes the same
            // width and stops. Docked panels get 2 extra pixels.
            this.Width = this.LayoutManager.ControlWidth(this.DisplayOptions.LayoutType)
                + ((this.DisplayOptions.Docked.Value) ? 2 : 0);
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Shows the video icon only when the shared clip list has an entry for the market's parent
        /// event. On other exchanges, with no market, or when the event id is 0, it hides the icon
        /// and drops the matched clip.
        /// </summary>
        protected void DoVideoLinkLayout()
        {
            if (Market == null || BetfairAPITask.BetdaqFlag.Value != BetfairAPITask.ProductExchange.Betfair)
            {
                StatusLabel.Width = StatusPanel.Width;
                pictureBox1.Visible = false;
                betFairClip = null;
                return;
            }

            String eventId = Market.ParentEventId.ToString();
            if (eventId == "0")
            {
                StatusLabel.Width = StatusPanel.Width;
                pictureBox1.Visible = false;
                betFairClip = null;
                return;
            }

            Boolean foundClip = false;
            // Copies under the lock and searches the copy, so the background download can replace
            // the list without holding it for the whole search.
            List<BetFairClip> clipCopy = new List<BetFairClip>();
            lock (clips)
            {
                clipCopy.AddRange(clips);
            }
            foreach (BetFairClip clip in clipCopy)
            {
                // The first clip whose event id matches wins.
                if (clip.marketEventId == eventId)
                {
                    betFairClip = clip;
                    foundClip = true;
                    break;
                }
            }
            if (foundClip)
            {
                // 18 is the icon's width, so the status text and the icon together fill the row.
                StatusLabel.Width = StatusPanel.Width - 18;
                pictureBox1.Visible = true;
            }
            else
            {
                StatusLabel.Width = StatusPanel.Width;
                pictureBox1.Visible = false;
                betFairClip = null;
            }
        }

        /// <summary>
        /// Raised for any market turning in play, so it acts only on this panel's market. The
        /// second icon shows only for a keep-bets market with zero delay.
        /// </summary>
        private void doInPlayLayout(Market mkt)
        {
            if (mkt == this.Market)
            {
                if (Market == null || !this.Market.IsKeepBetsMarket || Market.Delay != 0)
                    pictureBox2.Visible = false;
                else
                    pictureBox2.Visible = true;
            }
        }

        /// <summary>
        /// Sets the fixed row heights and the widths derived from the panel width, then totals the
        /// height of the rows that are shown. With every row shown and no error the height is 30 +
        /// 25 + 20 = 75.
        /// </summary>
        protected override void DoLayout()
        {
            StatusPanel.Height = 30;
            // 52 is the 20-pixel call-rate row plus the 32-pixel error label, used only while an
            // error is held and errors show in this window.
            APIStatusPanel.Height = ((DisplayOptions.ErrorDisplay == ErrorDisplayEnum.This_Window) && (LastErrorLabel.Text != "")) ? 52 : 20;
            StatusLabel.Height = 30;
            pictureBox1.Height = 30;
            pictureBox2.Height = 30;

            DoVideoLinkLayout();

            // Reapplies the keep-bets icon rule for the current market, which may have changed
            // since the in-play event.
            doInPlayLayout(this.Market);

            this.BookPanel.Height = 25;

            // Each half gets one extra pixel so two halves cover an odd width. A 241-pixel panel
            // gives 121 each.
            RPSLabel.Width = APIDelayLabel.Width = (this.Width / 2) + 1;
            RPSLabel.Height = APIDelayLabel.Height = 20;
            LastErrorLabel.Visible = ((DisplayOptions.ErrorDisplay == ErrorDisplayEnum.This_Window) && (LastErrorLabel.Text != ""));
            LastErrorLabel.Height = 32;
            LastErrorLabel.Width = Width;
            Int32 offset = (DisplayOptions.LayoutType == LayoutManager.BetLayoutTypeEnum.Ultra_Slim) ? 40 : 60;
            // The back and lay labels take the half width less 40 on ultra-slim layouts and less
            // 60 otherwise. The position label fills the rest, for example 121 - 60 = 61.
            BookLayLabel.Width = BookBackLabel.Width = RPSLabel.Width - offset;
            BookPanel.Visible = this.DisplayOptions.ShowBook.Value;
            APIStatusPanel.Visible = this.DisplayOptions.ShowAPIInfo.Value;

            this.Height = StatusPanel.Height + ((this.DisplayOptions.ShowBook.Value) ? this.BookPanel.Height : 0) + ((this.DisplayOptions.ShowAPIInfo.Value) ? this.APIStatusPanel.Height : 0);
            APIStatusPanel.BorderStyle = BorderStyle.None;

            MktPositionLabel.TextAlign = ContentAlignment.MiddleCenter;
        }

        protected override MainInfoPanel.InfoControl.InfoControlMenu NewContextMenuStrip
        {
            get
            {
                return new ClockControlMenu(this);
            }
        }

        /// <summary>
        /// The first item toggles the global API refresh suspension, and the next two toggle this
        /// panel's rows. The last three set the error threshold (500 to 2000 in steps of 100),
        /// where errors are shown, and how many seconds (1 to 15) an error is kept.
        /// </summary>
        private class ClockControlMenu : MainInfoPanel.InfoControl.InfoControlMenu
        {
            public ClockControlMenu(MarketStauusControl ctrl)
                : base(ctrl)
            {
                Items.Add(new EnhancedTypeBoolMenuItem(ctrl, TranslationManager.Translate("Market & API Status", "API Refresh"), BetfairAPITask.RecursiveTask.SuspendRefresh, "201", "200"));
                Items.Add(new EnhancedTypeBoolMenuItem(ctrl, TranslationManager.Translate("Market & API Status", "Show Book"), ctrl.DisplayOptions.ShowBook, "14", "212"));
                Items.Add(new EnhancedTypeBoolMenuItem(ctrl, TranslationManager.Translate("Market & API Status", "Show API Info"), ctrl.DisplayOptions.ShowAPIInfo, "42", "218"));
                Items.Add(new EnhancedTypeIntSubMenu(ctrl.DisplayOptions.ErrorThreshold, TranslationManager.Translate("Market & API Status", "API Error Threshold"), 500, 2000, 100, ctrl, "219"));
                Items.Add(new EnhancedTypeEnumSubMenu<ErrorDisplayEnum>(ctrl.DisplayOptions.ErrorDisplay, TranslationManager.Translate("Market & API Status", "Bet Error Display"), "Ladder Menu", "178"));
                Items.Add(new AutoRefreshSubMenu(ctrl.DisplayOptions.ErrorMessageRetain, new Int32[15] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 }, TranslationManager.Translate("Market & API Status", "Retain error messages for..")));
            }
        }

        /// <summary>
        /// Hides the base property with the typed options. The cast yields null if the base holds
        /// options of another type, and NewOptions supplies this type.
        /// </summary>
        public new ClockControlDisplayOptions DisplayOptions
        {
            get
            {
                return base.DisplayOptions as ClockControlDisplayOptions;
            }
        }

        protected override MainInfoPanel.InfoControl.InfoControlDisplayOptions NewOptions
        {
            get
            {
                return new ClockControlDisplayOptions();
            }
        }

        /// <summary>
        /// The book and API rows default to shown, with an error threshold of 1000, errors in this
        /// window and a five-second retain.
        /// </summary>
        public class ClockControlDisplayOptions : MainInfoPanel.InfoControl.InfoControlDisplayOptions
        {
            public BOOL ShowBook = new BOOL(true);

            public BOOL ShowAPIInfo = new BOOL(true);

            public EnhancedType<Int32> ErrorThreshold = new EnhancedType<Int32>(1000);

            public EnhancedType<ErrorDisplayEnum> ErrorDisplay = new EnhancedType<ErrorDisplayEnum>(ErrorDisplayEnum.This_Window);

            public EnhancedType<Int32> ErrorMessageRetain = new EnhancedType<Int32>(5);

            public ClockControlDisplayOptions()
                : base()
            {
                // The panel starts unrolled.
                this.RolledUp.Value = false;
            }

            /// <summary>
            /// Copies every option from another instance after the base copies its own fields. The
            /// argument is expected to be of this same type.
            /// </summary>
            protected override void SetObject(Object obj)
            {
                ClockControlDisplayOptions options = obj as ClockControlDisplayOptions;
                base.SetObject(obj);
                this.ShowBook.Value = options.ShowBook.Value;
                this.ShowAPIInfo.Value = options.ShowAPIInfo.Value;
                this.ErrorThreshold.Value = options.ErrorThreshold.Value;
                this.ErrorDisplay.Value = options.ErrorDisplay.Value;
                this.ErrorMessageRetain.Value = options.ErrorMessageRetain.Value;
            }

            protected override FloatingForm.FloatingControlOptions NewObjectOptions()
            {
                return new ClockControlDisplayOptions();
            }
        }

        public enum ErrorDisplayEnum
        {
            Message_Boxes,
            This_Window
        }

        /// <summary>
        /// Called for price changes on any market and repaints this panel in full.
        /// </summary>
        public override void OnMarketDataUpdated(Market Market)
        {
            SetData();
        }

        /// <summary>
        /// Runs on a worker thread. It downloads and parses the event script, then swaps the shared
        /// clip list under the lock, so readers see either the old list or the new one whole.
        /// </summary>
        void retrieveBetFairClips()
        {
            try
            {
                DecompressWebClient webClient = new DecompressWebClient();
                webClient.Headers.Add("Accept-Encoding", "gzip");
                // The User-Agent header is added only when the login form has one.
                if (frmLogin.userAgent != null)
                    webClient.Headers.Add("User-Agent", frmLogin.userAgent);
                Byte[] rawData = webClient.DownloadData("https://livevideo.betfair.com/quickjscript/events_lib.js");
                // Decodes as ASCII and splits on ";", giving one piece per script statement.
                String[] clipLines = System.Text.Encoding.ASCII.GetString(rawData, 0, rawData.Length).Split(new String[] { ";" }, StringSplitOptions.None);
                List<BetFairClip> newClips = new List<BetFairClip>();
                foreach (String clipLine in clipLines)
                {
                    // Skips empty or blank pieces (such as the line break after the last ";") and
                    // the array declaration, leaving only clip constructor calls.
                    if (String.IsNullOrWhiteSpace(clipLine) || clipLine.TrimStart().StartsWith("var clipsArray"))
                        continue;
                    String line = clipLine + ";";
                    // Removing first and taking the substring second keeps the text between "=new
                    // clip(" (10 characters) and the character before ");". That character is
                    // dropped, along with the ");". For a piece such as x=new clip('a','b'); this
                    // leaves 'a','b. If any other piece has no ");", IndexOf returns -1 and
                    // Remove(-2) throws. The catch below then abandons the whole download, and the
                    // shared list keeps its previous contents.
                    BetFairClip clip = new BetFairClip(line.Remove(line.IndexOf(");") - 1).Substring(line.IndexOf("=new clip(") + 10));
                    // Clips whose provider id is "7" are left out of the list.
                    if (clip.providerId != "7")
                        newClips.Add(clip);
                }
                lock (clips)
                {
                    clips.Clear();
                    clips.AddRange(newClips);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ClockTimer_Tick(Object sender, EventArgs e)
        {
            SetData();
        }

        /// <summary>
        /// Does nothing until a clip has been matched. Otherwise it points the floating video form
        /// at the clip's exchange and market ids, joined by a dot, and unhides it.
        /// </summary>
        private void pictureBox1_DoubleClick(Object sender, EventArgs e)
        {
            if (betFairClip != null)
            {
                String marketId = betFairClip.marketId;
                String exchangeId = betFairClip.exchangeId;
                String providerId = betFairClip.providerId;
                MainInfoPanel.Instance.FloatingVideoForm.marketEventId = exchangeId + "." + marketId;
                MainInfoPanel.Instance.FloatingVideoForm.DisplayOptions.HideMe.Value = false;
            }
        }

        /// <summary>
        /// Toggling suspension raises its change event, which this panel handles with Refresh. The
        /// toolbar is redrawn so its button matches the new state.
        /// </summary>
        private void Label_DoubleClick(Object sender, EventArgs e)
        {
            BetfairAPITask.RecursiveTask.SuspendRefresh.Toggle();
            FloatingForm.Toolbar.RefreshToolBar();
        }

        /// <summary>
        /// Hedges on every click, whether or not the label shows the hedge cursor.
        /// </summary>
        private void MktPositionLabel_Click(Object sender, EventArgs e)
        {
            Ladder.HedgeMarket(Market, BetfairAPIImplementations.PlaceBetSource.MARKET_STATUS_CONTROL_CLICK);
        }

        /// <summary>
        /// Both API labels open the same help topic.
        /// </summary>
        private void APILabel_Click(Object sender, EventArgs e)
        {
            frmLogin.OpenHelpFile.TriggerEvent(new frmLogin.HelpLocater("Betfair Links", "Charges"));
        }

        /// <summary>
        /// Errors that arrive within the retain time of the last shown one are dropped, so one
        /// error stays visible for its full time. The text is then tidied, stored with its time,
        /// and shown as a modal box or in the label with a sound.
        /// </summary>
        private void OnAPIErrorHandler(String error)
        {
            if (error == null)
                return;
            if ((DateTime.Now - LastErrorAt).TotalSeconds <= DisplayOptions.ErrorMessageRetain.Value)
                return;
            error = error.Replace('_', ' ');
            // Strips a trailing " -- " left after underscores become spaces. For example,
            // "CALL_FAILED -- " ends as "CALL FAILED".
            if (error.Length >= 4 && error.Substring(error.Length - 4, 4) == " -- ")
                error = error.Substring(0, error.Length - 4);
            LastErrorLabel.BackColor = Color.Red;
            // The label text is set in message-box mode too. SetData later clears it after the
            // retain time, and DoLayout keeps it hidden in that mode.
            LastErrorLabel.Text = TranslationManager.Translate("API Errors / Status", error);
            LastErrorAt = DateTime.Now;
            if (DisplayOptions.ErrorDisplay == ErrorDisplayEnum.Message_Boxes)
            {
                ErrorMessageBox msgBox = new ErrorMessageBox(TranslationManager.Translate("API Errors / Status", error));
                msgBox.ShowDialog();
                // Message-box mode returns here, so it plays no sound and does not resize the
                // panel.
                return;
            }
            SoundManager.ErrorMessageSound.Play();
            LastErrorLabel.Visible = true;
            APIStatusPanel.Height = 52;
            // Same height total as DoLayout, done here so the panel grows at once rather than
            // waiting for a layout pass.
            this.Height = StatusPanel.Height + ((this.DisplayOptions.ShowBook.Value) ? this.BookPanel.Height : 0) + ((this.DisplayOptions.ShowAPIInfo.Value) ? this.APIStatusPanel.Height : 0);
        }

        /// <summary>
        /// Static, so code anywhere can raise an error and every panel receives it through
        /// OnAPIErrorHandler.
        /// </summary>
        public static VoidEventWithParam<String> APIErrorHandler = new VoidEventWithParam<String>();

        private void retrieveBetFairClips(Object sender, EventArgs e)
        {
            // Only works for Betfair
            if (BetfairAPITask.BetdaqFlag.Value != BetfairAPITask.ProductExchange.Betfair)
                return;

            // Don't start the thread more than once a minute
            if (DateTime.Now.Minute == lastUpdateTime.Minute)
                return;
            // Stamped before the thread starts, so ticks within the same minute skip even while
            // the download is running.
            lastUpdateTime = DateTime.Now;

            // A background thread does not keep the process alive at exit and keeps the download
            // off the UI thread.
            Thread worker = new Thread(new ThreadStart(retrieveBetFairClips))
            {
                IsBackground = true
            };
            worker.Start();
        }

        /// <summary>
        /// Turns on automatic decompression, so the gzip body requested above comes back from
        /// DownloadData already decoded.
        /// </summary>
        private class DecompressWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                System.Net.HttpWebRequest request = base.GetWebRequest(address) as System.Net.HttpWebRequest;
                // The cast assumes an HTTP request, which holds for the https address used above.
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                return request;
            }
        }
    }
}
