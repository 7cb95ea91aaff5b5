using System;
using System.Configuration;
using System.Windows.Forms;
using FenleVio.Controls;

namespace FenleVio
{
    static class Program
    {
        /// <summary>
        /// Command line: [username [password [auto]]]; auto "true" logs in at once. The login
        /// window is shown modally, so closing it only hides it and it stays on as the help window.
        /// The main window opens only when the login went through.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Empty (the default) keeps the real hosts.
            BetfairAPI.LoopbackRedirect.Register(ConfigurationManager.AppSettings["ExchangeBaseAddress"]);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var login = new frmLogin(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
            login.ShowDialog();
            // loggedIn() builds the MainInfoPanel, which registers itself as MainInfoPanel.Instance.
            if (frmMain.LoggedIn.Value && MainInfoPanel.Instance != null)
                Application.Run(new frmMain(MainInfoPanel.Instance));
        }
    }
}
