using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DB_To_XML_Converter
{
    /// <summary>
    /// Base of every row. A row's public fields are read from the attributes of the same name.
    /// </summary>
    public abstract class XMLROW
    {
    }

    public static class XmlDataFiles
    {
        /// <summary>
        /// The program's Data folder, beside the program (tests may point it elsewhere).
        /// </summary>
        public static string Folder = FindFolder();

        private static string FindFolder()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            return Directory.Exists(folder) ? folder : Path.Combine(Application.StartupPath, "Data");
        }
    }

    /// <summary>
    /// The rows of one data file: each element under the root is a row.
    /// </summary>
    public class XMLTable<TRow> where TRow : XMLROW, new()
    {
        public readonly List<TRow> Rows = new List<TRow>();
        protected readonly XElement Root;

        public XMLTable(string fileName)
        {
            try
            {
                Root = XDocument.Load(Path.Combine(XmlDataFiles.Folder, fileName)).Root;
                var fields = typeof(TRow).GetFields();
                foreach (var element in Root.Elements())
                {
                    var row = new TRow();
                    foreach (var field in fields)
                    {
                        var attribute = element.Attribute(field.Name);
                        if (attribute != null)
                            field.SetValue(row, Convert.ChangeType(attribute.Value, field.FieldType, CultureInfo.InvariantCulture));
                    }
                    Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                FenleVio.ErrorManager.LogException(this, "Load " + fileName, ex);
            }
        }
    }

    public class HelpAndUsefulLinksData : XMLROW
    {
        public string Category, Name, Link;
        public bool LoginDefault;
    }

    public class HelpAndUsefulLinksTable : XMLTable<HelpAndUsefulLinksData>
    {
        public HelpAndUsefulLinksTable() : base("Links.xml") { }
    }

    public class LinksCategoriesData : XMLROW
    {
        public string Category;
    }

    public class LinksCategoriesTable : XMLTable<LinksCategoriesData>
    {
        public LinksCategoriesTable() : base("LinkCategories.xml") { }
    }

    /// <summary>
    /// One user-interface language; shown by its name.
    /// </summary>
    public class LanguageData : XMLROW
    {
        public string BetfairLanguageCode, Name;

        public override string ToString()
        {
            return Name;
        }
    }

    public class LanguageTable : XMLTable<LanguageData>
    {
        public LanguageTable() : base("Languages.xml") { }
    }

    /// <summary>
    /// Category "UserManual": for language Type, the manual link OriginalText is replaced by
    /// ReplacementText.
    /// </summary>
    public class TextReplacementData : XMLROW
    {
        public string Category, Type, OriginalText, ReplacementText;
    }

    public class TextReplacementTable : XMLTable<TextReplacementData>
    {
        public TextReplacementTable() : base("TextReplacements.xml") { }
    }

    /// <summary>
    /// A translated text: Language is the lower-case language code.
    /// </summary>
    public class TranslationData : XMLROW
    {
        public string Language, Category, Text, Translation;
    }

    public class TranslationTable : XMLTable<TranslationData>
    {
        private readonly Dictionary<string, string> index = new Dictionary<string, string>();

        public TranslationTable()
            : base("Translations.xml")
        {
            foreach (var row in Rows)
                index[Key(row.Language, row.Category, row.Text)] = row.Translation;
        }

        private static string Key(string language, string category, string text)
        {
            return (language ?? "").ToLowerInvariant() + "\u0001" + category + "\u0001" + text;
        }

        /// <summary>
        /// Null when there is no translation.
        /// </summary>
        public string Find(string language, string category, string text)
        {
            string translation;
            return index.TryGetValue(Key(language, category, text), out translation) ? translation : null;
        }
    }

    /// <summary>
    /// A feature switch by Id, e.g. "LiveScores" or "Terms" (on at Version 1).
    /// </summary>
    public class VersionsData : XMLROW
    {
        public string Id;
        public int Version;
    }

    public class VersionsTable : XMLTable<VersionsData>
    {
        public VersionsTable() : base("Versions.xml") { }

        public VersionsData FindById(string id)
        {
            return Rows.FirstOrDefault(r => r.Id == id);
        }
    }

    /// <summary>
    /// The login window's start page for an exchange and language.
    /// </summary>
    public class ExchangeSplashPageData : XMLROW
    {
        public string Exchange, LanguageCode, SplashPage;
    }

    public class ExchangeSplashPageTable : XMLTable<ExchangeSplashPageData>
    {
        public ExchangeSplashPageTable() : base("SplashPages.xml") { }

        /// <summary>
        /// Whether the pages per exchange and language are used (the root's ExchangeLanguageFlag).
        /// </summary>
        public bool ExchangeLanguageFlag
        {
            get { return Root != null && (string)Root.Attribute("ExchangeLanguageFlag") == "true"; }
        }

        public ExchangeSplashPageData FindByExchangeLanguageCode(string exchange, string languageCode)
        {
            return Rows.FirstOrDefault(r => r.Exchange == exchange && string.Equals(r.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class BulkDataFile
    {
        public readonly HelpAndUsefulLinksTable HelpAndUsefulLinksTable = new HelpAndUsefulLinksTable();
        public readonly LinksCategoriesTable LinksCategoriesTable = new LinksCategoriesTable();
        public readonly TextReplacementTable TextReplacementTable = new TextReplacementTable();
    }

    public class VersionsDataFile
    {
        public readonly VersionsTable versionsTable = new VersionsTable();
        public readonly ExchangeSplashPageTable exchangeSplashPageTable = new ExchangeSplashPageTable();
    }

    public class TranslationDataFile
    {
        public readonly LanguageTable LanguageTable = new LanguageTable();
        public readonly TranslationTable TranslationTable = new TranslationTable();
    }
}
