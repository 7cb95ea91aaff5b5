// Stand-in for the Windows-only WebView2 runtime (Microsoft.Web.WebView2.Core): it renders nothing and fetches nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2CreationProperties
    {
        public string UserDataFolder { get; set; }

        public string ProfileName { get; set; }
    }

    /// <summary>
    /// The browser core of one control. Controls with the same user data folder and profile share
    /// one cookie store, as the real runtime does.
    /// </summary>
    public class CoreWebView2
    {
        static readonly Dictionary<string, List<CoreWebView2Cookie>> stores = new Dictionary<string, List<CoreWebView2Cookie>>();

        readonly Action<string> navigate;

        internal CoreWebView2(string userDataFolder, string profileName, Action<string> navigate)
        {
            this.navigate = navigate;
            List<CoreWebView2Cookie> cookies;
            lock (stores)
            {
                string key = userDataFolder + "|" + profileName;
                if (!stores.TryGetValue(key, out cookies))
                    stores[key] = cookies = new List<CoreWebView2Cookie>();
            }
            CookieManager = new CoreWebView2CookieManager(cookies);
            Profile = new CoreWebView2Profile(cookies);
        }

        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;

#pragma warning disable CS0067 // no page runs here that could open a window
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
#pragma warning restore CS0067

        public CoreWebView2CookieManager CookieManager { get; }

        public CoreWebView2Profile Profile { get; }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public CoreWebView2Environment Environment { get; } = new CoreWebView2Environment();

        public void Navigate(string uri)
        {
            navigate(uri);
        }

        public void NavigateWithWebResourceRequest(CoreWebView2WebResourceRequest request)
        {
            // Only the request's Uri is used; the real runtime also sends the request's Method and
            // Content, so a POST made here becomes a plain navigation to the address.
            navigate(request.Uri);
        }

        internal void RaiseDOMContentLoaded()
        {
            DOMContentLoaded?.Invoke(this, new CoreWebView2DOMContentLoadedEventArgs());
        }
    }

    public class CoreWebView2Environment
    {
        public CoreWebView2WebResourceRequest CreateWebResourceRequest(string uri, string Method, Stream postData, string Headers)
        {
            // The Headers argument is dropped in this stub, while the real environment puts those
            // headers on the request it creates.
            return new CoreWebView2WebResourceRequest { Uri = uri, Method = Method, Content = postData };
        }
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; set; }

        public string Method { get; set; }

        public Stream Content { get; set; }
    }

    public class CoreWebView2Settings
    {
        /// <summary>
        /// A fixed agent string here; the real settings report the browser's own user agent.
        /// </summary>
        public string UserAgent { get; set; } = "Mozilla/5.0 (WebView2 stand-in)";

        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }

    public class CoreWebView2Profile
    {
        readonly List<CoreWebView2Cookie> cookies;

        internal CoreWebView2Profile(List<CoreWebView2Cookie> cookies)
        {
            this.cookies = cookies;
        }

        /// <summary>
        /// Only cookies are kept, so clearing the browsing data clears them.
        /// </summary>
        public Task ClearBrowsingDataAsync()
        {
            lock (cookies)
                cookies.Clear();
            return Task.FromResult(0);
        }
    }

    public enum CoreWebView2CookieSameSiteKind
    {
        None,
        Lax,
        Strict
    }

    public class CoreWebView2Cookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        public bool IsHttpOnly { get; set; }

        public bool IsSecure { get; set; }

        public CoreWebView2CookieSameSiteKind SameSite { get; set; } = CoreWebView2CookieSameSiteKind.Lax;
    }

    /// <summary>
    /// Cookies kept in memory. A cookie is sent to a host that is its domain or ends with
    /// "." + its domain (a leading dot on the domain is ignored).
    /// </summary>
    public class CoreWebView2CookieManager
    {
        readonly List<CoreWebView2Cookie> cookies;

        internal CoreWebView2CookieManager(List<CoreWebView2Cookie> cookies)
        {
            this.cookies = cookies;
        }

        public CoreWebView2Cookie CreateCookie(string name, string value, string Domain, string Path)
        {
            return new CoreWebView2Cookie { Name = name, Value = value, Domain = Domain, Path = Path };
        }

        public void AddOrUpdateCookie(CoreWebView2Cookie cookie)
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                cookies.Add(cookie);
            }
        }

        /// <summary>
        /// An empty uri gives every cookie.
        /// </summary>
        public Task<List<CoreWebView2Cookie>> GetCookiesAsync(string uri)
        {
            string host = string.IsNullOrEmpty(uri) ? null : new Uri(uri).Host;
            lock (cookies)
                return Task.FromResult(cookies.FindAll(c =>
                {
                    string domain = (c.Domain ?? "").TrimStart('.');
                    // Only the host is matched here; the real manager also matches the cookie's
                    // Path against the path of the uri.
                    return host == null || string.Equals(host, domain, StringComparison.OrdinalIgnoreCase) || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
                }));
        }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Never raised here: no page runs that could open a window.
    /// </summary>
    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
