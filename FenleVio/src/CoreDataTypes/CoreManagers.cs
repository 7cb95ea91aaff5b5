using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FenleVio.Options;

namespace FenleVio
{
    public static class ErrorManager
    {
        public static string LogFile = Path.Combine(Path.GetTempPath(), "FenleVio_errors.log");

        private static readonly object sync = new object();

        /// <summary>
        /// Appends the exception to LogFile; never throws.
        /// </summary>
        public static void LogException(object source, string where, Exception ex)
        {
            try
            {
                string name = source as string ?? (source == null ? "" : source.GetType().FullName);
                lock (sync)
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + name + "." + where + ": " + ex + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}

namespace FenleVio.CoreDataTypes
{
    /// <summary>
    /// Looks texts up in the translations data file for the current language.
    /// </summary>
    public static class TranslationManager
    {
        /// <summary>
        /// Lower case, e.g. "en" or "cz"; starts as the saved language.
        /// </summary>
        public static readonly EnhancedType<string> LanguageCode = new EnhancedType<string>(ApplicationOptionsManager.ApplicationOptions.Language.ToLower());

        /// <summary>
        /// A text without a translation comes back unchanged.
        /// </summary>
        public static string Translate(string category, string text)
        {
            if (text == null || LanguageCode.Value == null)
                return text;
            return ApplicationOptionsManager.TranslationFile.TranslationTable.Find(LanguageCode.Value, category, text) ?? text;
        }
    }

    /// <summary>
    /// The menu and toolbar images, by key. Blank placeholders drawn in code.
    /// </summary>
    public static class IconManager
    {
        public static readonly ImageList m_ImageList = NewImageList();

        private static ImageList NewImageList()
        {
            var list = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
            foreach (var key in new[] { "14", "42", "52", "136", "164", "178", "179", "200", "201", "202", "206", "207", "208", "209", "212", "218", "219", "275", "276", "301", "310", "316" })
                list.Images.Add(key, new Bitmap(16, 16));
            return list;
        }
    }
}
