/*
 * Base for info controls drawn as a grid of columns and rows. The display options add vertical and
 * horizontal grid-line toggles, which refresh the control when changed. DoTableLayout sizes the
 * control from the header's item count and sets the table bounds. The draw helpers paint column
 * headers and cells left to right, advancing a shared offset. OnPaint calls the subclass's
 * Draw_Table unless the control is rolled up or not shown.
 */
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataRequests.MarketOperations;
using BetfairAPI.DataTypes;
using BetfairAPI.SportsGolbalTasks;
using System;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Options;

namespace FenleVio.Controls
{
    public partial class MainInfoPanel
    {
        public abstract class TableInfoControl : InfoControl
        {
            #region Display Options

            /// <summary>
            /// The base stores the options built from NewOptions, which returns TableDisplayOptions
            /// here, so the cast holds.
            /// </summary>
            public new TableDisplayOptions DisplayOptions { get { return (TableDisplayOptions)base.DisplayOptions; } }
            
            
            /// <summary>
            /// Adds the two grid-line toggles after the standard dock and layout items.
            /// </summary>
            protected class TablePanelMenu : InfoControlMenu
            {
                #region Menu Items
                public TablePanelMenu(TableInfoControl ctrl)
                    :base(ctrl)
                {
                    this.Items.Add(new EnhancedTypeBoolMenuItem(ctrl.DisplayOptions.ShowHorizontalLines, TranslationManager.Translate("Misc Controls", "Horizontal Grid Lines"), "206", "207"));
                    this.Items.Add(new EnhancedTypeBoolMenuItem(ctrl.DisplayOptions.ShowVerticalLines, TranslationManager.Translate("Misc Controls", "Vertical Grid Lines"), "208", "209"));
                }

                #endregion
            }

            public class TableDisplayOptions : InfoControlDisplayOptions
            {
                /// <summary>
                /// The base copy runs first, then both grid-line settings are copied from the
                /// loaded object.
                /// </summary>
                protected override void SetObject(object obj)
                {
                    var table_display_options = obj as TableDisplayOptions;

                    base.SetObject(obj);

                    ShowVerticalLines.Value = table_display_options.ShowVerticalLines.Value;
                    ShowHorizontalLines.Value = table_display_options.ShowHorizontalLines.Value;
                }

                /// <summary>
                /// Returns the same options type so that loaded options can be cast to
                /// TableDisplayOptions.
                /// </summary>
                protected override FloatingForm.FloatingControlOptions NewObjectOptions()
                {
                    return new TableDisplayOptions();
                }

                public BOOL ShowVerticalLines = new BOOL(false);
                public BOOL ShowHorizontalLines = new BOOL(false);
            }
            #endregion

            #region Paintbox
            // some co-ordinates
            protected int TableLeft, TableTop, TableRight, TableBottom, TableWidth, TableHeight, ColumnNameHeight, RowHeight;

            // colour choices
            protected readonly SolidBrush HeaderBackgroundBrush, HeaderTextBrush, HeaderBackBackgroundBrush, HeaderLayBackgroundBrush;
            protected readonly SolidBrush HeaderBackTextBrush, HeaderLayTextBrush;
            protected readonly SolidBrush DetailTextBrush, DetailBackBrush, DetailLayBrush;
            protected readonly Pen GridPen;
            #endregion Paintbox

            #region Draw Methods
            protected abstract  void Draw_Table(Graphics g);

            #endregion

            #region Methods
            protected override InfoControlDisplayOptions NewOptions
            {
                get { return new TableDisplayOptions(); }
            }

            public TableInfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
                : base(layout_manager, mainPanel)
            {
                AutoSize = false;

                // All brushes and the pen are created once here, white.
                HeaderBackgroundBrush = new SolidBrush(Color.White);
                HeaderTextBrush = new SolidBrush(Color.White);
                HeaderBackBackgroundBrush = new SolidBrush(Color.White);
                HeaderLayBackgroundBrush = new SolidBrush(Color.White);
                HeaderBackTextBrush = new SolidBrush(Color.White);
                HeaderLayTextBrush = new SolidBrush(Color.White);
                DetailTextBrush = new SolidBrush(Color.White);
                DetailBackBrush = new SolidBrush(Color.White);
                DetailLayBrush = new SolidBrush(Color.White);
                GridPen = new Pen(Color.White);

                // Toggling either grid-line option redraws the table.
                DisplayOptions.ShowHorizontalLines.OnChanged.EventHandlers += Refresh;
                DisplayOptions.ShowVerticalLines.OnChanged.EventHandlers += Refresh;
            }

            #endregion

            #region Do Layout
            protected void DoTableLayout()
            {
                // Height is rows × RowHeight, plus the column-name row, top and bottom padding,
                // and 1. Three rows of 16 with an 18-pixel header and padding 1 give 48 + 18 + 2 +
                // 1 = 69. An item count of -1 gives 19.
                Height = Header.ItemCount == -1 ? 19 : Header.ItemCount * RowHeight + ColumnNameHeight + Padding.Top + Padding.Bottom + 1;

                TableLeft = Padding.Left;
                // Right and bottom are inclusive pixel edges, so widths add 1 back: Width 302 with
                // padding 1 gives left 1, right 300 and a table width of 300.
                TableRight = Width - Padding.Right - 1;

                TableTop = Padding.Top;
                TableBottom = Height - Padding.Bottom - 1;

                TableWidth = TableRight - TableLeft + 1;
                TableHeight = TableBottom - TableTop + 1;
            }

            #endregion Do Layout

            #region Draw Helpers
            protected void DrawColumn(Graphics g, ref int columnoffset, string HeaderText, int column_width, SolidBrush fill_brush, SolidBrush text_brush, System.Drawing.StringFormat format, bool bold)
            {
                Font font = bold ? LayoutManager.BoldFont : LayoutManager.StandardFont;
                // The fill is 1 pixel wider and taller than the column so neighbouring fills leave
                // no gap.
                g.FillRectangle(fill_brush, columnoffset, TableTop, column_width + 1, ColumnNameHeight + 1);
                g.DrawString(HeaderText, font, text_brush, new RectangleF(columnoffset, TableTop, column_width, ColumnNameHeight), format);
                columnoffset += column_width;
                // The vertical line sits at the column's right edge and runs from below the header
                // row to the bottom.
                if (DisplayOptions.ShowVerticalLines.Value == true)
                    g.DrawLine(GridPen, columnoffset, TableTop + ColumnNameHeight, columnoffset, TableBottom);
            }

            /// <summary>
            /// Cells start 1 pixel below rowoffset, clear of a horizontal line above. A null fill
            /// brush leaves the background showing.
            /// </summary>
            protected void DrawCell(Graphics g, ref int columnoffset, int rowoffset, string CellText, int column_width, SolidBrush fill_brush, StringFormat format)
            {
                if (fill_brush != null)
                    g.FillRectangle(fill_brush, columnoffset, rowoffset + 1, column_width + 1, RowHeight);
                g.DrawString(CellText, LayoutManager.StandardFont, DetailTextBrush, new RectangleF(columnoffset, rowoffset + 1, column_width, RowHeight), format);
                columnoffset += column_width;
            }

            protected void DrawCell(Graphics g, ref int columnoffset, int rowoffset, string CellText, int column_width, SolidBrush fill_brush, StringFormat format, Color color)
            {
                if (fill_brush != null)
                    g.FillRectangle(fill_brush, columnoffset, rowoffset + 1, column_width + 1, RowHeight);
                // A temporary brush in the given colour is created and disposed for each call.
                using (var brush = new SolidBrush(color))
                    g.DrawString(CellText, LayoutManager.StandardFont, brush, new RectangleF(columnoffset, rowoffset + 1, column_width, RowHeight), format);
                columnoffset += column_width;
            }


            protected void DrawBoldCell(Graphics g, ref int columnoffset, int rowoffset, string CellText, int column_width, SolidBrush fill_brush, System.Drawing.StringFormat format)
            {
                if (fill_brush != null)
                    g.FillRectangle(fill_brush, columnoffset, rowoffset + 1, column_width + 1, RowHeight);
                g.DrawString(CellText, LayoutManager.BoldFont, DetailTextBrush, new RectangleF(columnoffset, rowoffset + 1, column_width, RowHeight), format);
                columnoffset += column_width;
            }

            protected void DrawTableBorder(Graphics g, bool ForceListViewDraw)
            {
                if (DisplayOptions.ShowHorizontalLines.Value.Value)
                {
                    // horiz line for header
                    g.DrawLine(GridPen, TableLeft, TableTop, TableRight, TableTop);
                    // horiz line for below
                    g.DrawLine(GridPen, TableLeft, TableTop + ColumnNameHeight, TableRight, TableTop + ColumnNameHeight);
                }

                // Side borders are drawn when vertical lines are on, or in List layout when the
                // caller forces them.
                if ((DisplayOptions.ShowVerticalLines.Value == true) || (ForceListViewDraw && DisplayOptions.LayoutType == LayoutManager.BetLayoutTypeEnum.List))
                {
                    // left line
                    g.DrawLine(GridPen, TableLeft, TableTop, TableLeft, TableBottom);
                    // right line
                    g.DrawLine(GridPen, TableRight, TableTop, TableRight, TableBottom);
                }
            }
            #endregion Draw Helpers

            #region Methods
            protected override void OnPaintBackground(PaintEventArgs e)
            {
                base.OnPaintBackground(e);
                // The table area is filled white after the base background, inside the side
                // padding.
                using (Brush brush = new SolidBrush(Color.White))
                    e.Graphics.FillRectangle(brush, Padding.Left, TableTop, Width - Padding.Left - Padding.Right, TableHeight);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                // Nothing is drawn while rolled up or when ShowMe is false.
                if (!DisplayOptions.RolledUp.Value.Value && ShowMe)
                    Draw_Table(e.Graphics);
            }

            protected override void OnResize(EventArgs eventargs)
            {
                base.OnResize(eventargs);
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                // Refresh ignores calls made while it is already running, so size changes made by
                // its own layout do not start another refresh.
                Refresh();
                base.OnSizeChanged(e);
            }
            #endregion
        }
    }
}
