// Stand-in for the Windows-only WebView2 runtime (Microsoft.Web.WebView2.WinForms): it renders nothing and fetches nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>
    /// A plain control in place of the browser. The core is initialised when the handle is
    /// created; until then setting Source only records the address, and the last one recorded
    /// is navigated to right after CoreWebView2InitializationCompleted.
    /// </summary>
    public class WebView2 : Control
    {
        Uri source;

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Setting it records the address; once the core exists it also raises NavigationStarting,
        /// NavigationCompleted (success) and the core's DOMContentLoaded.
        /// </summary>
        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                if (CoreWebView2 != null && value != null)
                    Navigated();
            }
        }

        /// <summary>
        /// The scripts run and the addresses navigated to, in order (for tests).
        /// </summary>
        public readonly List<string> Scripts = new List<string>(), Pages = new List<string>();

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            Scripts.Add(javaScript);
            // No page runs here; "null" is what a script with no value returns.
            return Task.FromResult("null");
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (CoreWebView2 != null)
                return;
            var props = CreationProperties ?? new CoreWebView2CreationProperties();
            CoreWebView2 = new CoreWebView2(props.UserDataFolder, props.ProfileName, uri => Source = new Uri(uri));
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(true));
            if (source != null)
                Navigated();
        }

        void Navigated()
        {
            Pages.Add(source.ToString());
            NavigationStarting?.Invoke(this, new CoreWebView2NavigationStartingEventArgs());
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true));
            CoreWebView2.RaiseDOMContentLoaded();
        }
    }
}
