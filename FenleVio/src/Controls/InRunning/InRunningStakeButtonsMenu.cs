/*
 * Builds one stake button's right-click menu: a label, the button's StakeBox, a separator, and one
 * checkable item per StakingTypeEnum value, with underscores shown as spaces. Clicking an item
 * writes the shared stakingType value, and Enter in the StakeBox closes the menu.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;

namespace FenleVio.Controls.InRunning
{
    /// <summary>
    /// The right-click menu of one stake button: its StakeBox to edit the stake, and one item
    /// per staking type. Choosing a type writes stakingType.Value, which the button follows.
    /// </summary>
    public class InRunningStakeButtonsMenu : ContextMenuStrip
    {
        private readonly EnhancedType<Options.StakingTypeEnum> stakingType;

        public InRunningStakeButtonsMenu(EnhancedType<Options.StakingTypeEnum> stakingType, InRunningStakeButton button)
        {
            this.stakingType = stakingType;
            Items.Add(new ToolStripLabel(TranslationManager.Translate("In-Play Interface", "Stake")));
            Items.Add(new ToolStripControlHost(button.StakeBox));
            Items.Add(new ToolStripSeparator());
            foreach (Options.StakingTypeEnum type in Enum.GetValues(typeof(Options.StakingTypeEnum)))
            {
                // Tag keeps the enum value so OnOpening can match each item to the current type.
                ToolStripMenuItem item = new ToolStripMenuItem(type.ToString().Replace('_', ' ')) { Tag = type };
                // Each loop pass captures its own type, so every item sets its own value.
                item.Click += (s, e) => this.stakingType.Value = type;
                Items.Add(item);
            }
            button.StakeBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                    Close();
            };
        }

        protected override void OnOpening(CancelEventArgs e)
        {
            // The checks are set again on every opening, so the mark follows the value even if it
            // changed since the last showing.
            foreach (ToolStripItem item in Items)
            {
                if (item is ToolStripMenuItem menuItem)
                    menuItem.Checked = stakingType == (Options.StakingTypeEnum)menuItem.Tag;
            }
            // The base call comes after the marks are set, so Opening handlers and the shown menu
            // see them.
            base.OnOpening(e);
        }
    }
}
