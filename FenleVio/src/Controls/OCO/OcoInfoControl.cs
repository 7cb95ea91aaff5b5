/*
 * A main-info-panel control that hosts an OcoControl for the current market. SetData gives the
 * OcoControl the market's selections while the market exists and is not closed, and DoLayout sizes
 * this control to match it. When the static BetButtonClicked event fires, the control looks up the
 * chosen selection by display name, works out a price some ticks beyond the stop price, and
 * creates an OcoEntity from the OcoControl's values. Entities are kept in a list until they raise
 * RemoveOcoEntity. Both static handlers are detached in Dispose.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;
using BetTypeEnum = BetfairAPI.Betfair.Sports.Exchange.BetTypeEnum;
using MarketStatusEnum = BetfairAPI.MarketStatusEnum;

namespace FenleVio.Controls.OCO
{
    public class OcoInfoControl : MainInfoPanel.InfoControl
    {
        #region InnerClasses
        /// <summary>
        /// Display options for this control: backing and hedging both default to true, the three
        /// prices to 2, the staking type to Stake, and the tick offsets come with a selected index.
        /// </summary>
        public class OcoInfoControlDisplayOptions : MainInfoPanel.InfoControl.InfoControlDisplayOptions
        {
            public BOOL Backing = new BOOL(true);
            public BOOL Hedging = new BOOL(true);

            public EnhancedType<double> EntryOddsPrice = new EnhancedType<double>(2);
            public EnhancedType<double> ExitOddsPrice = new EnhancedType<double>(2);
            public EnhancedType<double> StopPrice = new EnhancedType<double>(2);

            public EnhancedType<Options.StakingTypeEnum> StakingType = new EnhancedType<Options.StakingTypeEnum>(Options.StakingTypeEnum.Stake);
            public List<int> Ticks = new List<int>();
            public EnhancedType<int> TickIndex = new EnhancedType<int>(0);

            protected override void SetObject(object obj)
            {
                base.SetObject(obj);
            }

            /// <summary>
            /// Returning this type means the base creates options of the subclass, which
            /// DisplayOptions then casts.
            /// </summary>
            protected override FloatingForm.FloatingControlOptions NewObjectOptions()
            {
                return new OcoInfoControlDisplayOptions();
            }
        }
        #endregion

        private OcoControl ocoControl;
        private List<OcoEntity> entities;

        public OcoInfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            this.AutoSize = true;
            this.Name = HeaderMainText;
            Header.ItemCount = -1;
            FloatingForm.canClose = false;

            // The OcoControl is created before SetData and DoLayout, because both use it.
            this.ocoControl = new OcoControl(layout_manager, DisplayOptions);
            this.ocoControl.Dock = DockStyle.Top;

            this.Controls.Add(ocoControl);

            SetData();
            DoLayout();

            // The list has to exist before the handlers below are attached, since BetButtonClicked
            // adds to it.
            entities = new List<OcoEntity>();

            // A static event: every instance of this control creates an entity on any click, until
            // Dispose detaches it.
            OcoControl.BetButtonClicked.EventHandlers += new VoidEvent.VoidDelegate(BetButtonClicked);
            // Also static: every instance is told about every removed entity, and List.Remove does
            // nothing for entities that this instance does not hold.
            OcoEntity.RemoveOcoEntity.EventHandlers += new VoidEventWithParam<OcoEntity>.DataChangedDelegate<OcoEntity>(RemoveOcoEntity);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removal with new delegate instances works because delegates compare equal by
                // target and method.
                OcoControl.BetButtonClicked.EventHandlers -= new VoidEvent.VoidDelegate(BetButtonClicked);
                OcoEntity.RemoveOcoEntity.EventHandlers -= new VoidEventWithParam<OcoEntity>.DataChangedDelegate<OcoEntity>(RemoveOcoEntity);
            }
            base.Dispose(disposing);
        }

        public override string HeaderMainText
        {
            get { return TranslationManager.Translate("OCO", "OCO"); }
        }
        public override bool IsSelectionControl
        {
            get
            {
                return true;
            }
        }
        public OcoInfoControlDisplayOptions DisplayOptions
        {
            // Null when the base options are not of this type.
            get { return (base.DisplayOptions as OcoInfoControlDisplayOptions); }
        }

        protected override MainInfoPanel.InfoControl.InfoControlDisplayOptions NewOptions
        {
            get
            {
                return new OcoInfoControlDisplayOptions();
            }
        }

        public override bool IsGeneralControl
        {
            get
            {
                return true;
            }
        }

        public override string HelpFile
        {
            get
            {
                return "OCO";
            }
        }

        public override bool ShowMe
        {
            get
            {
                // The panel shows only when there is a market and its status is not CLOSED.
                return this.LayoutManager.Market != null &&
                       this.LayoutManager.Market.MarketStatus != MarketStatusEnum.CLOSED;
            }
        }

        protected override void SetColors()
        {
        }

        protected override void SetData()
        {
            if (this.ShowMe)
            {
                this.ocoControl.Selections = this.LayoutManager.Market.selectionDisplayManager.Selections;
            }
            else
            {
                this.ocoControl.Selections = null;
            }
        }

        protected override void DoLayout()
        {
            this.ocoControl.DoLayout();
            this.Height = this.ocoControl.Height;
        }

        private void BetButtonClicked()
        {
            // LayoutManager.Market must be set here. The first selection whose display name
            // matches the control's is used, and if none matches, nothing happens.
            Selection selection = this.LayoutManager.Market.selectionDisplayManager.Selections.Find(delegate(Selection sel)
            {
                return sel.DisplayName == this.ocoControl.SelectionDisplayName;
            });

            if (selection != null)
            {
                // The offset is read from the tick list at TickIndex; an index outside the list
                // throws.
                int ticksOffset = this.ocoControl.Ticks[this.ocoControl.TickIndex];

                double exitPrice = this.ocoControl.StopPrice;

                // The price moves one ladder increment per tick, upwards when backing and
                // downwards when laying; an offset of 0 leaves it at StopPrice.
                for (int count = 0; count < ticksOffset; count++)
                {
                    if (this.ocoControl.Backing)
                    {
                        exitPrice = selection.Market.OddsManager.NextIncrement(exitPrice);
                    }
                    else
                    {
                        exitPrice = selection.Market.OddsManager.PreviousIncrement(exitPrice);
                    }
                }

                BetTypeEnum betType = BetTypeEnum.B;
                if (this.ocoControl.Backing == false)
                {
                    betType = BetTypeEnum.L;
                }

                // The stepped price becomes the entity's thenStopPrice, while StopPrice is passed
                // as is. Constructing the entity submits the entry bet straight away.
                this.entities.Add(
                    new OcoEntity(
                        this.ocoControl.EntryOddsPrice, 
                        this.ocoControl.EntryStake, 
                        this.ocoControl.ExitOddsPrice, 
                        this.ocoControl.StopPrice,
                        exitPrice,
                        this.ocoControl.Hedging, 
                        this.ocoControl.StakingType, 
                        betType, 
                        selection));
            }
        }

        private void RemoveOcoEntity(OcoEntity e)
        {
            if (e != null)
            {
                this.entities.Remove(e);
            }
        }

        private bool selectedSelection(Selection selection)
        {
            return selection.DisplayName == this.ocoControl.SelectionDisplayName;
        }
    }
}
