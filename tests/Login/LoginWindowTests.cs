/*
 * Drives the login form against the exchange server that ExchangeFixture runs. Every test goes
 * through WithLogin. It first saves the static login, exchange and option state. It then builds
 * and shows frmLogin while Ui.AnswerDialogs records each dialog raised, and passes the form and
 * those texts to the test. Afterwards it disposes the form on the UI thread and puts the saved
 * state back. Get, Items and LogIn find controls by Name and touch them only through Ui.Run, and
 * reflection reaches private state where a test needs it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.Betfair.Sports.Global;
using BetfairAPI.Betfair_Simulator;
using BetfairAPI.TaskBase;
using FenleVio.CoreDataTypes;
using FenleVio.Options;
using Ionic.Zip;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace FenleVio.Tests.Login
{
    /// <summary>
    /// The login window as Program.Main opens it, against the exchange stand-in.
    /// </summary>
    [Collection("Exchange")]
    public class LoginWindowTests
    {
        /// <summary>
        /// Shorthand for the options object the form reads and writes, so tests can check its
        /// effects directly.
        /// </summary>
        static ApplicationOptions Options => ApplicationOptionsManager.ApplicationOptions;

        public LoginWindowTests()
        {
            // Reading SettingsFolder runs ProgramFixture's static constructor before any form is
            // built; that constructor sets the options folder and creates the exchange fixture.
            Assert.NotNull(ProgramFixture.SettingsFolder);
        }

        /// <summary>
        /// Builds and shows frmLogin (answering its dialogs) on the given exchange, runs the test,
        /// then drops the window with its OpenHelpFile handler and restores the shared state.
        /// </summary>
        static void WithLogin(Action<frmLogin, List<string>> test, string user = null, string password = null, string auto = null,
            BetfairAPITask.ProductExchange exchange = BetfairAPITask.ProductExchange.Betfair)
        {
            // All of these values are static and shared between tests, so they are captured before
            // the form can change them and restored in the finally block.
            var handlers = frmLogin.OpenHelpFile.EventHandlers;
            var ssoid = WebClientDelegate.SSOID;
            var loggedIn = frmMain.LoggedIn.Value;
            var domain = BetfairAPITask.BetdaqDomain.Value;
            var bank = Options.TrainingModeBank.Value;
            var language = Options.Language;
            var nationality = Options.Nationality.Value;
            frmLogin form = null;
            try
            {
                // With the list emptied, the only OpenHelpFile handlers during the test are those
                // the new form adds. Restoring the saved list after disposal removes them again,
                // so later help events never reach a disposed form.
                frmLogin.OpenHelpFile.EventHandlers = null;
                frmMain.LoggedIn.Value = false;
                BetfairAPITask.BetdaqFlag.Value = exchange;
                // Construction and Show both run inside AnswerDialogs, so a form built with auto
                // set logs in here and its dialogs end up in texts.
                var texts = Ui.AnswerDialogs(() => { form = new frmLogin(user, password, auto); form.Show(); });
                test(form, texts);
            }
            finally
            {
                // The form is created on the UI thread, so it is disposed there; form is still
                // null if the constructor threw.
                Ui.Run(() =>
                {
                    form?.Dispose();
                    frmLogin.OpenHelpFile.EventHandlers = handlers;
                });
                // Exchange, operation mode and training mode go back to fixed Betfair live values
                // rather than saved ones.
                BetfairAPITask.BetdaqFlag.Value = BetfairAPITask.ProductExchange.Betfair;
                Options.OperationMode.Value = ApplicationOptions.OperationModeEnum.Betfair_Live;
                BetfairAPITask.TrainingMode.Value = false;
                BetfairAPITask.BetdaqDomain.Value = domain;
                Options.TrainingModeBank.Value = bank;
                Options.Language = language;
                // The translation code is set to the lowercase form of the restored language code.
                TranslationManager.LanguageCode.Value = language.ToLower();
                Options.Nationality.Value = nationality;
                WebClientDelegate.SSOID = ssoid;
                frmMain.LoggedIn.Value = loggedIn;
            }
        }

        /// <summary>
        /// Searches all controls under the form for the first T with that Name; First throws when
        /// none matches, which fails the test.
        /// </summary>
        static T Get<T>(frmLogin form, string name) where T : Control
        {
            return Ui.Run(() => Ui.All(form).OfType<T>().First(c => c.Name == name));
        }

        /// <summary>
        /// Returns each item's ToString text, read on the UI thread.
        /// </summary>
        static string[] Items(ComboBox combo)
        {
            return Ui.Run(() => combo.Items.Cast<object>().Select(i => i.ToString()).ToArray());
        }

        /// <summary>
        /// Types the credentials and clicks LoginButton, returning the texts of the dialogs the
        /// click raises, or an empty list when none appears.
        /// </summary>
        static List<string> LogIn(frmLogin form, string user, string password)
        {
            var name = Get<TextBox>(form, "UserNameTextBox");
            var pass = Get<TextBox>(form, "PasswordTextBox");
            var button = Get<Button>(form, "LoginButton");
            Ui.Run(() => { name.Text = user; pass.Text = password; });
            return Ui.AnswerDialogs(button.PerformClick);
        }

        [Fact]
        public void LanguageListIsFilledAndAChoiceRetranslates()
        {
            WithLogin((form, _) =>
            {
                var combo = Get<ComboBox>(form, "LanguageComboBox");
                // Exactly these two languages, in this order, and the form starts on English,
                // whose Betfair code is EN.
                Assert.Equal(new[] { "English", "Čeština" }, Items(combo));
                Assert.Equal("EN", Ui.Run(() => form.LanguageData.BetfairLanguageCode));
                // Choosing the second entry must both store CZ in the options and retranslate the
                // open form's labels.
                Ui.Run(() => combo.SelectedIndex = 1);
                Assert.Equal("CZ", Options.Language);
                Assert.Equal("Uživatelské jméno Betfair", Get<Label>(form, "UserNameLabel").Text);
            });
        }

        [Fact]
        public void ServersDownGiveABlankSplashPage()
        {
            // UrlManager keeps its server check in private fields. Setting down marks the servers
            // as unreachable, and setting checkedAt to now makes that result count as a fresh
            // check.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var down = typeof(UrlManager).GetField("down", flags);
            var checkedAt = typeof(UrlManager).GetField("checkedAt", flags);
            down.SetValue(UrlManager.Instance, true);
            checkedAt.SetValue(UrlManager.Instance, DateTime.Now);
            try
            {
                WithLogin((form, _) => Assert.Equal("about:blank", Get<WebView2>(form, "WebView2").Source.AbsoluteUri));
            }
            finally
            {
                // Only checkedAt is reset, to the oldest possible time, so the forced result no
                // longer counts as recent; down is left as set.
                checkedAt.SetValue(UrlManager.Instance, DateTime.MinValue);
            }
        }

        [Fact]
        public void BetfairModesSetTrainingModeAndTheSimulatorBank()
        {
            WithLogin((form, _) =>
            {
                var combo = Get<ComboBox>(form, "TrainingModeCombo");
                Assert.Equal(new[] { "Betfair_Live", "Betfair_Training_Mode" }, Items(combo));
                // The bank is set before the mode changes because the simulator balance is read
                // from it when training mode is chosen.
                Options.TrainingModeBank.Value = 1234;
                Ui.Run(() => combo.SelectedIndex = 1);
                Assert.True(BetfairAPITask.TrainingMode.Value);
                Assert.Equal(1234, BetfairSimulator.AccountBalance);
                // Choosing training mode also switches the Betdaq domain to the UK server.
                Assert.Equal("gbextrader.betdaq.co.uk", BetfairAPITask.BetdaqDomain.Value);
                Ui.Run(() => combo.SelectedIndex = 0);
                Assert.False(BetfairAPITask.TrainingMode.Value);
            });
        }

        [Fact]
        public void BetdaqModesSetTheBetdaqDomain()
        {
            WithLogin((form, _) =>
            {
                var combo = Get<ComboBox>(form, "TrainingModeCombo");
                // Under Betdaq the combo starts on Betdaq_COM, and the domain follows the chosen
                // mode: .com here, .co.uk after Betdaq_UK.
                Assert.Equal(ApplicationOptions.OperationModeEnum.Betdaq_COM, Ui.Run(() => combo.SelectedItem));
                Assert.Equal("gbextrader.betdaq.com", BetfairAPITask.BetdaqDomain.Value);
                Ui.Run(() => combo.SelectedItem = ApplicationOptions.OperationModeEnum.Betdaq_UK);
                Assert.Equal("gbextrader.betdaq.co.uk", BetfairAPITask.BetdaqDomain.Value);
            }, exchange: BetfairAPITask.ProductExchange.Betdaq);
        }

        [Fact]
        public void ExchangeListSetsTheNationality()
        {
            WithLogin((form, _) =>
            {
                var combo = Get<NationalityCombo>(form, "NationalityCombo");
                Assert.Equal(new[] { "International", "Romanian", "Sweden" }, Items(combo));
                Ui.Run(() => combo.SelectedIndex = 2);
                Assert.Equal(ApplicationOptions.NationalityEnum.Sweden, Options.Nationality.Value);
            });
        }

        [Fact]
        public void WrongPasswordShowsTheLoginErrorCodes()
        {
            WithLogin((form, _) =>
            {
                // A wrong password raises exactly one dialog. Its captured text begins with the
                // Login Error caption, followed by "|".
                var texts = LogIn(form, "alice", "wrong");
                Assert.StartsWith("Login Error|", texts.Single());
                // Both error codes come from the response kept on the form, and the button is
                // enabled again so the user can retry.
                Assert.Equal(LoginErrorEnum.INVALID_USERNAME_OR_PASSWORD, form.LoginResp.errorCode);
                Assert.Equal("INVALID_USERNAME_OR_PASSWORD", form.LoginResp.ngErrorCode);
                Assert.Equal("Login Error", Get<Label>(form, "StatusLabel").Text);
                Assert.True(Get<Button>(form, "LoginButton").Enabled);
            });
        }

        /// <summary>
        /// One box tells "Client Id user is expired" (Mono draws its text: only its button is seen);
        /// the payment page opens in the system browser or, where none starts, in the window.
        /// </summary>
        static void AssertPaymentPage(frmLogin form, List<string> texts, string user)
        {
            // The one box raised shows only its "|OK" button. For that reason the last check
            // accepts either the expiry text on the status label or the payment page in the
            // browser.
            Assert.Equal(new[] { "|OK" }, texts);
            // Terminate and ShowPaymentPage together mark a refused subscription, and VendorCustom
            // carries the user name to the payment page.
            Assert.True(form.Terminate && form.ShowPaymentPage);
            Assert.Equal(user, form.VendorCustom);
            Assert.True(Get<Label>(form, "StatusLabel").Text == "Client Id " + user + " is expired"
                || Get<WebView2>(form, "WebView2").Source.AbsoluteUri == "https://portal.vendor-home.example/Subscriptions/portal.php");
        }

        [Fact]
        public void GoodCredentialsEndAtThePaymentPageWhenTheSubscriptionIsRefused()
        {
            // These credentials log in, but the server holds no subscription for the user, so the
            // check refuses and the payment page follows.
            WithLogin((form, _) => AssertPaymentPage(form, LogIn(form, "alice", "secret1"), "alice"));
        }

        [Fact]
        public void CommandLineWithTrueLogsInByItself()
        {
            // The third constructor argument "true" makes the form log in while it is being built.
            // The dialog texts therefore come from WithLogin rather than from a click.
            WithLogin((form, texts) =>
            {
                Assert.Equal("alice", Get<TextBox>(form, "UserNameTextBox").Text);
                AssertPaymentPage(form, texts, "alice");
            }, "alice", "secret1", "true");
        }

        [Fact]
        public void SettingsAreZippedAndUploadedToTheVendor()
        {
            WithLogin((form, _) =>
            {
                // Logging in gives the form a client id for the upload, and Save writes the
                // options file the zip must contain.
                LogIn(form, "alice", "secret1");
                Options.Save();
                // Uploads are counted first so only the one made by ZipProperties is examined;
                // Single fails if it made none or several.
                var count = ExchangeFixture.Server.Uploads.Count;
                form.ZipProperties();
                var upload = ExchangeFixture.Server.Uploads.Skip(count).Single();
                Assert.Equal(new[] { "alice", "1" }, new[] { upload.ClientId, upload.ExchangeId });
                using (var zip = ZipFile.Read(new MemoryStream(upload.Body)))
                    Assert.Contains(zip.EntryFileNames, n => n.EndsWith("FenleVio.Options.ApplicationOptions.json"));
            });
        }

        [Fact]
        public void RestrictedAccountLogsInThroughTheBrowserPageAndItsSsoidCookie()
        {
            WithLogin((form, _) =>
            {
                // Session token, user name and vendor client id are static and will be overwritten
                // by the browser login, so they are saved for the finally block.
                var before = new[] { WebClientDelegate.SSOID, SportsGlobalTask<object>.UserName, SportsGlobalTask<object>.VendorClientId };
                // With SSOID cleared, the later check proves the token was read from the cookie.
                WebClientDelegate.SSOID = null;
                // This account's click raises no dialog. Instead the form opens its browser on the
                // login URL that the nationality combo builds from the app key.
                Assert.Empty(LogIn(form, "carol", "secret3"));
                var web = Get<WebView2>(form, "WebView2");
                var combo = Get<NationalityCombo>(form, "NationalityCombo");
                Assert.Equal(new Uri(Ui.Run(() => combo.getUrl(form.AppKey))), web.Source);
                Assert.Equal("https://identitysso.betfair.com/view/login", web.Source.GetLeftPart(UriPartial.Path));
                // The server issues a valid session for the account. The test puts it in an ssoid
                // cookie on .betfair.com and then navigates, leaving the browser as a finished
                // login would.
                var token = ExchangeFixture.Server.CreateSession("Betfair", "carol");
                try
                {
                    var texts = Ui.AnswerDialogs(() =>
                    {
                        web.CoreWebView2.CookieManager.AddOrUpdateCookie(web.CoreWebView2.CookieManager.CreateCookie("ssoid", token, ".betfair.com", "/"));
                        web.Source = new Uri("https://www.betfair.com/");
                    });
                    Assert.Equal(token, WebClientDelegate.SSOID);
                    Assert.Equal("carol", SportsGlobalTask<object>.VendorClientId);
                    // The form takes over the session and the vendor client id, but the
                    // subscription check then fails. It raises a fatal error box and ends on the
                    // payment page.
                    Assert.Contains(texts, t => t.StartsWith("Fatal Error|"));
                    Assert.True(form.Terminate && form.ShowPaymentPage);
                }
                finally
                {
                    // Clearing browser data removes the cookie so later tests start without a
                    // browser session.
                    Ui.Run(() => form.ClearBrowserDataAsync());
                    SportsGlobalTask<object>.BetfairSessionToken = before[0];
                    SportsGlobalTask<object>.UserName = before[1];
                    SportsGlobalTask<object>.VendorClientId = before[2];
                }
            });
        }

        /// <summary>
        /// Raises the static help event the way the program asks for a help item, on the UI thread.
        /// </summary>
        static void OpenHelp(string category, string item)
        {
            Ui.Run(() => frmLogin.OpenHelpFile.TriggerEvent(new frmLogin.HelpLocater(category, item)));
        }

        /// <summary>
        /// Names of one category's link rows in table order, the order the link selector is
        /// expected to list.
        /// </summary>
        static string[] LinkNames(string category)
        {
            return frmLogin.Links.Rows.Where(l => l.Category == category).Select(l => l.Name).ToArray();
        }

        [Fact]
        public void HelpWindowOpensTheDataFilesLinks()
        {
            WithLogin((form, _) =>
            {
                // Close only hides the login window, since Visible can still be read. The help
                // event must make the window visible again.
                Ui.Run(form.Close);
                Assert.False(Ui.Run(() => form.Visible));
                OpenHelp("Betfair Links", "Charges");
                Assert.True(Ui.Run(() => form.Visible));
                // The category selector lists every category from the bulk file. The link selector
                // lists only the requested category's links, and the browser goes to the requested
                // link.
                Assert.Equal(ApplicationOptionsManager.BulkFile.LinksCategoriesTable.Rows.Select(c => c.Category), Items(Get<ComboBox>(form, "CategorySelector")));
                Assert.Equal(LinkNames("Betfair Links"), Items(Get<ComboBox>(form, "LinkSelector")));
                var web = Get<WebView2>(form, "WebView2");
                Assert.Equal(new Uri(frmLogin.Links.Rows.Single(l => l.Name == "Charges").Link), web.Source);
                OpenHelp("Getting Started", "User Manual");
                // A Getting Started item opens the user manual under UrlManager's base URL and the
                // current language, not a link row.
                Assert.Equal(new Uri(UrlManager.Instance.Url + "UserManuals/" + Options.Language + "/User Manual.html"), web.Source);
            });
        }

        [Fact]
        public void HelpOnAnotherExchangeLosesTheBetfairEntries()
        {
            WithLogin((form, _) =>
            {
                // Under Betdaq, Control Help keeps its general entries but loses six, one of them
                // Betfair Video.
                OpenHelp("Control Help", "Main Info Bar");
                var links = Items(Get<ComboBox>(form, "LinkSelector"));
                Assert.Contains("Main Info Bar", links);
                Assert.DoesNotContain("Betfair Video", links);
                Assert.Equal(LinkNames("Control Help").Length - 6, links.Length);
            }, exchange: BetfairAPITask.ProductExchange.Betdaq);
        }
    }
}
