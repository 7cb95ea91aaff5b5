/*
 * Builds a column of captioned input rows whose values are loaded from stored options when the
 * control is constructed. Each input writes back into those stored values as it changes, and the
 * public getters read them back out. The stake and the chosen runner are the exceptions: they are
 * read from the stake box and the runner list. The rows are added in a fixed order and then placed
 * by DoLayout at a fixed height per row. The Selections setter fills the runner list and enables
 * the Bet button. A click checks the inputs and raises the static BetButtonClicked, which carries
 * no data, so handlers must read the getters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;

namespace FenleVio.Controls.OCO
{
    /// <summary>
    /// The OCO editor: runner, side, entry price and stake, exit price, stop price with its tick
    /// offset, and hedging. Its values live in OcoInfoControlOptions (loaded through
    /// ObjectOptions); the stake and the runner are kept here. The Bet button checks the prices
    /// lie on the right sides of the entry and raises BetButtonClicked.
    /// </summary>
    public class OcoControl : UserControl
    {
        /// <summary>
        /// This event is static, so it is shared by every OcoControl; a handler cannot tell which
        /// editor raised it from the event alone.
        /// </summary>
        public static readonly VoidEvent BetButtonClicked = new VoidEvent();

        /// <summary>
        /// A price box that steps along the Betfair ladder and rounds typed prices onto it.
        /// </summary>
        class PriceBox : NumericUpDown
        {
            /// <summary>
            /// One OddsManager serves every price box.
            /// </summary>
            static readonly OddsManager odds = new OddsManager();

            public PriceBox(EnhancedType<double> price)
            {
                DecimalPlaces = 2;
                // NumericUpDown refuses values outside Minimum..Maximum, so a rounded price must
                // lie between 1.01 and 1000.
                Minimum = 1.01m;
                Maximum = 1000m;
                // The value is set before ValueChanged is hooked, so this first rounding does not
                // write back into the stored price.
                Value = (decimal)odds.Round(price.Value);
                // Every later change is written back into the stored price, including arrow steps
                // and the rounding done on leave.
                ValueChanged += (s, e) => price.Value = (double)Value;
            }

            public override void UpButton()
            {
                // The arrows move one step along the odds ladder rather than by the fixed
                // Increment.
                Value = (decimal)odds.NextIncrement((double)Value);
            }

            public override void DownButton()
            {
                Value = (decimal)odds.PreviousIncrement((double)Value);
            }

            protected override void OnLeave(EventArgs e)
            {
                base.OnLeave(e);
                // A typed price that falls between ladder steps is snapped onto the ladder on
                // leave. This fires ValueChanged, so the rounded price is what gets stored.
                Value = (decimal)odds.Round((double)Value);
            }
        }

        /// <summary>
        /// Rows are 24 pixels apart and each control is 22 high. Captions fill an 80-pixel column
        /// starting at x 2, and captioned controls start at x 84.
        /// </summary>
        const int RowHeight = 24, CaptionWidth = 84;

        readonly OcoInfoControlOptions values;
        /// <summary>
        /// Pairs each caption label with its control, in display order. The label is null for
        /// uncaptioned rows.
        /// </summary>
        readonly List<KeyValuePair<Label, Control>> rows = new List<KeyValuePair<Label, Control>>();
        readonly ComboBox runnerBox = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly CheckBox backingBox = new CheckBox(), hedgingBox = new CheckBox();
        readonly StakeControl stakeBox = new StakeControl();
        readonly ComboBox stakingTypeBox = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly ComboBox ticksBox = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly Button betButton = new Button();
        readonly Label message = new Label() { ForeColor = Color.Red };

        public OcoControl(LayoutManager layoutManager, OcoInfoControl.OcoInfoControlDisplayOptions options)
        {
            // Stored values are loaded over a fresh default object, and Initialise runs before any
            // of them is read below.
            values = FenleVio.Options.ObjectOptions<OcoInfoControlOptions>.LoadCoreOptions(new OcoInfoControlOptions());
            values.Initialise();

            backingBox.Checked = values.Backing.Value;
            backingBox.CheckedChanged += (s, e) => values.Backing.Value = backingBox.Checked;
            hedgingBox.Checked = values.Hedging.Value;
            hedgingBox.CheckedChanged += (s, e) => values.Hedging.Value = hedgingBox.Checked;

            foreach (var type in Enum.GetValues(typeof(FenleVio.Options.StakingTypeEnum)))
                stakingTypeBox.Items.Add(type);
            // The selection is set before its handler is hooked, so loading the stored type does
            // not write it straight back.
            stakingTypeBox.SelectedItem = values.StakingType.Value;
            stakeBox.StakingType.Value = values.StakingType.Value;
            // A new type is stored and also pushed to the stake box, which recolours itself for
            // that type.
            stakingTypeBox.SelectedIndexChanged += (s, e) => stakeBox.StakingType.Value = values.StakingType.Value = (FenleVio.Options.StakingTypeEnum)stakingTypeBox.SelectedItem;

            // Ticks are shown as strings, and the stored index is clamped through TickIndex before
            // it is selected.
            ticksBox.Items.AddRange(values.Ticks.Select(t => (object)t.ToString()).ToArray());
            ticksBox.SelectedIndex = TickIndex;
            // The raw selected index is stored; the TickIndex getter clamps it on the way out.
            ticksBox.SelectedIndexChanged += (s, e) => values.TickIndex.Value = ticksBox.SelectedIndex;

            betButton.Text = TranslationManager.Translate("OCO", "Bet");
            // The button stays disabled until Selections supplies at least one runner.
            betButton.Enabled = false;
            betButton.Click += OnBetClick;

            // The order of the AddRow calls is the top-to-bottom order on screen.
            AddRow("Runner", runnerBox);
            AddRow("Back entry", backingBox);
            AddRow("Entry price", new PriceBox(values.EntryOddsPrice));
            AddRow("Amount", stakeBox);
            AddRow("Staking", stakingTypeBox);
            AddRow("Exit price", new PriceBox(values.ExitOddsPrice));
            AddRow("Stop price", new PriceBox(values.StopPrice));
            AddRow("Stop ticks", ticksBox);
            AddRow("Hedge", hedgingBox);
            // The button and the message have no caption, so they start at the left edge and take
            // the full width.
            AddRow(null, betButton);
            AddRow(null, message);
            DoLayout();
        }

        void AddRow(string caption, Control control)
        {
            // Captions are translated under the "OCO" section, and uncaptioned rows add no label
            // at all.
            var label = caption == null ? null : new Label() { Text = TranslationManager.Translate("OCO", caption), TextAlign = ContentAlignment.MiddleLeft };
            if (label != null)
                Controls.Add(label);
            Controls.Add(control);
            rows.Add(new KeyValuePair<Label, Control>(label, control));
        }

        /// <summary>
        /// The runners to choose from (null for none); the chosen runner stays if still listed.
        /// </summary>
        public List<Selection> Selections
        {
            set
            {
                // A null list is treated as an empty list.
                var names = value == null ? new List<string>() : value.Select(s => s.DisplayName).ToList();
                // If the names match the current items, the method returns early, keeping the
                // chosen runner and the button state as they are.
                if (names.SequenceEqual(runnerBox.Items.Cast<string>()))
                    return;
                // The current choice is read before the items are cleared, because clearing would
                // lose it.
                var current = SelectionDisplayName;
                runnerBox.Items.Clear();
                runnerBox.Items.AddRange(names.ToArray());
                // If the old choice was "A" and the new list is [B, A], index 1 is chosen. If the
                // old choice is not in the list, the first runner is chosen. An empty list gives
                // -1, meaning no choice.
                runnerBox.SelectedIndex = names.Contains(current) ? names.IndexOf(current) : (names.Count > 0 ? 0 : -1);
                betButton.Enabled = names.Count > 0;
            }
        }

        public string SelectionDisplayName
        {
            // This returns an empty string when nothing is chosen, which OnBetClick treats as no
            // runner.
            get { return runnerBox.SelectedItem as string ?? ""; }
        }

        public bool Backing
        {
            get { return values.Backing.Value; }
        }

        public bool Hedging
        {
            get { return values.Hedging.Value; }
        }

        public double EntryOddsPrice
        {
            get { return values.EntryOddsPrice.Value; }
        }

        public double ExitOddsPrice
        {
            get { return values.ExitOddsPrice.Value; }
        }

        public double StopPrice
        {
            get { return values.StopPrice.Value; }
        }

        public double EntryStake
        {
            get { return stakeBox.Stake; }
        }

        public FenleVio.Options.StakingTypeEnum StakingType
        {
            get { return values.StakingType.Value; }
        }

        public List<int> Ticks
        {
            get { return values.Ticks; }
        }

        public int TickIndex
        {
            // The stored index is clamped into the tick list. A stored index of 7 with 3 ticks
            // gives 2, and a negative index gives 0.
            get { return Math.Max(0, Math.Min(values.TickIndex.Value, values.Ticks.Count - 1)); }
        }

        /// <summary>
        /// Places the rows and sets this control's height.
        /// </summary>
        public void DoLayout()
        {
            // A 2-pixel top margin.
            int y = 2;
            foreach (var row in rows)
            {
                // Uncaptioned rows start at the left margin instead of after the caption column.
                int left = row.Key == null ? 2 : CaptionWidth;
                if (row.Key != null)
                    row.Key.SetBounds(2, y, CaptionWidth - 4, RowHeight - 2);
                // A control is never narrower than 40 pixels. At Width 200, a captioned control is
                // 114 wide and an uncaptioned one is 196.
                row.Value.SetBounds(left, y, Math.Max(40, Width - left - 2), RowHeight - 2);
                y += RowHeight;
            }
            // With the 11 rows added in the constructor, y ends at 266 and the height becomes 268.
            Height = y + 2;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The first row is captioned, so this test compares against the width DoLayout would
            // give it. When DoLayout sets only Height, the width is unchanged and the layout does
            // not run again.
            if (rows.Count > 0 && rows[0].Value.Width != Math.Max(40, Width - CaptionWidth - 2))
                DoLayout();
        }

        /// <summary>
        /// A back entry needs the exit below it and the stop above it; a lay entry the reverse.
        /// </summary>
        void OnBetClick(object sender, EventArgs e)
        {
            // The checks run in order, and only the first failing one is reported.
            string error = null;
            if (SelectionDisplayName == "")
                error = "Choose a runner";
            else if (!(EntryStake > 0))
                error = "Enter an amount";
            else if (Backing && !(ExitOddsPrice < EntryOddsPrice && StopPrice > EntryOddsPrice))
                error = "Backing: the exit must be below the entry and the stop above it";
            else if (!Backing && !(ExitOddsPrice > EntryOddsPrice && StopPrice < EntryOddsPrice))
                error = "Laying: the exit must be above the entry and the stop below it";
            // A passing check clears any earlier message; an error message is translated before it
            // is shown.
            message.Text = error == null ? "" : TranslationManager.Translate("OCO", error);
            if (error == null)
                BetButtonClicked.TriggerEvent();
        }
    }
}
