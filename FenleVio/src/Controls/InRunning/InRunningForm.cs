using System;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;

namespace FenleVio.Controls.InRunning
{
    /// <summary>
    /// The floating in-play interface: a row of stake buttons and the current stake, which a
    /// left click on a button sets. Shown and hidden through DisplayOptions.HideMe.
    /// </summary>
    public class InRunningForm : FloatingForm
    {
        public readonly InRunningStakeButtons StakeButtons;
        private readonly Label currentStakeLabel = new Label();

        /// <summary>
        /// A copy of the value of the button last left-clicked; null until then.
        /// </summary>
        public StakeButtonValue CurrentStake { get; private set; }

        public InRunningForm(InRunningFormOptions options)
            : base(options)
        {
            Text = TranslationManager.Translate("Main Info Bar Menu", "In-Play Interface");
            StakeButtons = new InRunningStakeButtons(options) { Location = Point.Empty };
            currentStakeLabel.AutoSize = true;
            Controls.Add(StakeButtons);
            Controls.Add(currentStakeLabel);
            ShowCurrentStake();
            StakeButtons.SizeChanged += (s, e) => FitToButtons();
            FitToButtons();
            InRunningStakeButton.NotifyUseStakeButtonValue.EventHandlers += UseStakeButtonValue;
        }

        private void UseStakeButtonValue(StakeButtonValue value)
        {
            if (value == null)
                return;
            CurrentStake = value.Copy();
            ShowCurrentStake();
        }

        private void ShowCurrentStake()
        {
            currentStakeLabel.Text = TranslationManager.Translate("In-Play Interface", "Stake") + ": " +
                (CurrentStake == null ? "-" : CurrentStake.ToString());
        }

        private void FitToButtons()
        {
            currentStakeLabel.Location = new Point(4, StakeButtons.Bottom + 2);
            ClientSize = new Size(StakeButtons.Width, currentStakeLabel.Bottom + 2);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                InRunningStakeButton.NotifyUseStakeButtonValue.EventHandlers -= UseStakeButtonValue;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The in-play interface's persisted options: the button style and font size, and each
        /// button's stake and staking type.
        /// </summary>
        public class InRunningFormOptions : FloatingForm.FloatingControlOptions
        {
            public EnhancedType<float> StakeButtonsFontSize = new EnhancedType<float>(8.25f);
            public EnhancedType<StakeButtonOptionsEnum> StakeButtonOptions = new EnhancedType<StakeButtonOptionsEnum>(StakeButtonOptionsEnum.LinearStakes);
            /// <summary>
            /// Indexed by button; index 19 is shown leftmost, so the defaults rise from left to right.
            /// </summary>
            public double[] Stakes = { 1000, 500, 400, 300, 250, 200, 150, 100, 75, 50, 40, 30, 25, 20, 15, 10, 8, 6, 4, 2 };
            public FenleVio.Options.StakingTypeEnum[] StakingTypes = new FenleVio.Options.StakingTypeEnum[InRunningStakeButtons.ButtonCount];

            public InRunningFormOptions()
            {
                for (int i = 0; i < StakingTypes.Length; i++)
                    StakingTypes[i] = FenleVio.Options.StakingTypeEnum.Stake;
            }

            protected override void SetObject(object obj)
            {
                base.SetObject(obj);
                InRunningFormOptions loaded = obj as InRunningFormOptions;
                if (loaded == null)
                    return;
                StakeButtonsFontSize.Value = loaded.StakeButtonsFontSize.Value;
                StakeButtonOptions.Value = loaded.StakeButtonOptions.Value;
                // Arrays of another length (an older save) are ignored; the instances are kept.
                if (loaded.Stakes != null && loaded.Stakes.Length == Stakes.Length)
                    Array.Copy(loaded.Stakes, Stakes, Stakes.Length);
                if (loaded.StakingTypes != null && loaded.StakingTypes.Length == StakingTypes.Length)
                    Array.Copy(loaded.StakingTypes, StakingTypes, StakingTypes.Length);
            }

            protected override FloatingForm.FloatingControlOptions NewObjectOptions()
            {
                return new InRunningFormOptions();
            }
        }
    }
}
