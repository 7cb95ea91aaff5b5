using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BetfairAPI.TaskBase;
using FenleVio.CoreDataTypes;

namespace FenleVio.Controls
{
    /// <summary>
    /// The line at the top of the main info bar with the logged-in account's available balance and
    /// exposure. The funds are read with AccountFundsTask on a background thread, whenever the
    /// shown market or runner changes, and shown on the UI thread. A failed read leaves the text
    /// as it was.
    /// </summary>
    public class MainInfoPanelBalanceControl : Label
    {
        private static readonly TimeSpan MinimumInterval = TimeSpan.FromSeconds(2);

        private int reading;
        private DateTime lastRead = DateTime.MinValue;

        public MainInfoPanelBalanceControl()
        {
            AutoSize = false;
            TextAlign = ContentAlignment.MiddleCenter;
            ForeColor = Color.White;
        }

        public void SetMarket(Market market)
        {
            ReadFunds();
        }

        public void SetSelection(Selection selection)
        {
            ReadFunds();
        }

        public void SetNoMarket()
        {
            ReadFunds();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ReadFunds();
        }

        /// <summary>
        /// Only Betfair accounts are read. At most one read runs at a time, and reads come at
        /// least two seconds apart, because a runner change can follow the mouse over the ladders.
        /// </summary>
        private void ReadFunds()
        {
            if (BetfairAPITask.BetdaqFlag.Value != BetfairAPITask.ProductExchange.Betfair || DateTime.Now - lastRead < MinimumInterval)
                return;
            if (Interlocked.Exchange(ref reading, 1) == 1)
                return;
            lastRead = DateTime.Now;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    var funds = new BetfairAPI.ApiNg_Proxy.AccountFundsTask(BetfairAPI.Betfair.Sports.Exchange.BettingExchangeType.UK).Execute();
                    if (funds.ngErrorCode == null && IsHandleCreated && !IsDisposed)
                        BeginInvoke(new MethodInvoker(delegate { ShowFunds(funds.availBalance, funds.exposure); }));
                }
                catch (Exception ex)
                {
                    ErrorManager.LogException(this, "ReadFunds()", ex);
                }
                finally
                {
                    Interlocked.Exchange(ref reading, 0);
                }
            });
        }

        private void ShowFunds(double available, double exposure)
        {
            Text = TranslationManager.Translate("Main Info Bar", "Balance") + ": " + available.ToString("N2") + "   " +
                   TranslationManager.Translate("Main Info Bar", "Exposure") + ": " + exposure.ToString("N2");
        }
    }
}
