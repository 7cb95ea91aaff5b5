using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FenleVio.Controls;
using FenleVio.CoreDataTypes;

namespace FenleVio.CoreDataTypes
{
    /// <summary>
    /// One market in a market-list menu; a click raises MarketSelected, which the main info bar
    /// follows by showing that market. The class also keeps the session's market lists: the
    /// markets shown and not closed since (oldest first) and the last ten shown (newest first).
    /// </summary>
    public class CurrentMarketMenuItem : ToolStripMenuItem
    {
        public static readonly VoidEventWithParam<SelectionDisplayManager> MarketSelected = new VoidEventWithParam<SelectionDisplayManager>();
        public static readonly List<SelectionDisplayManager> OpenMarkets = new List<SelectionDisplayManager>();
        public static readonly List<SelectionDisplayManager> RecentMarkets = new List<SelectionDisplayManager>();
        private const int RecentCount = 10;

        private readonly SelectionDisplayManager manager;

        public CurrentMarketMenuItem(SelectionDisplayManager manager)
            : base(manager.Market.DisplayMarketName)
        {
            this.manager = manager;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            MarketSelected.TriggerEvent(manager);
        }

        /// <summary>
        /// Records the market the bar shows now, if any.
        /// </summary>
        public static void Remember(LayoutManager layout)
        {
            var manager = layout.SelectionDisplayManager;
            if (manager == null || layout.Market == null)
                return;
            if (!OpenMarkets.Contains(manager))
                OpenMarkets.Add(manager);
            RecentMarkets.Remove(manager);
            RecentMarkets.Insert(0, manager);
            if (RecentMarkets.Count > RecentCount)
                RecentMarkets.RemoveAt(RecentCount);
        }

        public static void Forget(Market market)
        {
            OpenMarkets.RemoveAll(m => m.Market == market);
        }
    }

    /// <summary>
    /// A menu entry whose sub-items are markets; it is disabled when it has none. The list is
    /// rebuilt each time the owning menu calls SetMenu before it opens.
    /// </summary>
    public abstract class MarketListMenu : FenleVioToolStripMenuItem<MainInfoPanel>
    {
        protected MarketListMenu(MainInfoPanel panel, string text)
            : base(panel, text) { }

        protected abstract IEnumerable<SelectionDisplayManager> Markets { get; }

        public override void SetMenu()
        {
            DropDownItems.Clear();
            foreach (var manager in Markets.ToList())
                DropDownItems.Add(new CurrentMarketMenuItem(manager));
            Enabled = DropDownItems.Count > 0;
        }
    }

    /// <summary>
    /// The markets open in this session. Building it starts the record of shown and closed
    /// markets.
    /// </summary>
    public class CurrentMarketsSubMenu : MarketListMenu
    {
        public CurrentMarketsSubMenu(MainInfoPanel panel)
            : base(panel, TranslationManager.Translate("Main Info Bar Menu", "Current Markets"))
        {
            MainInfoPanel.MarketChanged.EventHandlers += delegate { CurrentMarketMenuItem.Remember(panel.LayoutManager); };
            Market.MarketClosed.EventHandlers += CurrentMarketMenuItem.Forget;
        }

        protected override IEnumerable<SelectionDisplayManager> Markets { get { return CurrentMarketMenuItem.OpenMarkets; } }
    }

    public class RecentMarketsMenu : MarketListMenu
    {
        public RecentMarketsMenu(MainInfoPanel panel)
            : base(panel, TranslationManager.Translate("Main Info Bar Menu", "Recent Markets")) { }

        protected override IEnumerable<SelectionDisplayManager> Markets { get { return CurrentMarketMenuItem.RecentMarkets; } }
    }

    /// <summary>
    /// The other recent markets of the shown market's event. An event id of 0 means no event.
    /// </summary>
    public class ThisEventMenu : MarketListMenu
    {
        public ThisEventMenu(MainInfoPanel panel)
            : base(panel, TranslationManager.Translate("Main Info Bar Menu", "This Event")) { }

        protected override IEnumerable<SelectionDisplayManager> Markets
        {
            get
            {
                var shown = MenuObject.Market;
                if (shown == null || shown.ParentEventId.ToString() == "0")
                    return Enumerable.Empty<SelectionDisplayManager>();
                return CurrentMarketMenuItem.RecentMarkets.Where(m => m.Market != shown && m.Market.ParentEventId.Equals(shown.ParentEventId));
            }
        }
    }

    /// <summary>
    /// The races listed in a racing tree, each node carrying its market's SelectionDisplayManager
    /// in Tag.
    /// </summary>
    public class NextRacesMenu : MarketListMenu
    {
        private readonly RacingTreeView tree;

        public NextRacesMenu(MainInfoPanel panel, RacingTreeView tree)
            : base(panel, tree.MenuText)
        {
            this.tree = tree;
        }

        protected override IEnumerable<SelectionDisplayManager> Markets
        {
            get { return tree.Nodes.Cast<TreeNode>().Select(n => n.Tag).OfType<SelectionDisplayManager>(); }
        }
    }

    /// <summary>
    /// A tree of the coming races of one sport.
    /// </summary>
    public class RacingTreeView : TreeView
    {
        public readonly string MenuText;

        protected RacingTreeView(string menuText)
        {
            MenuText = TranslationManager.Translate("Main Info Bar Menu", menuText);
        }
    }

    public class HorseRacingTreeView : RacingTreeView
    {
        public static readonly HorseRacingTreeView Instance = new HorseRacingTreeView();

        private HorseRacingTreeView() : base("Next Horse Races") { }
    }

    public class GreyhoundRacingTreeView : RacingTreeView
    {
        public static readonly GreyhoundRacingTreeView Instance = new GreyhoundRacingTreeView();

        private GreyhoundRacingTreeView() : base("Next Greyhound Races") { }
    }

    /// <summary>
    /// Stops showing the shown market and drops it from the open markets.
    /// </summary>
    public class CloseMarketMenu : FenleVioToolStripMenuItem<MainInfoPanel>
    {
        public CloseMarketMenu(MainInfoPanel panel)
            : base(panel, TranslationManager.Translate("Main Info Bar Menu", "Close Market")) { }

        public override void SetMenu()
        {
            Enabled = MenuObject.Market != null;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (MenuObject.Market != null)
                CurrentMarketMenuItem.Forget(MenuObject.Market);
            MenuObject.SetMarket(null);
            MenuObject.Refresh();
        }
    }

    public class CloseAllMarketsMenu : FenleVioToolStripMenuItem<MainInfoPanel>
    {
        public CloseAllMarketsMenu(MainInfoPanel panel)
            : base(panel, TranslationManager.Translate("Main Info Bar Menu", "Close All Markets")) { }

        public override void SetMenu()
        {
            Enabled = CurrentMarketMenuItem.OpenMarkets.Count > 0 || MenuObject.Market != null;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            CurrentMarketMenuItem.OpenMarkets.Clear();
            MenuObject.SetMarket(null);
            MenuObject.Refresh();
        }
    }

    /// <summary>
    /// Shows the tabbed grid window with the shown market.
    /// </summary>
    public class OpenGridMenu : FenleVioToolStripMenuItem<MainInfoPanel>
    {
        public OpenGridMenu(MainInfoPanel panel)
            : base(panel, TranslationManager.Translate("Main Info Bar Menu", "Open Grid")) { }

        public override void SetMenu()
        {
            Enabled = MenuObject.Market != null;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (MenuObject.Market != null)
                MenuObject.TabbedGridForm.ShowMarket(MenuObject.Market.DisplayMarketName);
        }
    }

    /// <summary>
    /// Shows the tabbed ladder window with the shown market.
    /// </summary>
    public class OpenLadderMenu : FenleVioToolStripMenuItem<MainInfoPanel>
    {
        public OpenLadderMenu(MainInfoPanel panel)
            : base(panel, TranslationManager.Translate("Main Info Bar Menu", "Open Ladder")) { }

        public override void SetMenu()
        {
            Enabled = MenuObject.Market != null;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (MenuObject.Market != null)
                MenuObject.TabbedLadderForm.ShowMarket(MenuObject.Market.DisplayMarketName);
        }
    }
}

namespace FenleVio.Controls
{
    /// <summary>
    /// The user's own list of markets for this session, filled from the main info bar menu.
    /// </summary>
    public static class MyMarketsTreeView
    {
        public static readonly List<SelectionDisplayManager> Markets = new List<SelectionDisplayManager>();

        public class AddMarketMenu : FenleVioToolStripMenuItem<MainInfoPanel>
        {
            public AddMarketMenu(MainInfoPanel panel)
                : base(panel, TranslationManager.Translate("Main Info Bar Menu", "Add To My Markets")) { }

            public override void SetMenu()
            {
                var manager = MenuObject.LayoutManager.SelectionDisplayManager;
                Enabled = MenuObject.Market != null && manager != null && !Markets.Contains(manager);
            }

            protected override void OnClick(EventArgs e)
            {
                base.OnClick(e);
                var manager = MenuObject.LayoutManager.SelectionDisplayManager;
                if (MenuObject.Market != null && manager != null && !Markets.Contains(manager))
                    Markets.Add(manager);
            }
        }

        public class MyMarketsMenu : MarketListMenu
        {
            public MyMarketsMenu(MainInfoPanel panel)
                : base(panel, TranslationManager.Translate("Main Info Bar Menu", "My Markets")) { }

            protected override IEnumerable<SelectionDisplayManager> Markets { get { return MyMarketsTreeView.Markets; } }
        }
    }
}
