/*
 * Each class here is a text panel built on TextInfoControl. Each one supplies three things: a
 * header title, a fresh options object of its own PanelOptions subclass through NewOptions, and
 * its text through Lines. Three panels return the base's SelectionLine unchanged. The ladder
 * selector reads the selection of the ladder in Ladder.CurrentLadder. The market information panel
 * returns two strings from Market. The remaining panels return NoLines. Every constructor passes
 * the layout manager and the main panel straight to the base.
 */
namespace FenleVio.Controls
{
    /// <summary>
    /// The runner whose traded and available prices the panel is about: the shown runner.
    /// </summary>
    public class TradedAndAvailableControl : TextInfoControl
    {
        /// <summary>
        /// Each panel declares its own options subclass, and PanelOptions is parameterised by that
        /// subclass, so every panel's options are a type of their own.
        /// </summary>
        public class TradedAndAvailableOptions : PanelOptions<TradedAndAvailableOptions> { }

        public TradedAndAvailableControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Traded & Available"; } }
        /// <summary>
        /// A new options object is made on each read of NewOptions; none is cached here.
        /// </summary>
        protected override InfoControlDisplayOptions NewOptions { get { return new TradedAndAvailableOptions(); } }
        /// <summary>
        /// Lines returns the base's SelectionLine unchanged, as the Horse Info and Selection Graph
        /// panels also do.
        /// </summary>
        protected override string[] Lines { get { return SelectionLine; } }
    }

    /// <summary>
    /// The shown runner, for the horse details.
    /// </summary>
    public class HorseInfoControl : TextInfoControl
    {
        /// <summary>
        /// This is an empty subclass; it exists only to give this panel an options type distinct
        /// from the others.
        /// </summary>
        public class HorseInfoOptions : PanelOptions<HorseInfoOptions> { }

        public HorseInfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Horse Info"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new HorseInfoOptions(); } }
        protected override string[] Lines { get { return SelectionLine; } }
    }

    /// <summary>
    /// The shown runner, whose graph the panel is about.
    /// </summary>
    public class SelectionGraphControl : TextInfoControl
    {
        /// <summary>
        /// This is an empty options subclass, kept apart from the other panels' options types.
        /// </summary>
        public class SelectionGraphOptions : PanelOptions<SelectionGraphOptions> { }

        public SelectionGraphControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Selection Graph"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new SelectionGraphOptions(); } }
        protected override string[] Lines { get { return SelectionLine; } }
    }

    /// <summary>
    /// The runner of the ladder the mouse was last over.
    /// </summary>
    public class LadderSelectorControl : TextInfoControl
    {
        /// <summary>
        /// This is an empty options subclass for this panel's NewOptions.
        /// </summary>
        public class LadderSelectorOptions : PanelOptions<LadderSelectorOptions> { }

        public LadderSelectorControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Ladder Selector"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new LadderSelectorOptions(); } }

        protected override string[] Lines
        {
            get
            {
                // CurrentLadder is read once into a local, so the null test and the name lookup
                // below use the same ladder.
                var ladder = Ladder.CurrentLadder;
                // With no current ladder, or a ladder without a selection, the panel gets NoLines.
                // Otherwise it gets exactly one line, that selection's DisplayName.
                return ladder == null || ladder.Selection == null ? NoLines : new[] { ladder.Selection.DisplayName };
            }
        }
    }

    /// <summary>
    /// The shown market's name and status.
    /// </summary>
    public class MarketInformationControl : TextInfoControl
    {
        public class MarketInformationOptions : PanelOptions<MarketInformationOptions> { }

        public MarketInformationControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Market Information"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new MarketInformationOptions(); } }
        /// <summary>
        /// There are always two lines, the display name first and the status second.
        /// </summary>
        protected override string[] Lines { get { return new[] { Market.DisplayMarketName, Market.DisplayMarketStatus }; } }
    }

    // The panels below have no data in the market model; they show their header only.

    public class MarketSPControl : TextInfoControl
    {
        /// <summary>
        /// This is an empty options subclass; like the panels below, this one returns NoLines.
        /// </summary>
        public class MarketSPOptions : PanelOptions<MarketSPOptions> { }

        public MarketSPControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Market SP"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new MarketSPOptions(); } }
        /// <summary>
        /// NoLines is returned on every refresh, so the panel body stays empty.
        /// </summary>
        protected override string[] Lines { get { return NoLines; } }
    }

    /// <summary>
    /// The header text reads "Removed Runners" while the class and options keep the NonRunners
    /// name.
    /// </summary>
    public class NonRunnersControl : TextInfoControl
    {
        public class NonRunnersOptions : PanelOptions<NonRunnersOptions> { }

        public NonRunnersControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Removed Runners"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new NonRunnersOptions(); } }
        /// <summary>
        /// This panel has no lines of its own.
        /// </summary>
        protected override string[] Lines { get { return NoLines; } }
    }

    /// <summary>
    /// This is a header-only panel, following the same pattern as the ones above.
    /// </summary>
    public class ToolsControl : TextInfoControl
    {
        public class ToolsOptions : PanelOptions<ToolsOptions> { }

        public ToolsControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Tools"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new ToolsOptions(); } }
        protected override string[] Lines { get { return NoLines; } }
    }
}

namespace FenleVio.Controls.LiveInfo
{
    /// <summary>
    /// This class lives in the LiveInfo namespace but follows the same header-only pattern,
    /// returning NoLines.
    /// </summary>
    public class LiveScoresWindow : TextInfoControl
    {
        public class LiveScoresOptions : PanelOptions<LiveScoresOptions> { }

        public LiveScoresWindow(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Live Scores"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new LiveScoresOptions(); } }
        protected override string[] Lines { get { return NoLines; } }
    }
}

namespace FenleVio.Controls.psycho
{
    /// <summary>
    /// This class lives in the psycho namespace and follows the same header-only pattern.
    /// </summary>
    public class PsychoInfoControl : TextInfoControl
    {
        public class PsychoInfoOptions : PanelOptions<PsychoInfoOptions> { }

        public PsychoInfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Psycho Mode"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new PsychoInfoOptions(); } }
        protected override string[] Lines { get { return NoLines; } }
    }
}
