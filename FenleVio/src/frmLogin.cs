/*
 * Runs the startup login window and, after login, reuses the same form as the help and
 * useful-links browser. The constructor picks the operation mode for the active ProductExchange
 * and loads a splash page into the embedded WebView2. Activated or Shown then selects the saved
 * language and may start LoginCode automatically. LoginCode either logs in through
 * SportsGlobalTask, runs LoginProcessorCommand and calls loggedIn, or shows an in-browser login
 * page whose session cookie CheckBetfairLoginPageForSessionId picks up on each DOMContentLoaded.
 * After login, the static OpenHelpFile event shows the form on a requested link, and while
 * StatusLabel is empty, closing only hides it.
 */
using FenleVio;
using FenleVio.Controls;
using FenleVio.CoreDataTypes;
using FenleVio.CoreDataTypes.Managers;
using FenleVio.Forms;
using FenleVio.Forms.LoginCommands;
using FenleVio.Options;
using BetfairAPI;
using BetfairAPI.Betdaq.Proxy.Tasks;
using BetfairAPI.Betfair.Sports.Global;
using BetfairAPI.Constants;
using BetfairAPI.TaskBase;
using DB_To_XML_Converter;
using Ionic.Zip;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FenleVio
{
    public class frmLogin : Form, ILoginData
    {
        /// <summary>
        /// A category name and link name pair. OnOpenHelpFile selects these in CategorySelector and
        /// LinkSelector, which navigates the browser to the matching HelpAndUsefulLinksTable row.
        /// </summary>
        public class HelpLocater
        {
            public readonly string Category;
            public readonly string Item;

            public HelpLocater(string category, string item)
            {
                Category = category;
                Item = item;
            }
        }

        private Label UserNameLabel;

        private Label PasswordLabel;

        private TextBox UserNameTextBox;

        private TextBox PasswordTextBox;

        private Button LoginButton;

        private ComboBox LanguageComboBox;

        private WebView2 WebView2;

        private Panel panel1;

        private Label StatusLabel;

        private Panel panel2;

        private Panel panel3;

        private ComboBox LinkSelector;

        private ComboBox CategorySelector;

        private OperationModeCombo OperationModeCombo;

        private Label OperationModeLabel = new Label();

        private NationalityCombo NationalityCombo;

        private Label NationalityLabel;

        private System.ComponentModel.Container components;

        /// <summary>
        /// Maps each operation mode to the numeric exchange id read by ExchangeID. Both Betfair
        /// modes share id 1, and a mode missing from this map makes ExchangeID throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<ApplicationOptions.OperationModeEnum, int> exchangeIds = new Dictionary<ApplicationOptions.OperationModeEnum, int>();

        /// <summary>
        /// Read once at type initialisation from the bulk options file and shared by every
        /// instance. Rows are matched by Category and Name strings, so the selector items must keep
        /// their untranslated values.
        /// </summary>
        public static readonly HelpAndUsefulLinksTable Links = ApplicationOptionsManager.BulkFile.HelpAndUsefulLinksTable;

        private static readonly LinksCategoriesTable LinksCategories = ApplicationOptionsManager.BulkFile.LinksCategoriesTable;

        /// <summary>
        /// Set only at the end of OnLoad. OnMove and OnResizeEnd check it so the geometry OnLoad
        /// applies is not written back to the options while the form is still loading.
        /// </summary>
        private bool Loaded;

        private readonly string UserNameArg;

        private readonly string PasswordArg;

        private readonly string AutoArg;

        private Label LanguageLabel;

        /// <summary>
        /// True only when the constructor's auto argument is exactly "true" (case-sensitive). It is
        /// cleared before LoginCode runs, so only the first activation triggers an automatic login.
        /// </summary>
        private bool attemptAutoLogin;

        public static bool CrazyPsychoMode;

        public static bool RandomStakingMode;

        public static string userAgent;

        private string LastCategory = "";

        /// <summary>
        /// When false, CategorySelector_SelectedIndexChanged refills LinkSelector without selecting
        /// index 0. A caller can then select a specific link instead of having the first one
        /// navigated.
        /// </summary>
        private bool NavigateFirst = true;

        /// <summary>
        /// Set from the shift+right-click prompt on panel1. When true, LoginCode skips the API
        /// login and goes straight to the web login page.
        /// </summary>
        private bool IdentitySsoOverride;

        /// <summary>
        /// Raised from elsewhere to bring this form up on a given help link; each instance
        /// subscribes OnOpenHelpFile in its constructor.
        /// </summary>
        public static readonly VoidEventWithParam<HelpLocater> OpenHelpFile;

        /// <summary>
        /// True only while the web login page is in use. CoreWebView2_DOMContentLoaded reads the
        /// session cookie only in this state, and btnLogin_Click resets it.
        /// </summary>
        private bool InteractiveLogin;

        public LoginResp LoginResp { get; private set; }

        /// <summary>
        /// Returns the selected language row, or null when nothing is selected or the item is not a
        /// LanguageData.
        /// </summary>
        public LanguageData LanguageData
        {
            get
            {
                return LanguageComboBox.SelectedItem as LanguageData;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Looks up the id for the operation mode currently stored in the options. For example,
        /// Betdaq_UK gives 3.
        /// </summary>
        public int ExchangeID
        {
            get
            {
                return exchangeIds[ApplicationOptionsManager.ApplicationOptions.OperationMode.Value];
            }
            private set
            {
            }
        }

        public string VendorCustom { get; set; }

        public string AppKey
        {
            get
            {
                return OperationModeCombo.getAppString();
            }
            private set
            {
            }
        }

        public List<BetfairAPI.ApiNg_Proxy.SubscriptionHistory> SubscriptionHistoryList { get; set; }

        public string NewSubscriptionToken { get; set; }

        public bool Terminate { get; set; }

        public bool ShowPaymentPage { get; set; }

        public bool ShowExpiryWarning { get; set; }

        /// <summary>
        /// Applies the stored language to the translation manager before any instance exists, so
        /// text translated during construction already uses it.
        /// </summary>
        static frmLogin()
        {
            CrazyPsychoMode = false;
            RandomStakingMode = false;
            userAgent = null;
            OpenHelpFile = new VoidEventWithParam<HelpLocater>();
            TranslationManager.LanguageCode.Value = FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.Language.ToLower();
        }

        public frmLogin()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// The username and password arguments, when not null, overwrite the text boxes at the
        /// start of LoginCode. Operation mode is coerced per product here: for Betdaq it stays
        /// Betdaq_UK if already so, otherwise it becomes Betdaq_COM. Matchbook hides the mode
        /// selector and forces Matchbook. Betfair keeps Training mode, otherwise uses Live.
        /// </summary>
        public frmLogin(string username, string password, string auto)
        {
            exchangeIds.Add(ApplicationOptions.OperationModeEnum.Betfair_Live, 1);
            exchangeIds.Add(ApplicationOptions.OperationModeEnum.Betfair_Training_Mode, 1);
            exchangeIds.Add(ApplicationOptions.OperationModeEnum.Betdaq_COM, 2);
            exchangeIds.Add(ApplicationOptions.OperationModeEnum.Betdaq_UK, 3);
            exchangeIds.Add(ApplicationOptions.OperationModeEnum.Matchbook, 4);

            UserNameArg = username;
            PasswordArg = password;
            AutoArg = auto;
            if (AutoArg != null && AutoArg.Equals("true"))
            {
                attemptAutoLogin = true;
            }
            StartPosition = FormStartPosition.Manual;
            InitializeComponent();
            OpenHelpFile.EventHandlers += OnOpenHelpFile;
            // Called with null arguments before the form is shown. At that point Visible reads
            // false, so only the stored language is applied to the labels and title.
            LanguageComboBox_SelectedIndexChanged(null, null);
            foreach (LinksCategoriesData category in LinksCategories.Rows)
            {
                CategorySelector.Items.Add(category.Category);
            }
            // Default splash page. It is replaced by the per-exchange, per-language entry when the
            // versions file enables that, and lookup failures keep the default.
            string text="http://www.vendor-home.example";
            try 
            {
                if (FenleVio.Options.ApplicationOptionsManager.versionsFile.exchangeSplashPageTable.ExchangeLanguageFlag) 
                {
                    string id = FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.Language.ToUpper();
                    var exchangeSplashPageData = FenleVio.Options.ApplicationOptionsManager.versionsFile.exchangeSplashPageTable.FindByExchangeLanguageCode(BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString(), id);
                    if (exchangeSplashPageData != null) {
                       text = exchangeSplashPageData.SplashPage;
                    }
                }
            } catch (Exception) { }
            // When the servers are flagged as down, a blank page is loaded instead of any remote
            // splash page.
            if (FenleVio.Options.UrlManager.Instance.serversDown()) {
               text = "about:blank";
            }
            // Subscribed before Source is assigned, because assigning Source starts WebView2
            // initialisation, and the DOMContentLoaded hook can only be attached once CoreWebView2
            // exists.
            WebView2.CoreWebView2InitializationCompleted += WebView2_CoreWebView2InitializationCompleted;
            WebView2.Source = new Uri(text);
            switch (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value)
            {
                case BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betdaq:
                    if (FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.OperationMode.Value != ApplicationOptions.OperationModeEnum.Betdaq_UK)
                    {
                        FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.OperationMode.Value = ApplicationOptions.OperationModeEnum.Betdaq_COM;
                    }
                    break;
                case BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Matchbook:
                    OperationModeCombo.Visible = false;
                    OperationModeLabel.Visible = false;
                    FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.OperationMode.Value = ApplicationOptions.OperationModeEnum.Matchbook;
                    break;
                case BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair:
                    if (FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.OperationMode.Value != ApplicationOptions.OperationModeEnum.Betfair_Training_Mode)
                    {
                        FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.OperationMode.Value = ApplicationOptions.OperationModeEnum.Betfair_Live;
                    }
                    break;
            }

            // Setting SelectedItem raises SelectedIndexChanged on the mode combo, which is wired
            // to LanguageComboBox_SelectedIndexChanged and refreshes the translated labels.
            OperationModeCombo.SelectedItem = FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.OperationMode.Value;
            NationalityCombo.SelectedItem = FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.Nationality.Value;

            // Languages are added after the handlers above run, so the earlier handler calls see
            // an empty language combo. frmLogin_Activated later selects the stored language.
            foreach (LanguageData row in FenleVio.Options.ApplicationOptionsManager.TranslationFile.LanguageTable.Rows)
            {
                LanguageComboBox.Items.Add(row);
            }
        }

        /// <summary>
        /// Hooks DOMContentLoaded once the browser core exists; before this point
        /// WebView2.CoreWebView2 is null.
        /// </summary>
        private void WebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            WebView2.CoreWebView2.DOMContentLoaded += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2DOMContentLoadedEventArgs>(CoreWebView2_DOMContentLoaded);
        }

        /// <summary>
        /// Serves two phases. After login, for a non-Betfair product on the "Control Help" or
        /// "Getting Started" categories, it rewrites the page's product names. Before login, during
        /// an interactive Betfair login, it publishes the username and app key and checks each
        /// loaded page for a session cookie. A null category selection throws and is swallowed by
        /// the catch.
        /// </summary>
        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            try
            {
                if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value != BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair && frmMain.LoggedIn == true)
                {
                    if (CategorySelector.SelectedItem.ToString() == "Control Help" || CategorySelector.SelectedItem.ToString() == "Getting Started")
                    {
                        replaceBetfairWithBetdaq();
                    }
                }
                else if (InteractiveLogin && BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair && frmMain.LoggedIn == false)
                {
                    BetfairAPI.TaskBase.SportsGlobalTask<object>.UserName = UserNameTextBox.Text;
                    BetfairAPI.ApiNg_Proxy.WebClientDelegate.AppKey = OperationModeCombo.getAppString();
                    CheckBetfairLoginPageForSessionId();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs after each page load of the web login. The first non-empty ssoid cookie found while
        /// WebClientDelegate.SSOID is still null becomes the session token, so later page loads do
        /// nothing. Login processing, the cookie copy and loggedIn then run just once. A Terminate
        /// result is turned into an exception, so the catch reports it and closes the form; the
        /// non-empty status text lets that close go through.
        /// </summary>
        private async void CheckBetfairLoginPageForSessionId()
        {
            IEnumerable<CoreWebView2Cookie> cookies = await WebView2.CoreWebView2.CookieManager.GetCookiesAsync("https://betfair.com");
            foreach (CoreWebView2Cookie webView2Cookie in cookies)
            {
                if (webView2Cookie.Name == "ssoid")
                {
                    string sessionId = webView2Cookie.Value;
                    if (sessionId != null && sessionId.Length > 0 && BetfairAPI.ApiNg_Proxy.WebClientDelegate.SSOID == null)
                    {
                        BetfairAPI.ApiNg_Proxy.WebClientDelegate.SSOID = sessionId;
                        BetfairAPI.TaskBase.SportsGlobalTask<object>.BetfairSessionToken = sessionId;
                        StatusLabel.ForeColor = Color.LimeGreen;
                        StatusLabel.Text = TranslationManager.Translate("Login Form", "Please Wait.  Loading Application && Data.");
                        StatusLabel.Refresh();
                        Text = TranslationManager.Translate("Login Form", "Loading..");
                        Refresh();
                        LoginResp = new LoginResp();
                        LoginResp.header = new APIResponseHeader();
                        LoginProcessorCommand command = new LoginProcessorCommand();
                        try
                        {
                            command.execute(this);
                            if (Terminate) throw new Exception("Client Id " + SportsGlobalTask<object>.VendorClientId + " is expired");
                            InternetSetCookie(sessionId);
                            loggedIn();
                        }
                        catch (Exception e)
                        {
                            StatusLabel.Text = TranslationManager.Translate("Login Form", "Login Error");
                            StatusLabel.ForeColor = Color.Red;
                            MessageBox.Show(TranslationManager.Translate("Login Form", "Error Message") + ":\r\n" + e.Message, TranslationManager.Translate("Login Form", "Fatal Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            LoginButton.Enabled = true;
							ErrorManager.LogException(this, "LoginCode", e);
                            Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs six case-sensitive global regex replacements over the whole document markup, one
        /// after another. They cover three Latin capitalisations and three Cyrillic spellings, each
        /// replaced with the current ProductExchange name. For example, on a Betdaq build "Betfair"
        /// becomes "Betdaq". Script errors are ignored.
        /// </summary>
        private async void replaceBetfairWithBetdaq()
        {
            try
            {
                string command = string.Format("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/BetFair/g, '{0}')", BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString());
                await WebView2.ExecuteScriptAsync(command);
                command = string.Format("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/betfair/g, '{0}')", BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString());
                await WebView2.ExecuteScriptAsync(command);
                command = string.Format("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/Betfair/g, '{0}')", BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString());
                await WebView2.ExecuteScriptAsync(command);
                command = string.Format("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/Бетфайра/g, '{0}')", BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString());
                await WebView2.ExecuteScriptAsync(command);
                command = string.Format("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/Бетфайр/g, '{0}')", BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString());
                await WebView2.ExecuteScriptAsync(command);
                command = string.Format("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/Бетфайре/g, '{0}')", BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString());
                await WebView2.ExecuteScriptAsync(command);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Clears the shared profile's browsing data when the browser core exists. It is async
        /// void, so callers cannot await completion, and failures are ignored.
        /// </summary>
        public async void ClearBrowserDataAsync()
        {
            try
            {
                if (WebView2.CoreWebView2 != null)
                {
                    CoreWebView2Profile Profile = WebView2.CoreWebView2.Profile;
                    if (Profile != null)
                    {
                        await Profile.ClearBrowsingDataAsync();
                    }
                }
            }
            catch (Exception) { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. panel2 gets the nationality selector and a height of 54 instead of
        /// 27 only for the Betfair product. The browser uses a user data folder under the temp
        /// path, with the folder and profile names taken from frmMain. The Source set here is
        /// replaced by the one the constructor assigns.
        /// </summary>
        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.Color.White;

            UserNameLabel = new Label();
            PasswordLabel = new Label();
            UserNameTextBox = new TextBox();
            PasswordTextBox = new TextBox();
            LoginButton = new Button();
            LanguageComboBox = new ComboBox();
            WebView2 = new WebView2();
            panel1 = new Panel();
            panel2 = new Panel();
            OperationModeCombo = new OperationModeCombo();
            StatusLabel = new Label();
            panel3 = new Panel();
            LinkSelector = new ComboBox();
            CategorySelector = new ComboBox();
            LanguageLabel = new Label();
            NationalityCombo = new NationalityCombo();
            NationalityLabel = new Label();
            panel1.SuspendLayout();
            panel3.SuspendLayout();
            SuspendLayout();
            // 
            // UserNameLabel
            // 
            UserNameLabel.BackColor = System.Drawing.Color.White;
            UserNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            UserNameLabel.Location = new System.Drawing.Point(1, 6);
            UserNameLabel.Name = "UserNameLabel";
            UserNameLabel.Size = new System.Drawing.Size(209, 16);
            UserNameLabel.TabIndex = 0;
            UserNameLabel.Text = "Betfair Username";
            UserNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // OperationModeLabel
            // 
            OperationModeLabel.BackColor = System.Drawing.Color.White;
            OperationModeLabel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OperationModeLabel.Location = new System.Drawing.Point(190, 2);
            OperationModeLabel.Size = new System.Drawing.Size(200, 16);
            OperationModeLabel.TabIndex = 0;
            OperationModeLabel.Text = "Operation Mode";
            OperationModeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PasswordLabel
            // 
            PasswordLabel.BackColor = System.Drawing.Color.White;
            PasswordLabel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            PasswordLabel.Location = new System.Drawing.Point(318, 6);
            PasswordLabel.Name = "PasswordLabel";
            PasswordLabel.Size = new System.Drawing.Size(154, 16);
            PasswordLabel.TabIndex = 1;
            PasswordLabel.Text = "Betfair Password";
            PasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // UserNameTextBox
            // 
            UserNameTextBox.Location = new System.Drawing.Point(213, 4);
            UserNameTextBox.Name = "UserNameTextBox";
            UserNameTextBox.PasswordChar = '*';
            UserNameTextBox.Size = new System.Drawing.Size(104, 20);
            UserNameTextBox.TabIndex = 4;
            // 
            // PasswordTextBox
            // 
            PasswordTextBox.Location = new System.Drawing.Point(474, 4);
            PasswordTextBox.Name = "PasswordTextBox";
            PasswordTextBox.PasswordChar = '*';
            PasswordTextBox.Size = new System.Drawing.Size(104, 20);
            PasswordTextBox.TabIndex = 5;
            // 
            // LoginButton
            // 
            LoginButton.BackColor = System.Drawing.Color.White;
            LoginButton.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            LoginButton.Location = new System.Drawing.Point(580, 2);
            LoginButton.Name = "LoginButton";
            LoginButton.Size = new System.Drawing.Size(102, 23);
            LoginButton.TabIndex = 8;
            LoginButton.Text = "Login";
            LoginButton.UseVisualStyleBackColor = false;
            LoginButton.Click += new EventHandler(btnLogin_Click);
            // 
            // LanguageComboBox
            // 
            LanguageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            LanguageComboBox.FormattingEnabled = true;
            LanguageComboBox.Location = new System.Drawing.Point(75, 0);
            LanguageComboBox.Name = "LanguageComboBox";
            LanguageComboBox.Size = new System.Drawing.Size(113, 21);
            LanguageComboBox.TabIndex = 9;
            LanguageComboBox.Visible= true;
            LanguageComboBox.SelectedIndexChanged += new EventHandler(LanguageComboBox_SelectedIndexChanged);
            LanguageComboBox.DropDownHeight = 500;
            // 
            // WebView2
            // 
            WebView2.CreationProperties = new CoreWebView2CreationProperties();
            WebView2.CreationProperties.UserDataFolder = Path.Combine(Path.GetTempPath(), frmMain.USER_DATA_FOLDER);
            WebView2.CreationProperties.ProfileName = frmMain.USER_DATA_PROFILE;
            WebView2.Dock = DockStyle.Fill;
            WebView2.Location = new System.Drawing.Point(0, 49);
            WebView2.MinimumSize = new Size(20, 20);
            WebView2.Name = "WebView2";
            WebView2.Size = new Size(1137, 627);
            WebView2.TabIndex = 11;
            WebView2.BackColor = System.Drawing.Color.White;
            WebView2.Source = new Uri("https://vendor-home.example/Announcements/splash.html", UriKind.Absolute);
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.White;
            panel1.Dock = DockStyle.Top;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(1137, 27);
            panel1.TabIndex = 12;
            panel1.Controls.Add(LoginButton);
            panel1.MouseClick += (s, e) => { Panel1_MouseClick(s, e); };
            // 
            // panel2 - Language and Operation Mode
            // 
            panel2.BackColor = System.Drawing.Color.White;
            panel2.Controls.Add(OperationModeCombo);
            panel2.Controls.Add(OperationModeLabel);
            panel2.Controls.Add(LanguageComboBox);
            panel2.Controls.Add(LanguageLabel);
            if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair)
            {
                panel2.Controls.Add(NationalityCombo);
                panel2.Controls.Add(NationalityLabel);
            }
            panel2.Dock = DockStyle.Top;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Name = "panel1";
            panel2.Size = new Size(1137, BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair ? 54 : 27);
            panel2.TabIndex = 12;
            // 
            // OperationModeCombo
            // 
            OperationModeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            OperationModeCombo.Font= new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OperationModeCombo.FormattingEnabled = true;
            OperationModeCombo.Location= new System.Drawing.Point(400, 0);
            OperationModeCombo.Name = "TrainingModeCombo";
            OperationModeCombo.Size= new Size(283, 21);
            OperationModeCombo.TabIndex = 17;
            OperationModeCombo.SelectedIndexChanged += new EventHandler(LanguageComboBox_SelectedIndexChanged);
            // 
            // StatusLabel
            // 
            StatusLabel.Dock = DockStyle.Left;
            StatusLabel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            StatusLabel.Location = new System.Drawing.Point(545, 0);
            StatusLabel.Name = "StatusLabel";
            StatusLabel.Size = new Size(630, 22);
            StatusLabel.TabIndex = 16;
            StatusLabel.Text = "ARSE";
            StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel3 - Useful Links
            // 
            panel3.BackColor = System.Drawing.Color.White;
            panel3.Controls.Add(StatusLabel);
            panel3.Controls.Add(LinkSelector);
            panel3.Controls.Add(CategorySelector);
            panel3.Dock = DockStyle.Top;
            panel3.Location = new System.Drawing.Point(0, 27);
            panel3.Name = "panel3";
            panel3.Size = new Size(1137, 22);
            panel3.TabIndex = 14;
            // 
            // LinkSelector
            // 
            LinkSelector.Dock = DockStyle.Left;
            LinkSelector.DrawMode = DrawMode.OwnerDrawFixed;
            LinkSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            LinkSelector.FlatStyle = FlatStyle.Flat;
            LinkSelector.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            LinkSelector.FormattingEnabled = true;
            LinkSelector.Items.AddRange(new object[] { "Introduction" });
            LinkSelector.Location = new System.Drawing.Point(354, 0);
            LinkSelector.MaxDropDownItems = 50;
            LinkSelector.Name = "LinkSelector";
            LinkSelector.Size = new Size(300, 22);
            LinkSelector.TabIndex = 12;
            LinkSelector.Visible = false;
            LinkSelector.DrawItem += new DrawItemEventHandler(LinkSelector_DrawItem);
            LinkSelector.SelectedIndexChanged += new EventHandler(LinkSelector_SelectedIndexChanged);
            // 
            // CategorySelector
            // 
            CategorySelector.Dock = DockStyle.Left;
            CategorySelector.DrawMode = DrawMode.OwnerDrawFixed;
            CategorySelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CategorySelector.FlatStyle = FlatStyle.Flat;
            CategorySelector.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            CategorySelector.FormattingEnabled = true;
            CategorySelector.Location = new System.Drawing.Point(175, 0);
            CategorySelector.MaxDropDownItems = 30;
            CategorySelector.Name = "CategorySelector";
            CategorySelector.Size = new Size(300, 22);
            CategorySelector.TabIndex = 11;
            CategorySelector.Visible = false;
            CategorySelector.DrawItem += new DrawItemEventHandler(CategorySelector_DrawItem);
            CategorySelector.SelectedIndexChanged += new EventHandler(CategorySelector_SelectedIndexChanged);
            // 
            // LanguageLabel
            // 
            LanguageLabel.BackColor = System.Drawing.Color.White;
            LanguageLabel.Dock = DockStyle.None;
            LanguageLabel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            LanguageLabel.Location = new System.Drawing.Point(0, 2);
            LanguageLabel.Name = "LanguageLabel";
            LanguageLabel.Size = new Size(62, 16);
            LanguageLabel.TabIndex = 17;
            LanguageLabel.Text = "Language";
            LanguageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            LanguageLabel.Visible = true;
            // 
            // NationalityLabel
            // 
            NationalityLabel.BackColor = System.Drawing.Color.White;
            NationalityLabel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            NationalityLabel.Location = new System.Drawing.Point(0, 32);
            NationalityLabel.Name = "NationalityLabel";
            NationalityLabel.Size = new Size(62, 16);
            NationalityLabel.TabIndex = 18;
            NationalityLabel.Text = "Exchange";
            NationalityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            NationalityLabel.Visible = true;
            // 
            // nationalityCombo
            // 
            NationalityCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            NationalityCombo.Font= new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            NationalityCombo.FormattingEnabled = true;
            NationalityCombo.Location= new System.Drawing.Point(75, 30);
            NationalityCombo.Name = "NationalityCombo";
            NationalityCombo.Size= new Size(113, 21);
            NationalityCombo.TabIndex = 19;
            NationalityCombo.Visible = true;
            // 
            // frmLogin
            // 
            AcceptButton = LoginButton;
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(1137, 676);
            Controls.Add(WebView2);
            Controls.Add(panel3);
            Controls.Add(PasswordTextBox);
            Controls.Add(UserNameTextBox);
            Controls.Add(PasswordLabel);
            Controls.Add(UserNameLabel);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "frmLogin";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Want to Play?";
            Activated += new EventHandler(frmLogin_Activated);
            // Mono raises Activated only through a window manager; Shown runs the first pass
            // (language selection, auto login) without one.
            Shown += new EventHandler(frmLogin_Activated);
            panel1.ResumeLayout(false);
            panel3.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Shift plus right-click on the top panel, for the Betfair product only, asks whether to
        /// force the web login page. Yes sets IdentitySsoOverride and No clears it.
        /// </summary>
        private void Panel1_MouseClick(object sender, MouseEventArgs e)
        {
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair && e.Button == MouseButtons.Right)
            {
                var result = MessageBox.Show("Use Betfair IdentitySSO login page", "Betfair login page", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    IdentitySsoOverride = true;
                }
                else
                {
                    IdentitySsoOverride = false;
                }
            }
        }

        /// <summary>
        /// Restores the saved help-screen position and size, then marks the form loaded so later
        /// moves and resizes are saved.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Location = ApplicationOptionsManager.ApplicationOptions.HelpScreenLocation;
            Size = ApplicationOptionsManager.ApplicationOptions.HelpScreenSize;
            Loaded = true;
        }

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            if (Visible && Loaded)
            {
                ApplicationOptionsManager.ApplicationOptions.HelpScreenLocation = Location;
            }
        }

        protected override void OnResizeEnd(EventArgs e)
        {
            base.OnResizeEnd(e);
            if (Visible && Loaded)
            {
                ApplicationOptionsManager.ApplicationOptions.HelpScreenSize = Size;
            }
        }

        /// <summary>
        /// Does not call the base method, so the form's MouseDown event is not raised. Instead it
        /// releases mouse capture and sends a message to the form's own window handle.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            DLL_Import.User32.ReleaseCapture();
            DLL_Import.User32.SendMessage(Handle, 161u, new IntPtr(2), IntPtr.Zero);
        }

        /// <summary>
        /// Reapplies the saved geometry on every show and hide. Becoming visible clears
        /// StatusLabel, which switches OnClosing into hide-only mode. Once panel1 has been hidden
        /// by login, the title becomes the help title.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            Location = ApplicationOptionsManager.ApplicationOptions.HelpScreenLocation;
            Size = ApplicationOptionsManager.ApplicationOptions.HelpScreenSize;
            if (Visible)
            {
                StatusLabel.Text = "";
            }
            base.OnVisibleChanged(e);
            if (!panel1.Visible)
            {
                Text = TranslationManager.Translate("Login Form", "Help & Useful Links");
            }
        }

        /// <summary>
        /// An empty status text means the form is acting as the help window. Closing is then
        /// cancelled, the form is hidden and the browser is blanked, so the instance can be reused
        /// by OpenHelpFile. Any non-empty status, such as "X" or a login message, lets the close
        /// proceed.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (StatusLabel.Text == "")
            {
                e.Cancel = true;
                Visible = false;
                WebView2.Source = new Uri("about:blank", UriKind.Absolute);
                return;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Selects the category with NavigateFirst off, so the link list is refilled without
        /// jumping to its first entry. Selecting the link then triggers navigation to it before the
        /// window is shown and the browser is focused.
        /// </summary>
        private void OnOpenHelpFile(HelpLocater location)
        {
            NavigateFirst = false;
            CategorySelector.SelectedItem = location.Category;
            NavigateFirst = true;
            LinkSelector.SelectedItem = location.Item;
            Visible = true;
            Select();
            WebView2.Select();
        }

        /// <summary>
        /// Resets InteractiveLogin so a page load from an earlier web login attempt does not run
        /// the cookie check during this one.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            InteractiveLogin = false;
            LoginCode();
        }
        /// <summary>
        /// Runs on a background thread started by loggedIn. It uploads support settings only for
        /// the Betfair product, and logs any exception, since an unhandled exception on that thread
        /// would end the process.
        /// </summary>
        public void ZipProperties()
        {
            try
            {
                if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair)
                {
                    SupportSettings.UploadSupportSettings(VendorCustom, ExchangeID);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.LogException("ApplicationOptionsManager", "ZipProperties()", ex);
            }
        }

        /// <summary>
        /// Refills LinkSelector with the names of rows in the chosen category. For non-Betfair
        /// products, the six named Betfair-only entries are left out of "Control Help". For
        /// example, on Betdaq "Projected SP" is omitted there but kept in any other category.
        /// </summary>
        private void CategorySelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (LastCategory == (string)CategorySelector.SelectedItem)
            {
                return;
            }
            LinkSelector.Items.Clear();
            foreach (HelpAndUsefulLinksData row in Links.Rows)
            {
                if (!(row.Category == (string)CategorySelector.SelectedItem))
                {
                    continue;
                }
                
                if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair || (string)CategorySelector.SelectedItem != "Control Help" || (row.Name != "Betfair Video" && row.Name != "Unmatched SP Bets" && row.Name != "Projected SP" && row.Name != "Place SP Bets" && row.Name != "Horses Live Info" && row.Name != "Horses Quick Results"))
                {
                    LinkSelector.Items.Add(row.Name);
                }
            }
            if (NavigateFirst)
            {
                LinkSelector.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Finds the row for the selected category and link. Its link field is checked
        /// case-insensitively for an "http" prefix; a bare scheme loads a blank page, and any other
        /// such link is navigated to directly. Otherwise a manual URL is built as base Url +
        /// "UserManuals/" + language + "/" + name + ".html", or ".pdf" for CZ, with every "?"
        /// removed. For example, DE with "Help?" gives ".../UserManuals/DE/Help.html". A link
        /// shorter than four characters throws in Substring and is logged.
        /// </summary>
        private void LinkSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                foreach (HelpAndUsefulLinksData row in Links.Rows)
                {
                    if (row.Category == (string)CategorySelector.SelectedItem && row.Name == (string)LinkSelector.SelectedItem)
                    {
                        if (row.Link.Substring(0, 4).ToLower() == "http")
                        {
                            if (row.Link == "https://" || row.Link == "http://")
                            {
                                WebView2.CoreWebView2.Navigate("about:blank");
                            }
                            else
                            {
                                WebView2.Source = new Uri(row.Link);
                            }
                        }
                        else
                        {
                            string language = ApplicationOptionsManager.ApplicationOptions.Language;
                            if (FenleVio.Options.UrlManager.Instance.serversDown()) {
                               return;
                            }
                            var url = FenleVio.Options.UrlManager.Instance.Url + "UserManuals/" + language + "/" + (string)LinkSelector.SelectedItem + ((ApplicationOptionsManager.ApplicationOptions.Language == "CZ") ? ".pdf" : ".html");
                            url = url.Replace("?", "");
                            WebView2.Source = new Uri(url);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorManager.LogException(this, "LinkSelector_SelectedIndexChanged(object sender, EventArgs e)", ex);
            }
        }

        /// <summary>
        /// Resolves a link to a path under the application base directory. A UserManual text
        /// replacement for the current language whose original text equals the link wins; otherwise
        /// the link itself is appended.
        /// </summary>
        private static string HelpFileLink(HelpAndUsefulLinksData LinksRow)
        {
            foreach (TextReplacementData row in ApplicationOptionsManager.BulkFile.TextReplacementTable.Rows)
            {
                if (row.Category == "UserManual" && row.Type == ApplicationOptionsManager.ApplicationOptions.Language && row.OriginalText == LinksRow.Link)
                {
                    return AppDomain.CurrentDomain.BaseDirectory + row.ReplacementText;
                }
            }
            return AppDomain.CurrentDomain.BaseDirectory + LinksRow.Link;
        }

        /// <summary>
        /// Also wired to the operation mode combo. When the language combo is visible, the selected
        /// row's code is saved to the options, which throws if nothing is selected. It then
        /// re-translates the labels and rebuilds the title from the version and the product name.
        /// </summary>
        private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (LanguageComboBox.Visible)
            {
                ApplicationOptionsManager.ApplicationOptions.Language = (LanguageComboBox.SelectedItem as LanguageData).BetfairLanguageCode;
            }
            TranslationManager.LanguageCode.Value = ApplicationOptionsManager.ApplicationOptions.Language.ToLower();
            UserNameLabel.Text = TranslationManager.Translate("Login Form", "Betfair Username");
            PasswordLabel.Text = TranslationManager.Translate("Login Form", "Betfair Password");
            LoginButton.Text = TranslationManager.Translate("Login Form", "Login");
            Text = "Geeks Toy " + VersionConstant.Version + " " + BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value.ToString() + " - " + TranslationManager.Translate("Login Form", "Login");
            OperationModeLabel.Text = TranslationManager.Translate("Login Form", "Operation Mode");
            OperationModeCombo.Refresh();
        }

        /// <summary>
        /// Wired to both Activated and Shown. It selects the combo item whose code matches the
        /// stored language, compared case-insensitively, which raises SelectedIndexChanged. The
        /// auto-login flag is cleared first so later activations, such as returning from a message
        /// box, don't log in again.
        /// </summary>
        private void frmLogin_Activated(object sender, EventArgs e)
        {
            if (LanguageComboBox.Visible)
            {
                foreach (LanguageData languageData in LanguageComboBox.Items)
                {
                    if (ApplicationOptionsManager.ApplicationOptions.Language.ToLower() == languageData.BetfairLanguageCode.ToLower())
                    {
                        LanguageComboBox.SelectedItem = languageData;
                    }
                }
            }
            if (attemptAutoLogin)
            {
                attemptAutoLogin = false;
                LoginCode();
            }
        }

		/// <summary>
		/// Encodes as ASCII, so each non-ASCII character becomes '?' and e.g. "é" hashes the same
		/// as "?". The digest is returned as lowercase hex, two characters per byte, so MD5 gives
		/// 32 characters.
		/// </summary>
		private static string GetHash(string Value, HashAlgorithm HashAlgorithm)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(Value);
            bytes = HashAlgorithm.ComputeHash(bytes);
            string text = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                text += bytes[i].ToString("x2").ToLower();
            }
            return text;
        }

        /// <summary>
        /// Same as GetHash but encodes as UTF-8, so non-ASCII text hashes differently from the
        /// ASCII variant.
        /// </summary>
        private static string GetHash_UTF8(string Value, HashAlgorithm HashAlgorithm)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Value);
            bytes = HashAlgorithm.ComputeHash(bytes);
            string text = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                text += bytes[i].ToString("x2").ToLower();
            }
            return text;
        }

        /// <summary>
        /// Concatenates the hash of the value and of its reverse. For MD5 that is 64 hex
        /// characters, for SHA-256 it is 128.
        /// </summary>
        private static string GetDoubleHash(string Value, HashAlgorithm HashAlgorithm)
        {
            return GetHash(Value, HashAlgorithm) + GetHash(ReverseString(Value), HashAlgorithm);
        }

        private static string GetDoubleHash_UTF8(string Value, HashAlgorithm HashAlgorithm)
        {
            return GetHash_UTF8(Value, HashAlgorithm) + GetHash_UTF8(ReverseString(Value), HashAlgorithm);
        }

        /// <summary>
        /// Builds the reversed string from the last character to the first. For example, "abc"
        /// gives "cba"; an empty string gives "".
        /// </summary>
        private static string ReverseString(string Value)
        {
            string text = "";
            for (int i = 1; i <= Value.Length; i++)
            {
                text += Value[Value.Length - i];
            }
            return text;
        }

        public static string GetMD5Hash(string Value)
        {
            return GetHash(Value, new MD5CryptoServiceProvider());
        }

        public static string GetMD5Hash_UTF8(string Value)
        {
            return GetHash_UTF8(Value, new MD5CryptoServiceProvider());
        }

        public static string GetDoubleMD5Hash(string Value)
        {
            return GetDoubleHash(Value, new MD5CryptoServiceProvider());
        }

        public static string GetDoubleMD5Hash_UTF8(string Value)
        {
            return GetDoubleHash_UTF8(Value, new MD5CryptoServiceProvider());
        }

        public static string GetDoubleSHA256Hash(string Value)
        {
            return GetDoubleHash(Value, new SHA256Managed());
        }

        /// <summary>
        /// Fetches a URL directly, without a proxy, with 10-second connect and read timeouts. Any
        /// failure, including a timeout or an HTTP error status, returns an empty string.
        /// </summary>
        private static string getPage(string url)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ReadWriteTimeout = 10000;
                httpWebRequest.Proxy=null;
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream());
                string result = streamReader.ReadToEnd();
                streamReader.Close();
                httpWebResponse.Close();
                return result;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Owner-draws each entry with its translated text, white on dark blue when selected and
        /// black on white otherwise. The stored items stay untranslated so row lookups by category
        /// still match.
        /// </summary>
        private void CategorySelector_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index == -1)
            {
                return;
            }
            string text = TranslationManager.Translate("Useful Links Category", CategorySelector.Items[e.Index] as string);
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                using (Brush textBrush = new SolidBrush(System.Drawing.Color.White))
                {
                    using (Brush backBrush = new SolidBrush(System.Drawing.Color.DarkBlue))
                    {
                        e.Graphics.FillRectangle(backBrush, e.Bounds);
                        e.Graphics.DrawString(text, CategorySelector.Font, textBrush, e.Bounds.Left, e.Bounds.Top);
                        return;
                    }
                }
            }
            using (Brush backBrush = new SolidBrush(System.Drawing.Color.White))
            {
                using (Brush textBrush = new SolidBrush(System.Drawing.Color.Black))
                {
                    e.Graphics.FillRectangle(backBrush, e.Bounds);
                    e.Graphics.DrawString(text, CategorySelector.Font, textBrush, e.Bounds.Left, e.Bounds.Top);
                }
            }
        }

        /// <summary>
        /// Same drawing as the category list, translating from the "User Manual Name" section. An
        /// index of -1 means there is no item to draw.
        /// </summary>
        private void LinkSelector_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index == -1)
            {
                return;
            }
            string text = TranslationManager.Translate("User Manual Name", LinkSelector.Items[e.Index] as string);
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                using (Brush textBrush = new SolidBrush(System.Drawing.Color.White))
                {
                    using (Brush backBrush = new SolidBrush(System.Drawing.Color.DarkBlue))
                    {
                        e.Graphics.FillRectangle(backBrush, e.Bounds);
                        e.Graphics.DrawString(text, LinkSelector.Font, textBrush, e.Bounds.Left, e.Bounds.Top);
                        return;
                    }
                }
            }
            using (Brush backBrush = new SolidBrush(System.Drawing.Color.White))
            {
                using (Brush textBrush = new SolidBrush(System.Drawing.Color.Black))
                {
                    e.Graphics.FillRectangle(backBrush, e.Bounds);
                    e.Graphics.DrawString(text, LinkSelector.Font, textBrush, e.Bounds.Left, e.Bounds.Top);
                }
            }
        }

        /// <summary>
        /// Only a non-null response with a header and OK header and login codes counts as success.
        /// A null response sets status "X" and closes; the non-empty status lets OnClosing close
        /// rather than hide. The web login page is used when forced, or for Betfair when the API
        /// answers LOGIN_RESTRICTED and no SSOID is held. Then InteractiveLogin lets
        /// DOMContentLoaded finish the login. Any exception re-enables the button and returns
        /// before loggedIn.
        /// </summary>
        private void LoginCode()
        {
            BetfairAPI.Betdaq.Proxy.Tasks.LoginTask.VIP = FenleVio.Options.ApplicationOptionsManager.APICallOptions.SpecialBus;
            if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value != BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair)
            {
                BetfairAPI.TaskBase.BetfairAPITask.TrainingMode.Value=false;
            }   
            LoginResp loginResp = null;
            try
            {
                // Disabled for the duration of the attempt; each path that returns to the login
                // screen re-enables it.
                LoginButton.Enabled = false;
                StatusLabel.Text = TranslationManager.Translate("Login Form", "Logging in to Betfair");
                StatusLabel.ForeColor = System.Drawing.Color.Blue;
                StatusLabel.Refresh();
                Refresh();
                if (UserNameArg != null)
                {
                    UserNameTextBox.Text = UserNameArg;
                }
                if (PasswordArg != null)
                {
                    PasswordTextBox.Text = PasswordArg;
                }
                GetDoubleMD5Hash(UserNameTextBox.Text);
                if (!IdentitySsoOverride)
                {
                    loginResp = BetfairAPI.TaskBase.SportsGlobalTask<object>.Login(UserNameTextBox.Text, PasswordTextBox.Text, OperationModeCombo.getAppString(), FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.Nationality.Value.ToString(), BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value);
                    LoginResp = loginResp;
                    if (loginResp == null)
                    {
                        StatusLabel.Text = "X";
                        Close();
                        return;
                    }
                }
                if (IdentitySsoOverride || ((BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair) && loginResp.ngErrorCode == "LOGIN_RESTRICTED" && BetfairAPI.ApiNg_Proxy.WebClientDelegate.SSOID == null))
                {
                    panel1.Visible = false;
                    panel2.Visible = false;
                    InteractiveLogin = true;
                    
                    var url = NationalityCombo.getUrl(OperationModeCombo.getAppString());
                    WebView2.Source = new Uri(url);
                    return;
                }
                if (!(loginResp.header != null) || loginResp.header.errorCode != APIErrorEnum.OK || loginResp.errorCode != LoginErrorEnum.OK)
                {
                    StatusLabel.Text = TranslationManager.Translate("Login Form", "Login Error");
                    StatusLabel.ForeColor = System.Drawing.Color.Red;
                    // Codes are shown with underscores replaced by spaces. For example, a minor
                    // code "A_B" is shown as "A B".
                    string minorError = (loginResp.minorErrorCode == null) ? "" : ("\r\nMinor Error Code: " + loginResp.minorErrorCode.Replace("_", " "));
                    if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair && loginResp.ngErrorCode!=null)
                    {
                        minorError+= "\r\nNgErrorCode Error Code: " + loginResp.ngErrorCode;
                    }
                    MessageBox.Show(TranslationManager.Translate("Login Form", "The API returned the following error codes") + ((loginResp.header == null) ? "" : ("\r\n\r\nHeader Error Code: " + loginResp.header.errorCode.ToString().Replace("_", " "))) + "\r\nLogin Error Code:   " + loginResp.errorCode.ToString().Replace("_", " ") + minorError, TranslationManager.Translate("Login Form", "Login Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    LoginButton.Enabled = true;
                    return;
                }
                VendorCustom = UserNameTextBox.Text;
                // The command sets the ShowExpiryWarning, Terminate and ShowPaymentPage flags that
                // are checked next.
                LoginProcessorCommand command = new LoginProcessorCommand();
                command.execute(this);
                if (ShowExpiryWarning == true)
                {
                    MessageBox.Show(TranslationManager.Translate("Login Form", "Your subscription is due to expire on ") + MainInfoPanel.ExpiryDate, "Subscription Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                if (Terminate == true)
                {
                    if (ShowPaymentPage == true)
                    {
                        string token = SportsGlobalTask<object>.ClientToken;
                        // The payment query carries the vendor client id, the client token and a
                        // two-letter language from paymentLanguage.
                        string postData = "vendorClientId=" + VendorCustom + "&usedToken=" + token + "&lang=" + paymentLanguage();
                        try
                        {
                            Process.Start("https://portal.vendor-home.example/Subscriptions/portal.php?" + postData);
                            StatusLabel.Text = "Client Id " + VendorCustom + " is expired";
                            MessageBox.Show(StatusLabel.Text);
                            LoginButton.Enabled = true;
                        }
                        catch (Exception ex)
                        {
                            // When the external browser cannot be started, all panels are hidden
                            // and the same form data is posted to the payment portal inside the
                            // embedded browser, with the window maximised.
                            ErrorManager.LogException(this, "LoginCode", ex);
                            panel1.Visible = false;
                            panel2.Visible = false;
                            panel3.Visible = false;
                            if (VendorCustom == null)
                            {
                                VendorCustom = "NULL";
                            }
                            MessageBox.Show("Client Id " + VendorCustom + " is expired");
                            try 
                            {
                                StringBuilder headers = new StringBuilder();
                                headers.AppendLine("Content-Type: application/x-www-form-urlencoded");
                                var stream = new MemoryStream(Encoding.UTF8.GetBytes(postData));
                                var requestPost = WebView2.CoreWebView2.Environment.CreateWebResourceRequest("https://portal.vendor-home.example/Subscriptions/portal.php", "POST", stream, headers.ToString());
                                WebView2.CoreWebView2.NavigateWithWebResourceRequest(requestPost);
                            } catch (Exception) { }
                            WindowState = FormWindowState.Maximized;
                        }
                        return;
                    }
                    Close();
                    return;
                }
                InternetSetCookie(loginResp.header.sessionToken);
            }
            catch (Exception ex)
            {
                StatusLabel.Text = TranslationManager.Translate("Login Form", "Login Error");
                StatusLabel.ForeColor = System.Drawing.Color.Red;
                MessageBox.Show(TranslationManager.Translate("Login Form", "Error Message") + ":\r\n" + ex.Message, TranslationManager.Translate("Login Form", "Fatal Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                LoginButton.Enabled = true;
                ErrorManager.LogException(this, "LoginCode", ex);
                return;
            }
            loggedIn();
        }

        /// <summary>
        /// Saves the browser's user agent for later connections. For the Betfair product only, it
        /// adds the session token as a secure, Lax, script-readable ssoid cookie, so pages opened
        /// in the embedded browser share the session. Failures, including an uninitialised browser
        /// core, are ignored.
        /// </summary>
        private void InternetSetCookie(string sessionToken)
        {
            try
            {
                userAgent = WebView2.CoreWebView2.Settings.UserAgent;   // store it because we will want to keep updating the websocket connection using this.
                if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair)
                {
                    CoreWebView2Cookie cookie = WebView2.CoreWebView2.CookieManager.CreateCookie("ssoid", sessionToken, ".betfair.com", "/");
                    cookie.IsHttpOnly = false;
                    cookie.IsSecure = true;
                    cookie.SameSite = CoreWebView2CookieSameSiteKind.Lax;
                    WebView2.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Maps the stored language to the payment page code. Any language not listed, such as
        /// "FR", falls back to "en".
        /// </summary>
        private string paymentLanguage()
        {
            switch (ApplicationOptionsManager.ApplicationOptions.Language)
            {
                case "CZ":
                    return "cz";
                case "ES":
                    return "es";
                case "IT":
                    return "it";
                case "DE":
                    return "de";
                case "PT":
                    return "pt";
                case "PL":
                    return "pl";
                case "RU":
                    return "ru";
                default:
                    return "en";
            }
        }

        /// <summary>
        /// Marks the app as logged in and hides the language controls, so the language handler no
        /// longer writes options. For non-admin users it deletes every Translation.xml under the
        /// settings directory and the startup directory, plus the live database file. It then
        /// builds MainInfoPanel, exiting on a non-zero LoadError, and closes the login phase before
        /// preparing the help browser.
        /// </summary>
        private void loggedIn()
        {
            frmMain.LoggedIn.Value = true;
            LanguageComboBox.Visible = false;
            LanguageLabel.Visible = false;
            CategorySelector.SendToBack();
            if (!frmMain.AdminUser)
            {
                string[] directories = Directory.GetDirectories(frmMain.SettingsDir, "*.*", SearchOption.AllDirectories);
                foreach (string text in directories)
                {
                    if (File.Exists(text + "\\Translation.xml"))
                    {
                        File.Delete(text + "\\Translation.xml");
                    }
                }
                if (File.Exists(Application.StartupPath + "\\Translation.xml"))
                {
                    File.Delete(Application.StartupPath + "\\Translation.xml");
                }
                if (File.Exists(frmMain.DatabaseDir + "BetfairLive.mdb"))
                {
                    File.Delete(frmMain.DatabaseDir + "BetfairLive.mdb");
                }
            }
            StatusLabel.ForeColor = System.Drawing.Color.LimeGreen;
            StatusLabel.Text = TranslationManager.Translate("Login Form", "Please Wait.  Loading Application && Data.");
            StatusLabel.Refresh();
            panel1.Visible = false;
            panel2.Visible = false;
            Text = TranslationManager.Translate("Login Form", "Loading..");
            Refresh();
            // Processes pending messages so the status text and hidden panels are painted before
            // MainInfoPanel is constructed.
            Application.DoEvents();
            MainInfoPanel mainInfoPanel = new MainInfoPanel();
            if (MainInfoPanel.LoadError != 0)
            {
                MessageBox.Show("Failed with error code " + MainInfoPanel.LoadError + "\r\nPlease restart the application.\r\nIf this problem persists, please report the issue of our forum.", "Application Load Error");
                Application.Exit();
            }
            Close();
            HelpAndUsefulLinksData defaultLink = null;
            List<object> list = new List<object>();
            foreach (object item in CategorySelector.Items)
            {
                // Collects the link categories of the other products. For example, on Betdaq
                // "Betfair Links" and "Matchbook Links" are removed and "Betdaq Links" stays.
                if ((item.ToString() == "Betfair Links" && BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value != BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair) || (item.ToString() == "Betdaq Links" && BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value != BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betdaq) || (item.ToString() == "Matchbook Links" && BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value != BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Matchbook))
                {
                    list.Add(item);
                }
            }
            if (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value != BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Betfair)
            {
                foreach (object item in CategorySelector.Items)
                {
                    if (item.ToString() == "Betfair Results")
                    {
                        list.Add(item);
                    }
                }
                CategorySelector.Items.Remove(list);
            }
            foreach (object item in list)
            {
                CategorySelector.Items.Remove(item);
            }
            CategorySelector.Visible = true;
            LinkSelector.Visible = true;
            // Every row flagged LoginDefault overwrites the previous one, so the last flagged row
            // is used.
            foreach (HelpAndUsefulLinksData row in Links.Rows)
            {
                if (row.LoginDefault)
                {
                    defaultLink = row;
                }
            }
            // Selects the default category without auto-selecting its first link, picks the
            // default link, then calls the link handler directly so the browser navigates to it.
            NavigateFirst = false;
            CategorySelector.SelectedItem = defaultLink.Category;
            LinkSelector.SelectedItem = defaultLink.Name;
            NavigateFirst = true;
            LinkSelector_SelectedIndexChanged(null, null);
            Thread zipperThread = new Thread(ZipProperties);
            zipperThread.IsBackground = true;
            zipperThread.Start();
        }
        public void showTermsAndConditions() {
        }
   }
}
