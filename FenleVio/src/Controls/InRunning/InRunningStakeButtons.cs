using System.Windows.Forms;

namespace FenleVio.Controls.InRunning
{
    /// <summary>
    /// The row of the in-play interface's 20 stake buttons. Each button is docked left, so the
    /// last one added (index 19) sits at the left end, the one painted without a left divider.
    /// Edits of a button's stake or staking type are written back to the form's options.
    /// </summary>
    public class InRunningStakeButtons : Control
    {
        public const int ButtonCount = 20;
        public readonly InRunningStakeButton[] Buttons = new InRunningStakeButton[ButtonCount];

        public InRunningStakeButtons(InRunningForm.InRunningFormOptions options)
        {
            DoubleBuffered = true;
            for (int i = 0; i < ButtonCount; i++)
            {
                int index = i;
                InRunningStakeButton button = new InRunningStakeButton(options, index);
                // The value must exist and the button must sit in this row before its stake changes.
                button.StakeButtonValue = new StakeButtonValue();
                // Room either side, so a one-digit stake is still easy to click.
                button.Padding = new Padding(3, 0, 3, 0);
                Controls.Add(button);
                button.Stake = options.Stakes[index];
                button.StakingType = options.StakingTypes[index];
                button.StakeButtonValue.Stake = button.Stake;
                button.StakeButtonValue.StakingType = button.StakingType;

                button.StakeBox.OnStakeChange.EventHandlers += () => options.Stakes[index] = button.Stake;
                button.StakeBox.StakingType.OnChanged.EventHandlers += () => options.StakingTypes[index] = button.StakingType;
                // A new font size or stake text changes the AutoSize width.
                button.SizeChanged += (s, e) => DoLayout();
                Buttons[index] = button;
            }
            options.StakeButtonsFontSize.OnChanged.EventHandlers += RepaintButtons;
            options.StakeButtonOptions.OnChanged.EventHandlers += RepaintButtons;
            DoLayout();
        }

        /// <summary>
        /// Lays the buttons out again and sizes the row to fit them.
        /// </summary>
        public void DoLayout()
        {
            int width = 0, height = 0;
            foreach (InRunningStakeButton button in Buttons)
            {
                if (button == null)
                    return;
                width += button.PreferredWidth;
                height = System.Math.Max(height, button.PreferredHeight);
            }
            Size = new System.Drawing.Size(width, height + 6);
            PerformLayout();
        }

        private void RepaintButtons()
        {
            foreach (InRunningStakeButton button in Buttons)
                button.Invalidate();
        }
    }
}
