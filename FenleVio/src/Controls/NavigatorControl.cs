using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Options;

namespace FenleVio.Controls
{
    /// <summary>
    /// The markets open in this session, one clickable line each; a click shows that market. It
    /// shows with or without a market and is the one panel left docked in navigator mode.
    /// </summary>
    public class NavigatorControl : MainInfoPanel.InfoControl
    {
        public enum AfterMarketCloseEnum
        {
            Show,
            Leave_As_Is
        }

        public class NavigatorOptions : InfoControlDisplayOptions
        {
            /// <summary>
            /// Whether the panel is shown and unrolled when the shown market closes.
            /// </summary>
            public EnhancedType<AfterMarketCloseEnum> AfterMarketClose = new EnhancedType<AfterMarketCloseEnum>(AfterMarketCloseEnum.Show);

            protected override void SetObject(object obj)
            {
                base.SetObject(obj);
                AfterMarketClose.Value = (obj as NavigatorOptions).AfterMarketClose.Value;
            }

            protected override FloatingForm.FloatingControlOptions NewObjectOptions() { return new NavigatorOptions(); }
        }

        private class NavigatorMenu : InfoControlMenu
        {
            public NavigatorMenu(NavigatorControl ctrl)
                : base(ctrl)
            {
                Items.Add(new EnhancedTypeEnumSubMenu<AfterMarketCloseEnum>(ctrl.DisplayOptions.AfterMarketClose, TranslationManager.Translate("Navigator Menu", "After Market Close"), "Navigator Menu", "164"));
            }
        }

        private const int LineHeight = 17;

        /// <summary>
        /// Set by a caller that changes this panel's options and refreshes the bar itself: until
        /// the next refresh of this panel, those changes do not refresh the bar.
        /// </summary>
        public bool SuppressMainInfoBarRefresh;

        private readonly List<SelectionDisplayManager> shown = new List<SelectionDisplayManager>();

        public NavigatorControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            Name = HeaderMainText;
            DisplayOptions.HideMe.OnChanged.EventHandlers += OnShowChanged;
            DisplayOptions.RolledUp.OnChanged.EventHandlers += OnShowChanged;
        }

        public new NavigatorOptions DisplayOptions { get { return base.DisplayOptions as NavigatorOptions; } }
        public override string HeaderMainText { get { return "Navigator"; } }
        public override string HelpFile { get { return "Navigator"; } }
        public override bool IsNavigatorControl { get { return true; } }
        protected override InfoControlDisplayOptions NewOptions { get { return new NavigatorOptions(); } }
        protected override InfoControlMenu NewContextMenuStrip { get { return new NavigatorMenu(this); } }

        /// <summary>
        /// Showing, hiding or rolling this panel changes the height of the whole bar.
        /// </summary>
        private void OnShowChanged()
        {
            if (!SuppressMainInfoBarRefresh)
                MainInfoPanel.Refresh();
        }

        /// <summary>
        /// The base refresh reads the data only with a market shown; this list applies without one
        /// too.
        /// </summary>
        public override void Refresh()
        {
            if (ControlContainer != null)
                SetData();
            base.Refresh();
            SuppressMainInfoBarRefresh = false;
        }

        /// <summary>
        /// The lines are rebuilt only when the list changed. With Top docking the line added last
        /// sits at the top, so they are added last to first.
        /// </summary>
        protected override void SetData()
        {
            var open = CurrentMarketMenuItem.OpenMarkets;
            if (!shown.SequenceEqual(open))
            {
                shown.Clear();
                shown.AddRange(open);
                while (Controls.Count > 0)
                    Controls[0].Dispose();
                for (int i = shown.Count - 1; i >= 0; i--)
                {
                    var manager = shown[i];
                    var line = new Label { AutoSize = false, Dock = DockStyle.Top, Height = LineHeight, Cursor = Cursors.Hand, Text = manager.Market.DisplayMarketName };
                    line.Click += delegate { CurrentMarketMenuItem.MarketSelected.TriggerEvent(manager); };
                    Controls.Add(line);
                }
            }
            Header.ItemCount = shown.Count;
        }

        protected override void SetColors()
        {
            BackColor = Palette.Colour("Control Back Color");
            foreach (Control line in Controls)
                line.ForeColor = Color.White;
        }

        protected override void DoLayout()
        {
            Height = shown.Count * LineHeight + Padding.Vertical + 2;
        }
    }
}
