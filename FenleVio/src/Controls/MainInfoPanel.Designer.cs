using BetfairAPI.TaskBase;
namespace FenleVio.Controls
{
    public partial class MainInfoPanel
    {
        private System.ComponentModel.IContainer components;

        public readonly LayoutManager LayoutManager = new LayoutManager();

        public readonly PanelContainer SubControlPanelContainer = new PanelContainer();

        #region Public Controls

        public readonly FenleVio.Sounds.SoundManagerForm SoundManagerForm = new FenleVio.Sounds.SoundManagerForm();
        public readonly APISettingsForm APISettingsForm = new APISettingsForm();
        public readonly ColourSchemeManagerForm ColourSchemeManagerForm = new ColourSchemeManagerForm();
        public readonly FenleVio.Forms.Shortcuts.ShortCutForm ShortCutForm = new FenleVio.Forms.Shortcuts.ShortCutForm();

        public readonly GridStackForm StackedGridForm = new GridStackForm(
            FenleVio.Options.ObjectOptions<FenleVio.Forms.Floating_Controls.FloatingForm.FloatingControlOptions>.LoadCoreOptions(new GridStackForm.StackedGridFormOptions()) as GridStackForm.StackedGridFormOptions);

        public readonly TabbedGridForm TabbedGridForm = new TabbedGridForm(
            FenleVio.Options.ObjectOptions<FenleVio.Forms.Floating_Controls.FloatingForm.FloatingControlOptions>.LoadCoreOptions(new TabbedGridForm.TabbedGridFormOptions()) as TabbedGridForm.TabbedGridFormOptions);

        public readonly TabbedLadderForm TabbedLadderForm = new TabbedLadderForm(
            FenleVio.Options.ObjectOptions<FenleVio.Forms.Floating_Controls.FloatingForm.FloatingControlOptions>.LoadCoreOptions(new TabbedLadderForm.TabbedLadderFormOptions()) as TabbedLadderForm.TabbedLadderFormOptions);

        public readonly FenleVio.Forms.Floating_Controls.FloatingMarketOverviewForm FloatingMarketOverviewForm;
        public readonly FenleVio.Controls.Dutching.FloatingDutchingForm FloatingDutchingForm;
        public readonly FenleVio.Controls.Video.FloatingVideoForm FloatingVideoForm;
        public readonly FenleVio.Controls.InRunning.InRunningForm InRunningForm;

        public readonly FenleVio.Controls.RaceTimer.RaceTimeManagerForm RaceTimeManagerForm;
        public readonly FenleVio.Controls.OCO.OcoInfoControl OcoInfoControl;
        public readonly FenleVio.Controls.psycho.PsychoInfoControl PsychoInfoControl;
        public readonly FenleVio.Controls.LiveInfo.LiveScoresWindow LiveInfoWindow;
        public readonly FenleVio.Controls.HeadToHead.FloatingHeadToHead FloatingHeadToHead;
        
        #endregion

        #region Public Controls
        public readonly MatchedBettingInfoControl MatchedBettingInfoControl;
        public readonly UnmatchedSPBetsControl UnmatchedSPBetsControl;
        public readonly UnmatchedBetsControl UnmatchedBetsControl;
        public readonly MatchedBetsControl MatchedBetsControl;
        public readonly PlaceBetsControl PlaceBetsControl;
        public readonly PlaceBetsControl PlaceSPBetsControl;
        public readonly MarketInformationControl EventRulesControl;
        public readonly SelectionGraphControl SelectionGraphControl;
        public readonly NonRunnersControl RemovedRunnersControl;
        public readonly TradedAndAvailableControl TradedAndAvailableControl;
        public readonly MarketSPControl MarketSPControl;
        public readonly ProfitLossControl ProfitLossControl;
        public readonly NavigatorControl NavigatorControl;
        public readonly HorseRacingLiveInfoControl HorseRacingLiveInfoControl;
        public readonly HorseRacingQuickResultsControl HorseRacingQuickResultsControl;
        public readonly MarketStauusControl MarketStauusControl;
        public readonly ToolsControl ToolsControl;
        public readonly FenleVio.Controls.PendingBets.PendingBetsControlObjects.PendingBetsControl PendingBetsControl;
        public readonly HorseInfoControl HorseInfoControl;
        public readonly LadderSelectorControl LadderSelectorControl;
        #endregion

        private System.Windows.Forms.Panel panel_header;
        private MainInfoPanelBalanceControl BalanceControl;

        private bool IsRefreshing = false;

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair && !FloatingVideoForm.Disposing)
                FloatingVideoForm.Dispose();

            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.panel_header = new System.Windows.Forms.Panel();

            this.BalanceControl = new MainInfoPanelBalanceControl();

            this.panel_header.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_header
            // 
            this.panel_header.Controls.Add(this.BalanceControl);
            this.panel_header.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_header.Location = new System.Drawing.Point(0, 0);
            this.panel_header.Name = "panel_header";
            this.panel_header.Size = new System.Drawing.Size(414, 19);
            this.panel_header.TabIndex = 0;

            // 
            // BalanceControl
            // 
            this.BalanceControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.BalanceControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BalanceControl.Location = new System.Drawing.Point(0, 0);
            this.BalanceControl.Name = "lbl_Description";
            this.BalanceControl.Size = new System.Drawing.Size(414, 19);
            this.BalanceControl.TabIndex = 0;

            this.AutoScroll = false;
            
            this.Controls.Add(this.panel_header);
            this.Name = "BetDisplayControl";
            this.Size = new System.Drawing.Size(414, 19);
            
            this.panel_header.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
