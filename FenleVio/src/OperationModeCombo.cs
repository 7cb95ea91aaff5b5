/*
 * A drop-down of operation modes, filled according to which exchange is active. Selecting a mode
 * updates shared state that other code reads: the stored operation mode, the training flag, the
 * simulator balance and the Betdaq host name. getAppString depends on the training flag being set
 * by that selection.
 */
using System;
using BetfairAPI;
using BetfairAPI.Betfair_Simulator;
using System.Windows.Forms;
using System.Drawing;
using BetfairAPI.TaskBase;
using FenleVio.Options;
using FenleVio.CoreDataTypes;
using FenleVio.Forms;

namespace FenleVio
{
    public class OperationModeCombo : ComboBox
    {
        public OperationModeCombo()
        {
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            // Which modes are offered depends on the exchange flag being set before the combo is
            // built. Any value not listed leaves the list empty.
            switch (BetfairAPITask.BetdaqFlag.Value)
            {
                case BetfairAPITask.ProductExchange.Betfair:
                    this.Items.Add(ApplicationOptions.OperationModeEnum.Betfair_Live);
                    this.Items.Add(ApplicationOptions.OperationModeEnum.Betfair_Training_Mode);
                    break;
                
                case BetfairAPITask.ProductExchange.Betdaq:
                    this.Items.Add(ApplicationOptions.OperationModeEnum.Betdaq_COM);
                    this.Items.Add(ApplicationOptions.OperationModeEnum.Betdaq_UK);
                    break;
                case BetfairAPITask.ProductExchange.Matchbook:
                    this.Items.Add(ApplicationOptions.OperationModeEnum.Matchbook);
                    break;
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            StringFormat format = new StringFormat(StringFormatFlags.NoClip);
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Near;
            e.DrawBackground();
            using (Brush brush = new SolidBrush((e.State & DrawItemState.Focus) == DrawItemState.Focus ? Color.White : Color.Black))
            {
                e.Graphics.DrawString(TranslationManager.Translate("Login Form", this.Items[e.Index].ToString().Replace('_',' ')), Font, brush, e.Bounds, format);
            }
            format.Dispose();

            base.OnDrawItem(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // This must come first, because the following statements read the stored mode back
            // instead of using SelectedItem.
            ApplicationOptionsManager.ApplicationOptions.OperationMode.Value =
                (ApplicationOptions.OperationModeEnum)SelectedItem;

            // Training is on only for Betfair_Training_Mode, and every other mode turns it off.
            BetfairAPITask.TrainingMode.Value =
                ApplicationOptionsManager.ApplicationOptions.OperationMode.Value ==
                    ApplicationOptions.OperationModeEnum.Betfair_Training_Mode;

            // The simulator balance is reset to the configured training bank on every selection,
            // including live modes.
            BetfairSimulator.SetAccountBalance(
                ApplicationOptionsManager.ApplicationOptions.TrainingModeBank.Value);

            // Only Betdaq_COM gets the .com host. Every other mode, including the Betfair and
            // Matchbook ones, sets the .co.uk host.
            BetfairAPITask.BetdaqDomain.Value =
                ApplicationOptionsManager.ApplicationOptions.OperationMode.Value ==
                ApplicationOptions.OperationModeEnum.Betdaq_COM
                    ? "gbextrader.betdaq.com"
                    : "gbextrader.betdaq.co.uk";

            base.OnSelectedIndexChanged(e);
        }

        public string getAppString()
        {
            // The result depends on the TrainingMode flag last set in OnSelectedIndexChanged.
            return BetfairAPITask.TrainingMode.Value ? "YOUR_APP_KEY" : "YOUR_APP_KEY";
        }
    }
}
