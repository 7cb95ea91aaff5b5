using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Options;

namespace FenleVio.Controls
{
    /// <summary>
    /// What the main info bar shows (market, runner) and how its panels are ordered and sized.
    /// </summary>
    public class LayoutManager
    {
        public enum BetLayoutTypeEnum { Standard, Slim, List, Ultra_Slim }

        /// <summary>
        /// The panels in top-to-bottom order, by key. Reordering writes each panel's key into its
        /// saved view order.
        /// </summary>
        public class InfoControlsList : SortedList<int, MainInfoPanel.InfoControl>
        {
            public static readonly VoidEvent ListChanged = new VoidEvent();
            private readonly bool market;

            public InfoControlsList(bool market)
            {
                this.market = market;
            }

            /// <summary>
            /// Puts moved just above or below target.
            /// </summary>
            public void MoveTo(MainInfoPanel.InfoControl moved, MainInfoPanel.InfoControl target, bool below)
            {
                var order = new List<MainInfoPanel.InfoControl>(Values);
                if (moved == target || !order.Remove(moved) || !order.Contains(target))
                    return;
                order.Insert(order.IndexOf(target) + (below ? 1 : 0), moved);
                SetOrder(order);
            }

            public void MoveToBottom(MainInfoPanel.InfoControl moved)
            {
                var order = new List<MainInfoPanel.InfoControl>(Values);
                if (!order.Remove(moved))
                    return;
                order.Add(moved);
                SetOrder(order);
            }

            /// <summary>
            /// Exchanges the panels at two keys (a free key just takes the panel); save also
            /// writes the view orders.
            /// </summary>
            public void Swap(int keyA, int keyB, bool save)
            {
                if (keyA == keyB || !ContainsKey(keyA))
                    return;
                var a = this[keyA];
                MainInfoPanel.InfoControl b;
                Remove(keyA);
                if (TryGetValue(keyB, out b))
                {
                    Remove(keyB);
                    Add(keyA, b);
                }
                Add(keyB, a);
                if (save)
                    SaveOrder();
            }

            private void SetOrder(List<MainInfoPanel.InfoControl> order)
            {
                Clear();
                for (int i = 0; i < order.Count; i++)
                    Add(i, order[i]);
                SaveOrder();
                ListChanged.TriggerEvent();
            }

            private void SaveOrder()
            {
                foreach (var kvp in this)
                {
                    if (market)
                        kvp.Value.DisplayOptions.MarketViewOrder = kvp.Key;
                    else
                        kvp.Value.DisplayOptions.SelectionViewOrder = kvp.Key;
                    kvp.Value.DisplayOptions.Save();
                }
            }
        }

        public static readonly Font StandardFont = new Font("Tahoma", 8.25f, FontStyle.Regular);
        public static readonly Font BoldFont = new Font("Tahoma", 8.25f, FontStyle.Bold);

        public Market Market { get; set; }
        public Selection Selection { get; set; }
        public SelectionDisplayManager SelectionDisplayManager { get; set; }
        public readonly InfoControlsList MarketControls = new InfoControlsList(true);
        public readonly InfoControlsList SelectionControls = new InfoControlsList(false);

        /// <summary>
        /// Bets are placed on one runner at a time.
        /// </summary>
        public bool SingleSelectionOnly
        {
            get { return ApplicationOptionsManager.ApplicationOptions.SingleSelectionOnly.Value; }
        }

        /// <summary>
        /// The panel width in pixels for a layout.
        /// </summary>
        public int ControlWidth(BetLayoutTypeEnum layout)
        {
            switch (layout)
            {
                case BetLayoutTypeEnum.Slim: return 300;
                case BetLayoutTypeEnum.List: return 500;
                case BetLayoutTypeEnum.Ultra_Slim: return 220;
                default: return 410;
            }
        }

        /// <summary>
        /// Adds the bar-wide layout choice and the single-runner switch to the bar's menu.
        /// </summary>
        public void PopulateContextMenu(ToolStripItemCollection items, MainInfoPanel panel)
        {
            items.Add(new ToolStripSeparator());
            items.Add(new LayoutTypeSubMenu(ApplicationOptionsManager.ApplicationOptions.Layout, null));
            items.Add(new EnhancedTypeBoolMenuItem(panel, TranslationManager.Translate("Main Info Bar Menu", "Single Selection Only"),
                ApplicationOptionsManager.ApplicationOptions.SingleSelectionOnly, "14", "14"));
        }
    }
}
