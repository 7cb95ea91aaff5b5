using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BetfairAPI.Betfair.Sports.Exchange;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Options;

namespace FenleVio.Controls
{
    /// <summary>
    /// A table of the shown market's matched bets, one row per matched bet or matched part of a
    /// bet: runner, odds and stake, shaded in the back or lay colour of its side.
    /// </summary>
    public class MatchedBetsControl : MainInfoPanel.TableInfoControl
    {
        public class MatchedBetsOptions : TableDisplayOptions
        {
            protected override FloatingForm.FloatingControlOptions NewObjectOptions() { return new MatchedBetsOptions(); }
        }

        private const int NumberWidth = 60;
        private List<BetDisplayLine> lines = new List<BetDisplayLine>();

        public MatchedBetsControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            Name = HeaderMainText;
            Market.BetsChanged.EventHandlers += OnMarketDataUpdated;
        }

        public override string HeaderMainText { get { return "Matched Bets"; } }
        public override string HelpFile { get { return "Matched Bets"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new MatchedBetsOptions(); } }
        protected override InfoControlMenu NewContextMenuStrip { get { return new TablePanelMenu(this); } }

        /// <summary>
        /// The matched lines of every runner of the market (selection null), or of one runner.
        /// </summary>
        public static List<BetDisplayLine> MatchedLines(Market market, Selection selection)
        {
            var list = new BetDisplayLine.BDL_List(market.selectionDisplayManager);
            market.GetMatchedBetDisplayItems(list, true, selection);
            return list;
        }

        protected override void SetData()
        {
            lines = MatchedLines(Market, null);
            Header.ItemCount = lines.Count;
        }

        protected override void SetColors()
        {
            BackColor = Palette.Colour("Header Dark Shade");
            HeaderBackgroundBrush.Color = Palette.Colour("Header Dark Shade");
            HeaderTextBrush.Color = Color.White;
            DetailTextBrush.Color = Color.Black;
            DetailBackBrush.Color = Palette.Colour("Back Button");
            DetailLayBrush.Color = Palette.Colour("Lay Button");
            GridPen.Color = Color.Gray;
        }

        protected override void DoLayout()
        {
            RowHeight = 16;
            ColumnNameHeight = 18;
            DoTableLayout();
        }

        protected override void Draw_Table(Graphics g)
        {
            int nameWidth = TableWidth - 2 * NumberWidth;
            int x = TableLeft;
            DrawColumn(g, ref x, TranslationManager.Translate("Matched Bets", "Selection"), nameWidth, HeaderBackgroundBrush, HeaderTextBrush, StringFormat_Left_Center, true);
            DrawColumn(g, ref x, TranslationManager.Translate("Matched Bets", "Odds"), NumberWidth, HeaderBackgroundBrush, HeaderTextBrush, StringFormat_Center_Center, true);
            DrawColumn(g, ref x, TranslationManager.Translate("Matched Bets", "Stake"), NumberWidth, HeaderBackgroundBrush, HeaderTextBrush, StringFormat_Center_Center, true);

            int y = TableTop + ColumnNameHeight;
            foreach (BetDisplayLine line in lines)
            {
                var fill = line.BetType == BetTypeEnum.B ? DetailBackBrush : DetailLayBrush;
                x = TableLeft;
                DrawCell(g, ref x, y, line.Selection.DisplayName, nameWidth, fill, StringFormat_Left_Center);
                DrawCell(g, ref x, y, line.Price.ToString("0.00"), NumberWidth, fill, StringFormat_Center_Center);
                DrawCell(g, ref x, y, line.Size.ToString("0.00"), NumberWidth, fill, StringFormat_Center_Center);
                y += RowHeight;
                if (DisplayOptions.ShowHorizontalLines.Value)
                    g.DrawLine(GridPen, TableLeft, y, TableRight, y);
            }
            DrawTableBorder(g, true);
        }
    }

    /// <summary>
    /// The shown runner's matched bets in one line: how many and their total stake.
    /// </summary>
    public class MatchedBettingInfoControl : TextInfoControl
    {
        public class MatchedBettingInfoOptions : PanelOptions<MatchedBettingInfoOptions> { }

        public MatchedBettingInfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            Market.BetsChanged.EventHandlers += OnMarketDataUpdated;
        }

        public override string HeaderMainText { get { return "Matched Betting Info"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new MatchedBettingInfoOptions(); } }

        protected override string[] Lines
        {
            get
            {
                var selection = LayoutManager.Selection;
                if (selection == null)
                    return NoLines;
                var lines = MatchedBetsControl.MatchedLines(Market, selection);
                return new[] { selection.DisplayName + ": " + lines.Count + " " + TranslationManager.Translate("Matched Bets", "matched") + ", " + lines.Sum(l => l.Size).ToString("0.00") };
            }
        }
    }

    /// <summary>
    /// The runners of the shown market that have unmatched bets, with how many each.
    /// </summary>
    public class UnmatchedBetsControl : TextInfoControl
    {
        public class UnmatchedBetsOptions : PanelOptions<UnmatchedBetsOptions> { }

        public UnmatchedBetsControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            Market.BetsChanged.EventHandlers += OnMarketDataUpdated;
        }

        public override string HeaderMainText { get { return "Unmatched Bets"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new UnmatchedBetsOptions(); } }

        protected override string[] Lines
        {
            get
            {
                return Market.Selections.Where(s => s.BetManager.UnmatchedBets.Count > 0)
                    .Select(s => s.DisplayName + ": " + s.BetManager.UnmatchedBets.Count + " " + TranslationManager.Translate("Unmatched Bets", "unmatched")).ToArray();
            }
        }
    }

    /// <summary>
    /// Unmatched SP bets. The market model keeps no SP bets apart from exchange bets, so this
    /// panel lists none and shows its header only.
    /// </summary>
    public class UnmatchedSPBetsControl : TextInfoControl
    {
        public class UnmatchedSPBetsOptions : PanelOptions<UnmatchedSPBetsOptions> { }

        public UnmatchedSPBetsControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Unmatched SP Bets"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new UnmatchedSPBetsOptions(); } }
        protected override string[] Lines { get { return NoLines; } }
    }

    /// <summary>
    /// The runners toggled for betting (PlaceBetControl.OnBetToggle) in the shown market, one line
    /// each; toggling a listed runner again removes it. This panel takes exchange bets,
    /// PlaceSPBetsControl takes the other categories.
    /// </summary>
    public class PlaceBetsControl : TextInfoControl
    {
        public class PlaceBetsOptions : PanelOptions<PlaceBetsOptions> { }

        private readonly List<Selection> toggled = new List<Selection>();

        public PlaceBetsControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            PlaceBetControl.OnBetToggle.EventHandlers += OnBetToggle;
        }

        public override string HeaderMainText { get { return "Place Bets"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new PlaceBetsOptions(); } }

        protected virtual bool Takes(BetCategoryTypeEnum category)
        {
            return category == BetCategoryTypeEnum.EX;
        }

        private void OnBetToggle(PlaceBetToggleEventInfo info)
        {
            if (info.Selection == null || !Takes(info.BetCategoryType))
                return;
            if (!toggled.Remove(info.Selection))
                toggled.Add(info.Selection);
            Refresh();
        }

        /// <summary>
        /// Removes every toggled runner.
        /// </summary>
        public void HideAll()
        {
            toggled.Clear();
            Refresh();
        }

        protected override string[] Lines
        {
            get { return toggled.Where(s => s.Market == Market).Select(s => s.DisplayName).ToArray(); }
        }
    }

    /// <summary>
    /// The place-bets panel of the SP (and any other non-exchange) bet categories.
    /// </summary>
    public class PlaceSPBetsControl : PlaceBetsControl
    {
        public class PlaceSPBetsOptions : PanelOptions<PlaceSPBetsOptions> { }

        public PlaceSPBetsControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel) { }

        public override string HeaderMainText { get { return "Place SP Bets"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new PlaceSPBetsOptions(); } }

        protected override bool Takes(BetCategoryTypeEnum category)
        {
            return category != BetCategoryTypeEnum.EX;
        }
    }

    /// <summary>
    /// The shown market's book profit or loss, in the positive or negative colour. It follows the
    /// market's bets and the runners toggled in the place-bets panel.
    /// </summary>
    public class ProfitLossControl : TextInfoControl
    {
        public class ProfitLossOptions : PanelOptions<ProfitLossOptions> { }

        public ProfitLossControl(LayoutManager layout_manager, PlaceBetsControl placeBetsControl, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            Market.BetsChanged.EventHandlers += OnMarketDataUpdated;
            // The place-bets panel changes size whenever a runner is toggled in or out.
            placeBetsControl.SizeChanged += delegate { Refresh(); };
        }

        public override string HeaderMainText { get { return "Profit & Loss"; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new ProfitLossOptions(); } }

        protected override string[] Lines
        {
            get { return new[] { TranslationManager.Translate("Profit & Loss", "Book") + ": " + Market.DisplayBookProfitLoss }; }
        }

        protected override void SetColors()
        {
            base.SetColors();
            if (Market != null)
                Body.ForeColor = Palette.Colour(Market.BookProfitLoss >= 0.0D ? "Positive Value Color" : "Negative Value Color");
        }
    }
}
