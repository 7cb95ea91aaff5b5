using System;
using System.Net;

namespace BetfairAPI
{
    /// <summary>
    /// Sends every https:// request to BaseAddress/host/path?query instead, so that a stand-in on
    /// this machine serves the hosts the code names.
    /// </summary>
    public class LoopbackRedirect : IWebRequestCreate
    {
        public static string BaseAddress { get; private set; }

        /// <summary>
        /// An empty address leaves requests on their real hosts.
        /// </summary>
        public static void Register(string baseAddress)
        {
            if (string.IsNullOrEmpty(baseAddress))
                return;
            if (BaseAddress == null)
                WebRequest.RegisterPrefix("https://", new LoopbackRedirect());
            BaseAddress = baseAddress.TrimEnd('/');
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(new Uri(BaseAddress + "/" + uri.Host + uri.PathAndQuery));
        }
    }
}
