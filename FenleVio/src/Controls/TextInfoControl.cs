using System;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Options;

namespace FenleVio.Controls
{
    /// <summary>
    /// Display options of a panel that keeps no settings of its own. Each panel still has its own
    /// subclass, because saved settings are kept per options type.
    /// </summary>
    public abstract class PanelOptions<T> : MainInfoPanel.InfoControl.InfoControlDisplayOptions where T : PanelOptions<T>, new()
    {
        protected override FloatingForm.FloatingControlOptions NewObjectOptions()
        {
            return new T();
        }
    }

    /// <summary>
    /// A main info bar panel whose body is a few lines of text about the shown market or runner.
    /// With no lines the body collapses and only the header shows. The help topic is the header
    /// text.
    /// </summary>
    public abstract class TextInfoControl : MainInfoPanel.InfoControl
    {
        private const int LineHeight = 17;

        protected readonly Label Body = new Label();
        private string[] lines = new string[0];

        protected TextInfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
            : base(layout_manager, mainPanel)
        {
            Name = HeaderMainText;
            Body.AutoSize = false;
            Body.Dock = DockStyle.Fill;
            Body.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(Body);
        }

        public override string HelpFile { get { return HeaderMainText; } }

        /// <summary>
        /// The lines for the shown market; read only while a market is shown.
        /// </summary>
        protected abstract string[] Lines { get; }

        protected static readonly string[] NoLines = new string[0];

        /// <summary>
        /// The shown runner's name, or no line when none is selected.
        /// </summary>
        protected string[] SelectionLine
        {
            get { return LayoutManager.Selection == null ? NoLines : new[] { LayoutManager.Selection.DisplayName }; }
        }

        protected override void SetData()
        {
            lines = Lines;
            Body.Text = string.Join(Environment.NewLine, lines);
            Header.ItemCount = lines.Length == 0 ? 0 : -1;
        }

        protected override void SetColors()
        {
            BackColor = Palette.Colour("Header Dark Shade");
            Body.BackColor = Palette.Colour("Control Back Color");
            Body.ForeColor = Color.White;
        }

        protected override void DoLayout()
        {
            Height = lines.Length * LineHeight + Padding.Vertical + 2;
        }
    }
}
