using System.Drawing;
using DB_To_XML_Converter;
using FenleVio.Controls;
using FenleVio.Forms.Floating_Controls;

namespace FenleVio.Options
{
    /// <summary>
    /// Saved files store enum members by name (StringEnumConverter), so renaming a member leaves an
    /// older saved value unreadable; that member is then skipped and keeps its default.
    /// </summary>
    public enum StakingTypeEnum
    {
        Stake,
        Liability,
        Profit
    }

    /// <summary>
    /// The user's application-wide options.
    /// </summary>
    public class ApplicationOptions : ObjectOptions<ApplicationOptions>
    {
        /// <summary>
        /// These names are written to the settings file as text. A renamed member no longer matches
        /// a saved name, so the saved mode is dropped and Betfair_Live applies.
        /// </summary>
        public enum OperationModeEnum { Betfair_Live, Betfair_Training_Mode, Betdaq_COM, Betdaq_UK, Matchbook }
        public enum NationalityEnum { International, Romanian, Sweden }
        public enum CaptionDisplayEnum { Default, The_Time, Betfair_Username, Forum_Name, Full_Name }
        public enum MainInfoBarMarketSwitch { Same_Market_Only, Mouse_Over_Selection }

        /// <summary>
        /// The field initializers are the defaults. They stay in force when no file exists or a
        /// member is missing from it.
        /// </summary>
        public EnhancedType<OperationModeEnum> OperationMode = new EnhancedType<OperationModeEnum>(OperationModeEnum.Betfair_Live);
        public EnhancedType<NationalityEnum> Nationality = new EnhancedType<NationalityEnum>(NationalityEnum.International);
        /// <summary>
        /// A language code of the languages table, e.g. "EN" or "CZ".
        /// </summary>
        public string Language = "EN";
        /// <summary>
        /// OnMove and OnResizeEnd in frmLogin write these two, and OnLoad and OnVisibleChanged read
        /// them back.
        /// </summary>
        public Point HelpScreenLocation = new Point(100, 100);
        public Size HelpScreenSize = new Size(1000, 700);
        public EnhancedType<double> TrainingModeBank = new EnhancedType<double>(1000);
        public EnhancedType<LayoutManager.BetLayoutTypeEnum> Layout = new EnhancedType<LayoutManager.BetLayoutTypeEnum>(LayoutManager.BetLayoutTypeEnum.Standard);
        public EnhancedType<CaptionDisplayEnum> CaptionDisplay = new EnhancedType<CaptionDisplayEnum>(CaptionDisplayEnum.Default);
        public EnhancedType<MainInfoBarMarketSwitch> MainInfoLadderSelect = new EnhancedType<MainInfoBarMarketSwitch>(MainInfoBarMarketSwitch.Same_Market_Only);
        public BOOL RemovedRunnerNotification = new BOOL(true);
        /// <summary>
        /// Read by LayoutManager.SingleSelectionOnly: bets are placed on one runner at a time.
        /// </summary>
        public BOOL SingleSelectionOnly = new BOOL(false);

        protected override ApplicationOptions NewObjectOptions()
        {
            return new ApplicationOptions();
        }

        /// <summary>
        /// Values go into the existing EnhancedType instances through .Value instead of replacing
        /// the fields, so anything subscribed to those instances stays attached. A new field has to
        /// be copied here as well, or its saved value is read and then dropped.
        /// </summary>
        protected override void SetObject(object obj)
        {
            var o = (ApplicationOptions)obj;
            OperationMode.Value = o.OperationMode.Value;
            Nationality.Value = o.Nationality.Value;
            // A null or empty saved language keeps "EN". The frmLogin static constructor calls
            // Language.ToLower(), which needs a non-null string.
            if (!string.IsNullOrEmpty(o.Language))
                Language = o.Language;
            // Point and Size are structs, so these are value copies.
            HelpScreenLocation = o.HelpScreenLocation;
            HelpScreenSize = o.HelpScreenSize;
            TrainingModeBank.Value = o.TrainingModeBank.Value;
            Layout.Value = o.Layout.Value;
            CaptionDisplay.Value = o.CaptionDisplay.Value;
            MainInfoLadderSelect.Value = o.MainInfoLadderSelect.Value;
            RemovedRunnerNotification.Value = o.RemovedRunnerNotification.Value;
            SingleSelectionOnly.Value = o.SingleSelectionOnly.Value;
        }
    }

    /// <summary>
    /// API call settings.
    /// </summary>
    public class APICallOptions : ObjectOptions<APICallOptions>
    {
        /// <summary>
        /// Logs in to Betdaq through its VIP bus.
        /// </summary>
        public bool SpecialBus;

        protected override APICallOptions NewObjectOptions()
        {
            return new APICallOptions();
        }

        protected override void SetObject(object obj)
        {
            // This is the only member copied, so any field added to this class loads only if it is
            // copied here too.
            SpecialBus = ((APICallOptions)obj).SpecialBus;
        }
    }

    /// <summary>
    /// The loaded options and data files, ready before any form is built.
    /// </summary>
    public static class ApplicationOptionsManager
    {
        /// <summary>
        /// Static initializers run in textual order the first time this class is touched. They read
        /// the files under ObjectOptions.SettingsFolder, so any change to that folder has to come
        /// before the first access.
        /// </summary>
        public static readonly ApplicationOptions ApplicationOptions = ApplicationOptions.LoadCoreOptions(new ApplicationOptions());
        public static readonly APICallOptions APICallOptions = APICallOptions.LoadCoreOptions(new APICallOptions());

        public static readonly BulkDataFile BulkFile = new BulkDataFile();
        public static readonly VersionsDataFile versionsFile = new VersionsDataFile();
        public static readonly TranslationDataFile TranslationFile = new TranslationDataFile();

        /// <summary>
        /// A nested static class is initialized on its own, so this options file is read only when
        /// GraphOptions is first used.
        /// </summary>
        public static class GraphOptions
        {
            public static readonly FloatingMarketOverviewForm.FloatingMarketOverviewOptions FloatingMarketOverviewOptions =
                LoadHidden(new FloatingMarketOverviewForm.FloatingMarketOverviewOptions());
        }

        public static readonly FenleVio.Controls.Dutching.FloatingDutchingForm.FloatingDutchingOptions FloatingDutchingOptions =
            LoadHidden(new FenleVio.Controls.Dutching.FloatingDutchingForm.FloatingDutchingOptions());
        public static readonly FenleVio.Controls.InRunning.InRunningForm.InRunningFormOptions InRunningFormOptions =
            LoadHidden(new FenleVio.Controls.InRunning.InRunningForm.InRunningFormOptions());
        public static readonly FenleVio.Controls.RaceTimer.RaceTimeManagerForm.RaceTimeManagerFormOptions RaceTimeManagerFormOptions =
            LoadHidden(new FenleVio.Controls.RaceTimer.RaceTimeManagerForm.RaceTimeManagerFormOptions());
        public static readonly FenleVio.Controls.Video.FloatingVideoForm.FloatingVideoOptions FloatingVideoOptions =
            LoadHidden(new FenleVio.Controls.Video.FloatingVideoForm.FloatingVideoOptions());
        public static readonly FenleVio.Controls.HeadToHead.FloatingHeadToHead.FloatingHeadToHeadOptions FloatingHeadToHeadOptions =
            LoadHidden(new FenleVio.Controls.HeadToHead.FloatingHeadToHead.FloatingHeadToHeadOptions());

        /// <summary>
        /// Floating forms start hidden; the saved state then applies.
        /// </summary>
        private static T LoadHidden<T>(T options) where T : FloatingForm.FloatingControlOptions
        {
            // This is set before the load, so a saved HideMe still wins. Without a file, or
            // without that member in it, the form starts hidden.
            options.HideMe.Value = true;
            // LoadCoreOptions returns the same object it was given, so the cast back to T holds.
            return (T)FloatingForm.FloatingControlOptions.LoadCoreOptions(options);
        }
    }

    /// <summary>
    /// Saving or loading a settings scheme: every options object saves or reloads itself, then
    /// the panels refresh.
    /// </summary>
    public static class ProfileSchemeManager
    {
        public static readonly VoidEvent SaveSettingsScheme = new VoidEvent();
        public static readonly VoidEvent LoadSettingsScheme = new VoidEvent();
        public static readonly VoidEvent SchemeLoaded1 = new VoidEvent();
    }
}
