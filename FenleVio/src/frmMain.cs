using System;
using System.IO;
using System.Windows.Forms;
using FenleVio.Controls;
using FenleVio.Forms.Floating_Controls;

namespace FenleVio
{
    /// <summary>
    /// The main window: the toolbar on top and, below it, the main info bar that the login built.
    /// The bar sits in a holder panel because it writes its caption to its grandparent.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Every embedded browser shares this folder under the temp path and this profile.
        /// </summary>
        public const string USER_DATA_FOLDER = "FenleVio.WebView2";
        public const string USER_DATA_PROFILE = "FenleVio";

        /// <summary>
        /// Folders under the program's folder; each ends with the directory separator.
        /// </summary>
        public static readonly string IconsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Icons") + Path.DirectorySeparatorChar;
        public static readonly string DatabaseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database") + Path.DirectorySeparatorChar;

        /// <summary>
        /// The folder the options are saved in, ending with the directory separator. The login
        /// lists its subfolders, so reading it makes sure it exists.
        /// </summary>
        public static string SettingsDir
        {
            get
            {
                Directory.CreateDirectory(FenleVio.Options.ObjectOptions.SettingsFolder);
                return FenleVio.Options.ObjectOptions.SettingsFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }

        public static bool AdminUser;

        /// <summary>
        /// Set by the login window once a login has gone through.
        /// </summary>
        public static readonly EnhancedType<bool> LoggedIn = new EnhancedType<bool>(false);

        public static frmMain AppInstance;

        public readonly FenleVioToolBar Toolbar = new FenleVioToolBar();

        public frmMain(MainInfoPanel mainInfoPanel)
        {
            AppInstance = this;
            var holder = new Panel { Dock = DockStyle.Fill };
            mainInfoPanel.Dock = DockStyle.Left;
            holder.Controls.Add(mainInfoPanel);
            Controls.Add(holder);
            Controls.Add(Toolbar);
        }
    }
}
