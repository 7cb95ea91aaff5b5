using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;

namespace FenleVio.Options
{
    /// <summary>
    /// The named colours of the user interface.
    /// </summary>
    public static class Palette
    {
        public static readonly VoidEvent PaletteChanged = new VoidEvent();

        /// <summary>
        /// Keys use the default string comparer, so a lookup must match the name exactly, including
        /// case and spacing.
        /// </summary>
        private static readonly Dictionary<string, Color> colours = new Dictionary<string, Color>
        {
            { "Main Info Bar Background", Color.FromArgb(64, 64, 64) },
            { "Header Dark Shade", Color.FromArgb(45, 62, 80) },
            { "Control Back Color", Color.FromArgb(90, 90, 90) },
            { "Back Button", Color.FromArgb(166, 216, 255) },
            { "Back Button Text", Color.Black },
            { "Lay Button", Color.FromArgb(250, 183, 201) },
            { "Lay Button Text", Color.Black },
            { "Market Status - Delayed API Data", Color.Orange },
            { "Market Status - Closed", Color.FromArgb(192, 0, 0) },
            { "Market Status - Closed Text", Color.White },
            { "Market Status - In Play", Color.FromArgb(0, 150, 0) },
            { "Market Status - In Play Text", Color.White },
            { "Market Status - Suspended", Color.Gold },
            { "Market Status - Suspended Text", Color.Black },
            { "Positive Value Color", Color.FromArgb(0, 160, 0) },
            { "Negative Value Color", Color.FromArgb(210, 0, 0) },
        };

        /// <summary>
        /// An unknown name gives grey.
        /// </summary>
        public static Color Colour(string name)
        {
            Color colour;
            // Reads and SetColour take the same lock on the dictionary.
            lock (colours)
                return colours.TryGetValue(name, out colour) ? colour : Color.Gray;
        }

        public static void SetColour(string name, Color colour)
        {
            lock (colours)
                colours[name] = colour;
            // The event fires on every call, even when the colour has not changed.
            PaletteChanged.TriggerEvent();
        }
    }

    /// <summary>
    /// The vendor's server address, and whether it answers.
    /// </summary>
    public class UrlManager
    {
        public static readonly UrlManager Instance = new UrlManager();

        /// <summary>
        /// Example: with a check at 10:00, the next request goes out on the first call after 10:05.
        /// </summary>
        private static readonly TimeSpan CacheTime = TimeSpan.FromMinutes(5);
        private bool down;
        /// <summary>
        /// MinValue makes the very first call always send a request.
        /// </summary>
        private DateTime checkedAt = DateTime.MinValue;

        public string Url { get { return "https://vendor-home.example/"; } }

        /// <summary>
        /// True when Url + "status" does not answer with success within 3 seconds; the answer is
        /// kept for five minutes.
        /// </summary>
        public bool serversDown()
        {
            // The lock is held during the request, so a second caller waits up to the 3 second
            // timeout.
            lock (this)
            {
                if (DateTime.Now - checkedAt > CacheTime)
                {
                    // The request is synchronous. On the UI thread it blocks painting until it
                    // answers or times out.
                    down = !Answers();
                    checkedAt = DateTime.Now;
                }
                return down;
            }
        }

        private bool Answers()
        {
            try
            {
                var request = WebRequest.Create(Url + "status");
                request.Timeout = 3000;
                // GetResponse throws on most error statuses, and the catch turns that into "down".
                // The status check covers any error response that is returned without an
                // exception.
                using (var response = request.GetResponse() as HttpWebResponse)
                    return response != null && (int)response.StatusCode < 400;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
