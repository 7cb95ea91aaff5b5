/*
 * Paints a panel's title strip and turns mouse input into three actions: a left press and release
 * rolls the panel up or down, a release over the Refresh area raises RefreshClick instead, and a
 * press followed by a move past the system drag size starts a Move drag of the header itself. The
 * mouseDown flag links the handlers. OnMouseDown sets it, and whichever of OnMouseMove or
 * OnMouseUp acts first clears it, so a drag does not also toggle the panel. The constructor
 * subscribes to palette changes and Dispose unsubscribes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Options;

namespace FenleVio.Controls
{
    /// <summary>
    /// The title strip of a panel: main text, item count, sub text and an optional "Refresh"
    /// label. A click rolls the panel up or down; dragging it moves the panel (the drop targets
    /// read the data format "FenleVio.Controls.SubControlHeader").
    /// </summary>
    public class SubControlHeader : Control
    {
        private static readonly Font UnderlineFont = new Font(LayoutManager.StandardFont, FontStyle.Underline);
        public readonly VoidEvent RefreshClick = new VoidEvent();
        private string mainText = "", subText = "";
        private int itemCount = -1;
        private bool showRefreshLabel;
        private Point mouseDownAt;
        private bool mouseDown;

        public ISubControlHeader Panel { get; private set; }

        public string MainText { get { return mainText; } set { mainText = value ?? ""; Invalidate(); } }
        public string SubText { get { return subText; } set { subText = value ?? ""; Invalidate(); } }
        /// <summary>
        /// The number of rows in the panel; -1 when it has no list (not shown).
        /// </summary>
        public int ItemCount { get { return itemCount; } set { itemCount = value; Invalidate(); } }
        public bool ShowRefreshLabel { get { return showRefreshLabel; } set { showRefreshLabel = value; Invalidate(); } }

        private string RefreshText { get { return TranslationManager.Translate("Misc Controls", "Refresh"); } }

        private Rectangle RefreshArea
        {
            // The area is the translated text's width plus 4, right-aligned and full height. For
            // example, with text 50 wide on a header 300 wide, it starts at x=246 and is 54 wide.
            get { return new Rectangle(Width - TextRenderer.MeasureText(RefreshText, LayoutManager.StandardFont).Width - 4, 0, TextRenderer.MeasureText(RefreshText, LayoutManager.StandardFont).Width + 4, Height); }
        }

        public SubControlHeader(ISubControlHeader panel)
        {
            Panel = panel;
            Height = 19;
            Dock = DockStyle.Top;
            DoubleBuffered = true;
            AllowDrop = true;
            Cursor = Cursors.Hand;
            DragEnter += OnDragEnter;
            Palette.PaletteChanged.EventHandlers += Invalidate;
        }

        /// <summary>
        /// Accepts only panel-header drags.
        /// </summary>
        public void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only data stored under this type's full name is accepted, so any other drag shows no
            // drop effect.
            e.Effect = e.Data.GetDataPresent(typeof(SubControlHeader).FullName) ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// A drop on the header is a drop on its panel.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            (Panel as MainInfoPanel.InfoControl)?.OnDragDrop(this, e);
            base.OnDragDrop(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only a left press arms the flag, so a right press clears it and its release does
            // nothing.
            mouseDown = e.Button == MouseButtons.Left;
            mouseDownAt = e.Location;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Moving past the drag size starts the drag; the drop targets raise DragDropChange(false),
        /// and so does a drag that ends elsewhere.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!mouseDown || !(Panel is MainInfoPanel.InfoControl))
                return;
            var size = SystemInformation.DragSize;
            // The drag waits until the pointer leaves the drag rectangle on either axis; moving
            // past the width alone or the height alone is enough.
            if (Math.Abs(e.X - mouseDownAt.X) < size.Width && Math.Abs(e.Y - mouseDownAt.Y) < size.Height)
                return;
            mouseDown = false;
            MainInfoPanel.InfoControl.DragDropChange.TriggerEvent(true);
            // DoDragDrop returns only when the drag ends. None means no target took the drop, so
            // the header raises the false event that a target would otherwise raise.
            if (DoDragDrop(this, DragDropEffects.Move) == DragDropEffects.None)
                MainInfoPanel.InfoControl.DragDropChange.TriggerEvent(false);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!mouseDown)
                return;
            mouseDown = false;
            // The Refresh hit test comes first, so a click on the label does not also roll the
            // panel.
            if (ShowRefreshLabel && RefreshArea.Contains(e.Location))
                RefreshClick.TriggerEvent();
            else if (Panel != null)
            {
                Panel.RolledUp = !Panel.RolledUp;
                // The panel is refreshed after the flip so it redraws in its new rolled state.
                Panel.Refresh();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(Palette.Colour("Header Dark Shade"));
            int right = Width - 2;
            if (ShowRefreshLabel)
            {
                var area = RefreshArea;
                TextRenderer.DrawText(g, RefreshText, UnderlineFont, area, Color.White, TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
                // The title and sub text are confined to the left of the Refresh label, with a 2
                // pixel gap.
                right = area.Left - 2;
            }
            // NoPrefix draws "&" literally, so "&&" is collapsed first. The count shows only when
            // it is above zero, so both 0 and -1 hide it. For example, an open panel "Bets" with 3
            // rows reads "- Bets (3)".
            string title = (Panel != null ? (Panel.RolledUp ? "+ " : "- ") : "") + MainText.Replace("&&", "&") + (ItemCount > 0 ? " (" + ItemCount + ")" : "");
            TextRenderer.DrawText(g, title, LayoutManager.BoldFont, new Rectangle(2, 0, right - 2, Height), Color.White, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            // The sub text shares the title's rectangle and is right-aligned, so a long title can
            // run under it.
            TextRenderer.DrawText(g, SubText, LayoutManager.StandardFont, new Rectangle(2, 0, right - 2, Height), Color.White, TextFormatFlags.VerticalCenter | TextFormatFlags.Right | TextFormatFlags.NoPrefix);
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Palette.PaletteChanged.EventHandlers -= Invalidate;
            base.Dispose(disposing);
        }
    }
}
