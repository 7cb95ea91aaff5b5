using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Options;

namespace FenleVio.Forms.Floating_Controls
{
    /// <summary>
    /// Options of a plain floating window; new ones start hidden.
    /// </summary>
    public abstract class HiddenFormOptions<T> : FloatingForm.FloatingControlOptions where T : HiddenFormOptions<T>, new()
    {
        protected HiddenFormOptions()
        {
            HideMe.Value = true;
        }

        protected override FloatingForm.FloatingControlOptions NewObjectOptions()
        {
            return new T();
        }
    }

    /// <summary>
    /// A floating window with a caption and one body control filling it. The base shows and
    /// hides it through its options' HideMe.
    /// </summary>
    public class PlainFloatingForm : FloatingForm
    {
        private readonly string caption;

        public PlainFloatingForm(FloatingControlOptions options, string caption, Control body)
            : base(options)
        {
            this.caption = caption;
            Text = caption;
            ClientSize = new System.Drawing.Size(320, 240);
            if (body != null)
            {
                body.Dock = DockStyle.Fill;
                Controls.Add(body);
                body.BringToFront();
            }
        }

        /// <summary>
        /// Names what the window shows after its caption.
        /// </summary>
        protected void SetSubject(string subject)
        {
            Text = string.IsNullOrEmpty(subject) ? caption : caption + " - " + subject;
        }

        /// <summary>
        /// Shows the window for the named market.
        /// </summary>
        public void ShowMarket(string marketName)
        {
            SetSubject(marketName);
            DisplayOptions.HideMe.Value = false;
        }
    }

    public class FloatingMarketOverviewForm : PlainFloatingForm
    {
        public class FloatingMarketOverviewOptions : HiddenFormOptions<FloatingMarketOverviewOptions> { }

        public FloatingMarketOverviewForm(FloatingMarketOverviewOptions options, FenleVio.Graphs.MarketOverviewControl overview)
            : base(options, TranslationManager.Translate("Main Info Bar Menu", "Market Overview"), overview) { }
    }

    /// <summary>
    /// The one graph window, made by Initialise with its saved options.
    /// </summary>
    public class FloatingGraphForm : PlainFloatingForm
    {
        public class FloatingGraphOptions : HiddenFormOptions<FloatingGraphOptions> { }

        public static FloatingGraphForm Instance;

        public FloatingGraphForm(FloatingGraphOptions options)
            : base(options, TranslationManager.Translate("Control Name", "Graph"), null) { }

        public static void Initialise()
        {
            if (Instance == null)
                Instance = new FloatingGraphForm(ObjectOptions<FloatingForm.FloatingControlOptions>.LoadCoreOptions(new FloatingGraphOptions()) as FloatingGraphOptions);
        }
    }
}

namespace FenleVio.Graphs
{
    /// <summary>
    /// The body of the market overview window.
    /// </summary>
    public class MarketOverviewControl : Panel { }
}

namespace FenleVio.Controls
{
    public class GridStackForm : PlainFloatingForm
    {
        public class StackedGridFormOptions : HiddenFormOptions<StackedGridFormOptions> { }

        public GridStackForm(StackedGridFormOptions options)
            : base(options, TranslationManager.Translate("Control Name", "Stacked Grids"), null) { }
    }

    public class TabbedGridForm : PlainFloatingForm
    {
        public class TabbedGridFormOptions : HiddenFormOptions<TabbedGridFormOptions> { }

        public TabbedGridForm(TabbedGridFormOptions options)
            : base(options, TranslationManager.Translate("Control Name", "Tabbed Grids"), null) { }
    }

    public class TabbedLadderForm : PlainFloatingForm
    {
        public class TabbedLadderFormOptions : HiddenFormOptions<TabbedLadderFormOptions> { }

        public TabbedLadderForm(TabbedLadderFormOptions options)
            : base(options, TranslationManager.Translate("Control Name", "Tabbed Ladders"), null) { }
    }
}

namespace FenleVio.Controls.Dutching
{
    public class FloatingDutchingForm : PlainFloatingForm
    {
        public class FloatingDutchingOptions : HiddenFormOptions<FloatingDutchingOptions> { }

        public FloatingDutchingForm(FloatingDutchingOptions options, DutchingPanel panel)
            : base(options, TranslationManager.Translate("Main Info Bar Menu", "Multi Bet Tool"), panel) { }
    }

    /// <summary>
    /// The body of the multi bet tool window.
    /// </summary>
    public class DutchingPanel : Panel { }
}

namespace FenleVio.Controls.RaceTimer
{
    public class RaceTimeManagerForm : PlainFloatingForm
    {
        public class RaceTimeManagerFormOptions : HiddenFormOptions<RaceTimeManagerFormOptions> { }

        public RaceTimeManagerForm(RaceTimeManagerFormOptions options)
            : base(options, TranslationManager.Translate("Control Name", "Race Time Manager"), null) { }
    }
}

namespace FenleVio.Controls.HeadToHead
{
    public class FloatingHeadToHead : PlainFloatingForm
    {
        public class FloatingHeadToHeadOptions : HiddenFormOptions<FloatingHeadToHeadOptions> { }

        public FloatingHeadToHead(FloatingHeadToHeadOptions options)
            : base(options, TranslationManager.Translate("Main Info Bar Menu", "Head To Head"), null) { }
    }
}

namespace FenleVio.Controls.Video
{
    /// <summary>
    /// The live video window. The market status panel sets marketEventId (the Betfair market id,
    /// "exchangeId.marketId") and then shows the window.
    /// </summary>
    public class FloatingVideoForm : PlainFloatingForm
    {
        public class FloatingVideoOptions : HiddenFormOptions<FloatingVideoOptions> { }

        private readonly VideoControl3 video;

        public FloatingVideoForm(FloatingVideoOptions options, VideoControl3 video)
            : base(options, TranslationManager.Translate("Main Info Bar Menu", "Betfair Live Video"), video)
        {
            this.video = video;
        }

        public string marketEventId
        {
            get { return video.MarketId; }
            set
            {
                video.MarketId = value;
                SetSubject(value);
            }
        }
    }

    /// <summary>
    /// The video area. No video player runs here, so it shows the id of the market it is set to.
    /// </summary>
    public class VideoControl3 : Panel
    {
        private readonly Label label = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public VideoControl3()
        {
            Controls.Add(label);
        }

        public string MarketId
        {
            get { return label.Text; }
            set { label.Text = value; }
        }
    }
}
