using System;
using System.IO;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.TaskBase;
using FenleVio.Controls;
using FenleVio.Forms.LoginCommands;
using Xunit;

namespace FenleVio.Tests
{
    /// <summary>
    /// The login data a test hands to the subscription check.
    /// </summary>
    public class LoginData : ILoginData
    {
        public string AppKey { get; set; } = "app-key";
        public System.Collections.Generic.List<SubscriptionHistory> SubscriptionHistoryList { get; set; }
        public string NewSubscriptionToken { get; set; }
        public bool Terminate { get; set; }
        public bool ShowPaymentPage { get; set; }
        public bool ShowExpiryWarning { get; set; }
    }

    /// <summary>
    /// The program behind the subscription check: alice logs in on the stand-in, the check runs
    /// and refuses (the stand-in has no subscriptions), then the test builds frmMain with its
    /// MainInfoPanel as loggedIn() would.
    /// </summary>
    public static class ProgramFixture
    {
        public static readonly string SettingsFolder = Path.Combine(Path.GetTempPath(), "FenleVio.Tests." + Guid.NewGuid().ToString("N"));

        static frmMain main;

        static ProgramFixture()
        {
            FenleVio.Options.ObjectOptions.SettingsFolder = SettingsFolder;
            new ExchangeFixture();
        }

        public static LoginData LogIn(string user = "alice", string password = "secret1")
        {
            new ExchangeFixture();
            BetfairAPITask.BetdaqFlag.Value = BetfairAPITask.ProductExchange.Betfair;
            var rsp = SportsGlobalTask<object>.Login(user, password, "app-key", "International", BetfairAPITask.ProductExchange.Betfair);
            Assert.Equal(BetfairAPI.Betfair.Sports.Global.LoginErrorEnum.OK, rsp.errorCode);
            var data = new LoginData();
            new LoginProcessorCommand().execute(data);
            Assert.True(data.Terminate);
            return data;
        }

        /// <summary>
        /// The main window, built once for the whole run behind the refused check.
        /// </summary>
        public static frmMain Main
        {
            get
            {
                if (main == null)
                {
                    LogIn();
                    main = Ui.Run(() =>
                    {
                        frmMain.LoggedIn.Value = true;
                        var form = new frmMain(new MainInfoPanel()) { Width = 900, Height = 800 };
                        form.Show();
                        return form;
                    });
                    Ui.Pump();
                }
                return main;
            }
        }

        public static MainInfoPanel Panel
        {
            get { return Ui.Run(() => MainInfoPanel.Instance); }
        }
    }
}
