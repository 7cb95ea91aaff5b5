/*
 * Turns chosen entries of a panel's context menu into toolbar buttons and keeps the holder panel
 * as tall as those buttons. UpdateToolbarMenu gives a FenleVioToolBar its menu and options,
 * appends a "Toolbar" submenu and rebuilds the buttons. Each choice in that submenu toggles an
 * entry's key in the options' Buttons and rebuilds again. A rebuild runs only while the toolbar is
 * Active and raises Rebuilt, which the holder answers by refitting its height. Entries are matched
 * by KeyOf keys, not texts, so reordering entries of one type changes which buttons show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Options;

namespace FenleVio.Forms.Floating_Controls
{
    /// <summary>
    /// Which entries of a panel's menu its toolbar shows.
    /// </summary>
    public class ToolBarOptions
    {
        /// <summary>
        /// Keys made by FenleVioToolBar.KeyOf; buttons follow the menu's order, not this list's.
        /// </summary>
        public List<string> Buttons = new List<string>();
    }

    /// <summary>
    /// A row of buttons for chosen entries of Menu; a button clicks its entry.
    /// </summary>
    public class FenleVioToolBar : ToolStrip
    {
        private bool active;

        public FenleVioContextMenuStripBase Menu { get; set; }
        public ToolBarOptions Options { get; set; }
        public bool DrawBottomBorder { get; set; }
        public bool DrawSideBorder { get; set; }
        public bool HasButtons { get { return Items.Count > 0; } }
        /// <summary>
        /// Raised when the buttons were rebuilt.
        /// </summary>
        public readonly VoidEvent Rebuilt = new VoidEvent();

        /// <summary>
        /// While inactive the buttons are not rebuilt; turning active rebuilds them.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set
            {
                bool was = active;
                active = value;
                // Only a change from false to true rebuilds; turning inactive leaves the current
                // buttons in place.
                if (value && !was)
                    RefreshToolBar();
            }
        }

        public FenleVioToolBar()
        {
            GripStyle = ToolStripGripStyle.Hidden;
            Dock = DockStyle.Top;
            ImageList = IconManager.m_ImageList;
        }

        /// <summary>
        /// The key of a menu entry: its type and its place among entries of that type.
        /// </summary>
        public static string KeyOf(ToolStripItemCollection items, ToolStripItem item)
        {
            // Counts earlier entries of the exact same type, so a separator between menu items
            // does not shift their keys: for [item A, separator, item B], B's key ends in "#1".
            int n = 0;
            foreach (ToolStripItem other in items)
            {
                if (other == item)
                    break;
                // Exact type comparison, so subclasses such as FenleVioMenuItem are numbered apart
                // from plain ToolStripMenuItem entries.
                if (other.GetType() == item.GetType())
                    n++;
            }
            return item.GetType().FullName + "#" + n;
        }

        public void RefreshToolBar()
        {
            if (!active || Menu == null || Options == null || IsDisposed)
                return;
            SuspendLayout();
            Items.Clear();
            foreach (ToolStripItem item in Menu.Items)
            {
                var menuItem = item as ToolStripMenuItem;
                // Separators and other non-menu entries never become buttons.
                if (menuItem == null || !Options.Buttons.Contains(KeyOf(Menu.Items, item)))
                    continue;
                (menuItem as FenleVioMenuItem)?.SetMenu();
                // A menu text writes a literal ampersand as "&&"; the button shows it as "&",
                // while the tooltip keeps the menu text unchanged.
                var button = new ToolStripButton(menuItem.Text.Replace("&&", "&"), menuItem.Image)
                {
                    DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                    Checked = menuItem.Checked,
                    ToolTipText = menuItem.Text
                };
                // Rebuilding after the click picks up any new Checked state or text the entry's
                // click gave it.
                button.Click += (s, e) => { menuItem.PerformClick(); RefreshToolBar(); };
                Items.Add(button);
            }
            ResumeLayout();
            // ToolbarHolder.Fit listens here to resize itself to the new buttons.
            Rebuilt.TriggerEvent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Palette.Colour("Header Dark Shade")))
            {
                if (DrawBottomBorder)
                    e.Graphics.DrawLine(pen, 0, Height - 1, Width - 1, Height - 1);
                if (DrawSideBorder)
                {
                    e.Graphics.DrawLine(pen, 0, 0, 0, Height - 1);
                    e.Graphics.DrawLine(pen, Width - 1, 0, Width - 1, Height - 1);
                }
            }
        }
    }

    /// <summary>
    /// Holds a panel's toolbar where it is shown (the docked container or the floating window);
    /// it is as tall as the toolbar when the toolbar has buttons, else empty.
    /// </summary>
    public class ToolbarHolder : Panel
    {
        private FenleVioToolBar toolBar;
        public readonly ToolBarOptions Options;

        public ToolbarHolder(ToolBarOptions options)
        {
            Options = options;
            Height = 0;
        }

        public FenleVioToolBar ToolBar
        {
            get { return toolBar; }
            set
            {
                // Unhooks the old toolbar so its rebuilds no longer resize this holder.
                if (toolBar != null)
                    toolBar.Rebuilt.EventHandlers -= Fit;
                toolBar = value;
                if (value != null)
                {
                    Controls.Add(value);
                    value.Dock = DockStyle.Top;
                    value.Rebuilt.EventHandlers += Fit;
                }
                Fit();
            }
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            // When the toolbar moves to another holder, its Parent changes and Fit collapses this
            // holder to zero height.
            Fit();
        }

        private void Fit()
        {
            // Zero when there is no toolbar, it sits elsewhere or it has no buttons, so an empty
            // toolbar takes no space.
            Height = toolBar != null && toolBar.Parent == this && toolBar.HasButtons ? toolBar.PreferredSize.Height : 0;
        }

        /// <summary>
        /// Gives the toolbar its menu and options, and adds to the menu a "Toolbar" submenu that
        /// picks which entries show as buttons.
        /// </summary>
        public static void UpdateToolbarMenu(ContextMenuStrip menu, Control control, ToolBarOptions options, FenleVioToolBar toolbar)
        {
            toolbar.Options = options;
            // A menu already set is kept; a menu that is not a FenleVioContextMenuStripBase leaves
            // Menu null, and RefreshToolBar then does nothing.
            if (toolbar.Menu == null)
                toolbar.Menu = menu as FenleVioContextMenuStripBase;
            if (menu != null)
                menu.Items.Add(new ToolbarChoiceMenu(menu, options, toolbar));
            toolbar.RefreshToolBar();
        }

        private class ToolbarChoiceMenu : FenleVioMenuItem
        {
            public ToolbarChoiceMenu(ContextMenuStrip menu, ToolBarOptions options, FenleVioToolBar toolbar)
                : base(TranslationManager.Translate("Navigator Menu", "Toolbar"))
            {
                // A placeholder so the item has a drop-down to open; the real choices replace it
                // on opening.
                DropDownItems.Add(new ToolStripSeparator());
                DropDownOpening += (s, e) =>
                {
                    // Rebuilt on every opening so the list matches the menu's current entries and
                    // the current choices.
                    DropDownItems.Clear();
                    foreach (ToolStripItem item in menu.Items)
                    {
                        // Skips this submenu itself and any entry with its own submenu, since
                        // neither can act as a single button.
                        if (!(item is ToolStripMenuItem) || item == this || ((ToolStripMenuItem)item).HasDropDownItems)
                            continue;
                        string key = FenleVioToolBar.KeyOf(menu.Items, item);
                        var choice = new ToolStripMenuItem(item.Text) { Checked = options.Buttons.Contains(key) };
                        choice.Click += (s2, e2) =>
                        {
                            // Remove returns false when the key is absent, so one click toggles
                            // the entry on or off.
                            if (!options.Buttons.Remove(key))
                                options.Buttons.Add(key);
                            toolbar.RefreshToolBar();
                        };
                        DropDownItems.Add(choice);
                    }
                };
            }
        }
    }
}
