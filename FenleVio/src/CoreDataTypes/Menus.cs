/*
 * Builds context menus whose items refresh their own state just before they are shown. A context
 * strip calls SetMenu on its top-level items as it opens, and each FenleVioMenuItem does the same
 * for its own drop-down items as that drop-down opens. Tick marks and images therefore come from
 * the bound values at display time, not from when the menu was built. Clicking writes the bound
 * value back, either by toggling a flag or by storing a chosen value, and can then refresh an
 * owning control or re-lay out a form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FenleVio.Controls;
using FenleVio.Forms.Floating_Controls;

namespace FenleVio.CoreDataTypes
{
    /// <summary>
    /// A menu item whose state is set by SetMenu, which the menu calls on every item as it opens.
    /// </summary>
    public class FenleVioMenuItem : ToolStripMenuItem
    {
        public FenleVioMenuItem(string text, string imageKey = null)
            : base(text)
        {
            // The image is looked up by key in the shared icon list; with no key, the item keeps
            // no image.
            if (imageKey != null)
                Image = IconManager.m_ImageList.Images[imageKey];
            // Only the item's direct children are refreshed here; deeper levels are refreshed when
            // their own drop-downs open.
            DropDownOpening += (s, e) => FenleVioContextMenuStripBase.SetMenus(DropDownItems);
        }

        /// <summary>
        /// The base does nothing, so plain items and separators keep whatever state they were
        /// given.
        /// </summary>
        public virtual void SetMenu()
        {
        }
    }

    /// <summary>
    /// These generic items, separators and strips only carry the object the menu acts on, set once
    /// at construction.
    /// </summary>
    public class FenleVioToolStripMenuItem<T> : FenleVioMenuItem
    {
        public T MenuObject { get; private set; }

        public FenleVioToolStripMenuItem(T menuObject, string text)
            : base(text)
        {
            MenuObject = menuObject;
        }
    }

    public class FenleVioToolStripSeparator<T> : ToolStripSeparator
    {
        public T MenuObject { get; private set; }

        public FenleVioToolStripSeparator(T menuObject)
        {
            MenuObject = menuObject;
        }
    }

    public class FenleVioContextMenuStripBase : ContextMenuStrip
    {
        public FenleVioContextMenuStripBase()
        {
            ImageList = IconManager.m_ImageList;
        }

        /// <summary>
        /// Items that are not FenleVioMenuItem, such as separators, are skipped by the
        /// null-conditional call.
        /// </summary>
        public static void SetMenus(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
                (item as FenleVioMenuItem)?.SetMenu();
        }

        protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
        {
            // State is set before base.OnOpening raises the Opening event, so handlers of that
            // event see current ticks.
            SetMenus(Items);
            base.OnOpening(e);
        }
    }

    public class FenleVioContextMenuStrip<T> : FenleVioContextMenuStripBase
    {
        public T MenuObject { get; private set; }

        public FenleVioContextMenuStrip(T menuObject)
        {
            MenuObject = menuObject;
        }
    }

    /// <summary>
    /// Ticked per the flag (per its inverse when inverted); a click toggles the flag and
    /// refreshes the owner, if any.
    /// </summary>
    public class EnhancedTypeBoolMenuItem : FenleVioMenuItem
    {
        private readonly BOOL item;
        private readonly string tickedImage, untickedImage;
        private readonly bool inverted;
        private readonly Control owner;

        /// <summary>
        /// SetMenu runs in the constructor so the item is correct even before the menu first opens.
        /// </summary>
        public EnhancedTypeBoolMenuItem(BOOL item, string text, string tickedImage, string untickedImage, bool inverted)
            : base(text)
        {
            this.item = item;
            this.tickedImage = tickedImage;
            this.untickedImage = untickedImage;
            this.inverted = inverted;
            SetMenu();
        }

        public EnhancedTypeBoolMenuItem(BOOL item, string text, string tickedImage, string untickedImage)
            : this(item, text, tickedImage, untickedImage, false)
        {
        }

        /// <summary>
        /// The owner is assigned after the chained constructor has already run SetMenu, which does
        /// not use it.
        /// </summary>
        public EnhancedTypeBoolMenuItem(Control owner, string text, BOOL item, string tickedImage, string untickedImage)
            : this(item, text, tickedImage, untickedImage, false)
        {
            this.owner = owner;
        }

        public override void SetMenu()
        {
            // Comparing with inverted acts as exclusive-or. For example, with inverted true and
            // the flag false, the item is ticked.
            Checked = item.Value.Value != inverted;
            Image = IconManager.m_ImageList.Images[Checked ? tickedImage : untickedImage];
        }

        protected override void OnClick(EventArgs e)
        {
            // Toggling first, then calling SetMenu, makes the tick and image show the new value by
            // the time Click handlers run.
            item.Toggle();
            owner?.Refresh();
            SetMenu();
            base.OnClick(e);
        }
    }

    /// <summary>
    /// Shows a hidden form: a click clears its HideMe.
    /// </summary>
    public class TriggerMenuItem : FenleVioMenuItem
    {
        private readonly BOOL hideMe;

        public TriggerMenuItem(BOOL hideMe, string text, string imageKey)
            : base(text, imageKey)
        {
            this.hideMe = hideMe;
        }

        protected override void OnClick(EventArgs e)
        {
            // The flag is only cleared here; showing the form is left to whatever watches that
            // value.
            hideMe.Value = false;
            base.OnClick(e);
        }
    }

    /// <summary>
    /// A submenu of choices for a value: the current one is ticked, a click writes it and
    /// refreshes the owner, if any.
    /// </summary>
    public class EnhancedTypeSubMenu<TValue> : FenleVioMenuItem
    {
        protected readonly EnhancedType<TValue> Item;
        /// <summary>
        /// Owner is not readonly because subclasses assign it in their constructors; while it is
        /// null, OnChosen refreshes nothing.
        /// </summary>
        protected Control Owner;

        public EnhancedTypeSubMenu(EnhancedType<TValue> item, string text, string imageKey)
            : base(text, imageKey)
        {
            Item = item;
        }

        protected void AddChoice(TValue value, string text)
        {
            DropDownItems.Add(new Choice(this, value, text));
        }

        protected virtual void OnChosen()
        {
            Owner?.Refresh();
        }

        private class Choice : FenleVioMenuItem
        {
            private readonly EnhancedTypeSubMenu<TValue> menu;
            private readonly TValue value;

            public Choice(EnhancedTypeSubMenu<TValue> menu, TValue value, string text)
                : base(text)
            {
                this.menu = menu;
                this.value = value;
            }

            public override void SetMenu()
            {
                // The default equality comparer ticks exactly the choices equal to the current
                // value.
                Checked = EqualityComparer<TValue>.Default.Equals(menu.Item.Value, value);
            }

            protected override void OnClick(EventArgs e)
            {
                // The value is stored before OnChosen, so an override or the refreshed owner reads
                // the new value.
                menu.Item.Value = value;
                menu.OnChosen();
                base.OnClick(e);
            }
        }
    }

    /// <summary>
    /// The values min, min + step, ... up to max.
    /// </summary>
    public class EnhancedTypeIntSubMenu : EnhancedTypeSubMenu<int>
    {
        public EnhancedTypeIntSubMenu(EnhancedType<int> item, string text, int min, int max, int step, Control owner, string imageKey)
            : base(item, text, imageKey)
        {
            Owner = owner;
            // Choices run from min in whole steps and stop at the last value not above max. For
            // example, min 0, max 10, step 4 gives 0, 4 and 8.
            for (int v = min; v <= max; v += step)
                AddChoice(v, v.ToString());
        }
    }

    /// <summary>
    /// One entry per member of the enum, translated under the category with "_" shown as space.
    /// </summary>
    public class EnhancedTypeEnumSubMenu<T> : EnhancedTypeSubMenu<T> where T : struct, Enum
    {
        public EnhancedTypeEnumSubMenu(EnhancedType<T> item, string text, string category, string imageKey)
            : base(item, text, imageKey)
        {
            // Each enum member becomes one choice. Underscores in a member's name are shown as
            // spaces before translation. Owner is never set, so a choice only writes the value.
            foreach (T v in Enum.GetValues(typeof(T)))
                AddChoice(v, TranslationManager.Translate(category, v.ToString().Replace('_', ' ')));
        }
    }

    /// <summary>
    /// Refresh intervals in seconds; 0 is off.
    /// </summary>
    public class AutoRefreshSubMenu : EnhancedTypeSubMenu<int>
    {
        public AutoRefreshSubMenu(EnhancedType<int> item, int[] seconds)
            : this(item, seconds, TranslationManager.Translate("Misc Controls", "Auto Refresh"))
        {
        }

        public AutoRefreshSubMenu(EnhancedType<int> item, int[] seconds, string text)
            : base(item, text, null)
        {
            // 0 shows as Off and whole minutes as minutes. For example, 120 gives "2 min", while
            // 90 gives "90 sec".
            foreach (int s in seconds)
                AddChoice(s, s == 0 ? TranslationManager.Translate("Misc Controls", "Off") :
                    s % 60 == 0 ? s / 60 + " " + TranslationManager.Translate("Misc Controls", "min") :
                    s + " " + TranslationManager.Translate("Misc Controls", "sec"));
        }
    }

    /// <summary>
    /// The layout types; a choice lays the floating form out again when it is shown.
    /// </summary>
    public class LayoutTypeSubMenu : EnhancedTypeSubMenu<LayoutManager.BetLayoutTypeEnum>
    {
        private readonly FloatingInfoControlForm form;

        public LayoutTypeSubMenu(EnhancedType<LayoutManager.BetLayoutTypeEnum> layout, FloatingInfoControlForm form)
            : base(layout, TranslationManager.Translate("Navigator Menu", "Layout"), null)
        {
            this.form = form;
            foreach (LayoutManager.BetLayoutTypeEnum v in Enum.GetValues(typeof(LayoutManager.BetLayoutTypeEnum)))
                AddChoice(v, TranslationManager.Translate("Navigator Menu", v.ToString().Replace('_', ' ')));
        }

        /// <summary>
        /// This override replaces the base refresh of Owner. Layout is redone only for a form that
        /// exists and is visible.
        /// </summary>
        protected override void OnChosen()
        {
            if (form != null && form.Visible)
                form.DoLayout();
        }
    }
}
