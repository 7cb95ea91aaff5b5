/*
 * Drives the In-Play Interface form on the UI thread. Open clicks the form's Show / Hide menu
 * entry, each test body runs inside Ui.Run, and every test hides the form again in a finally
 * block. Clicks go through the protected Control.OnClick, reached by reflection, and the button's
 * private right-click menu is read the same way. Colour and divider checks render a button to a
 * bitmap and sample single pixels. Tests that change stakes, staking types, font size or paint
 * style put those shared options back, because they are the live application state that later
 * tests in the "Exchange" collection see.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FenleVio.Controls;
using FenleVio.Controls.InRunning;
using FenleVio.Options;
using Xunit;
using IROptions = FenleVio.Controls.InRunning.InRunningForm.InRunningFormOptions;

namespace FenleVio.Tests.InPlay
{
    /// <summary>
    /// The In-Play Interface as MainInfoPanel creates it, opened through the main info bar's
    /// Show / Hide menu.
    /// </summary>
    [Collection("Exchange")]
    public class InRunningFormTests
    {
        /// <summary>
        /// Colour the pixel checks expect wherever a button draws its divider line.
        /// </summary>
        static readonly Color Divider = Color.FromArgb(75, 75, 75);
        /// <summary>
        /// Both properties are read on every access, so they follow whatever form and options the
        /// shared fixture holds at that moment.
        /// </summary>
        static InRunningForm Form => ProgramFixture.Panel.InRunningForm;
        static IROptions Opts => ApplicationOptionsManager.InRunningFormOptions;

        // Opens the form through its menu entry, as a user would.
        static InRunningForm Open()
        {
            var main = ProgramFixture.Main;
            var f = Ui.Run(() =>
            {
                // Single throws unless exactly one entry has this text, so a missing or duplicated
                // entry fails here.
                var item = ProgramFixture.Panel.showHideControlsMenu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "In-Play Interface");
                // The click is skipped when the form is already shown, so a visible form is reused
                // as it is.
                if (!Form.Visible)
                    item.PerformClick();
                // After opening, the menu check mark, the form's visibility and its HideMe option
                // must all agree.
                Assert.True(Form.Visible && item.Checked && !Form.DisplayOptions.HideMe.Value);
                return Form;
            });
            // Gives the UI time to process pending work before the caller inspects the form.
            Ui.Pump(200);
            return f;
        }

        /// <summary>
        /// Hides the form by setting the HideMe option, the same state that Open asserts is false.
        /// </summary>
        static void Hide() => Ui.Run(() => Form.DisplayOptions.HideMe.Value = true);

        static void WithOpenForm(Action<InRunningForm> test)
        {
            var f = Open();
            // The test body runs on the UI thread, and the form is hidden even when an assertion
            // throws.
            try { Ui.Run(() => test(f)); }
            finally { Hide(); }
        }

        /// <summary>
        /// OnClick is protected on Control, so it is found by reflection and invoked with the given
        /// args; the invoke dispatches virtually, so the button's own handling runs.
        /// </summary>
        static void Click(InRunningStakeButton b, EventArgs e) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { e });

        /// <summary>
        /// A single click at (3, 3), inside any button; only the button in the args differs between
        /// calls.
        /// </summary>
        static MouseEventArgs Mouse(MouseButtons button) => new MouseEventArgs(button, 1, 3, 3, 0);

        // Paints twice: the first paint may set the font and so the size.
        static Bitmap Paint(Control c)
        {
            // The second bitmap is allocated after the first render, so it takes the size that the
            // first paint may have changed.
            var bmp = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
            bmp = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
            return bmp;
        }

        /// <summary>
        /// Inclusive range check that accepts its bounds in either order; for example, In(120, 200,
        /// 100) is true.
        /// </summary>
        static bool In(int v, int a, int b) => v >= Math.Min(a, b) && v <= Math.Max(a, b);

        // The seam line is the light colour; the bottom band runs towards the dark one.
        static void AssertColours(InRunningStakeButton b, StakingTypeEnum type)
        {
            var bmp = Paint(b);
            Color l = StakeControl.StakingTypeBackColorLight(type), d = StakeControl.StakingTypeBackColorDark(type);
            // At x = 1, a quarter of the way down, the pixel must be exactly the light colour.
            Assert.Equal(l.ToArgb(), bmp.GetPixel(1, b.Height / 4).ToArgb());
            // Two pixels above the bottom, the colour must differ from the light one yet lie
            // between light and dark on every channel, which holds for any step of a gradient; the
            // failure message names the colour and the type.
            var c = bmp.GetPixel(1, b.Height - 2);
            Assert.True(c.ToArgb() != l.ToArgb() && In(c.R, l.R, d.R) && In(c.G, l.G, d.G) && In(c.B, l.B, d.B), c + " for " + type);
        }

        /// <summary>
        /// The right-click menu is a private field of the button, read by reflection; the cast
        /// throws if the field holds another type.
        /// </summary>
        static InRunningStakeButtonsMenu Menu(InRunningStakeButton b) =>
            (InRunningStakeButtonsMenu)typeof(InRunningStakeButton).GetField("inRunningStakeButtonsMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);

        /// <summary>
        /// Each menu item carries its StakingTypeEnum in Tag, so every ToolStripMenuItem must have
        /// one or the cast throws; PerformClick takes the same path as a user's choice.
        /// </summary>
        static void ChooseType(InRunningStakeButton b, StakingTypeEnum type) =>
            Menu(b).Items.OfType<ToolStripMenuItem>().Single(i => (StakingTypeEnum)i.Tag == type).PerformClick();

        [Fact]
        public void OpeningFromTheInfoBarShowsTheRowOfStakeButtonsPainted()
        {
            WithOpenForm(f =>
            {
                var buttons = f.StakeButtons.Buttons;
                // The row has at least 20 buttons, and button i mirrors entry i of the stored
                // Stakes and StakingTypes.
                for (int i = 0; i < 20; i++)
                {
                    Assert.Equal(Opts.Stakes[i], buttons[i].StakeButtonValue.Stake);
                    Assert.Equal(Opts.StakingTypes[i], buttons[i].StakeButtonValue.StakingType);
                    Assert.Equal(Opts.Stakes[i].ToString(), buttons[i].Text);
                    // Index 19 sits at the left end, each next lower index to its right.
                    Assert.Equal(i == 19 ? 0 : buttons[i + 1].Right, buttons[i].Left);
                }
                // Index 0 is the rightmost button, so its Right edge is the row's width, and the
                // form's client area must be at least that wide.
                Assert.True(f.ClientSize.Width >= f.StakeButtons.Width && f.StakeButtons.Width == buttons[0].Right);
                // Button 5 is checked as a plain Stake button: gradient colours, the configured
                // font size, and the divider colour at its top-centre pixel.
                AssertColours(buttons[5], StakingTypeEnum.Stake);
                Assert.Equal(Opts.StakeButtonsFontSize.Value, buttons[5].Font.Size);
                Assert.Equal(Divider.ToArgb(), Paint(buttons[5]).GetPixel(buttons[5].Width / 2, 0).ToArgb());
            });
        }

        [Fact]
        public void LeftClickUsesTheButtonsValueAsTheCurrentStake()
        {
            WithOpenForm(f =>
            {
                var b = f.StakeButtons.Buttons[7];
                StakeButtonValue sent = null;
                VoidEventWithParam<StakeButtonValue>.DataChangedDelegate<StakeButtonValue> record = v => sent = v;
                // The handler is attached to a static event, so it is removed in finally to keep
                // it from firing in other tests.
                InRunningStakeButton.NotifyUseStakeButtonValue.EventHandlers += record;
                try { Click(b, Mouse(MouseButtons.Left)); }
                finally { InRunningStakeButton.NotifyUseStakeButtonValue.EventHandlers -= record; }
                // The event must pass the button's own value object, not a copy.
                Assert.Same(b.StakeButtonValue, sent);
                Assert.Equal(b.Stake, f.CurrentStake.Stake);
                // The form lists the chosen stake in a label built as "Stake: " + stake + "
                // (Stake)"; a stake of 10 gives "Stake: 10 (Stake)".
                Assert.Contains(f.Controls.OfType<Label>(), l => l.Text == "Stake: " + b.Stake + " (Stake)");
            });
        }

        [Fact]
        public void RightClickMenuEditsStakeAndStakingType()
        {
            WithOpenForm(f =>
            {
                var b = f.StakeButtons.Buttons[16];
                double old = b.Stake;
                // Both widths are taken before the edit, so the growth can be measured afterwards.
                int rowWidth = f.StakeButtons.Width, width = b.Width;
                try
                {
                    Click(b, Mouse(MouseButtons.Right));
                    Assert.True(Menu(b).Visible);
                    // Typing into the menu's stake box updates the button text, its value and the
                    // stored option without any further step.
                    b.StakeBox.Text = "2500";
                    Assert.Equal("2500", b.Text);
                    Assert.Equal(2500, b.StakeButtonValue.Stake);
                    Assert.Equal(2500, Opts.Stakes[16]);
                    // The longer number widens the button, the row grows by exactly that amount,
                    // and button 15 still starts where button 16 ends.
                    Assert.True(b.Width > width);
                    Assert.Equal(rowWidth + b.Width - width, f.StakeButtons.Width);
                    Assert.Equal(b.Right, f.StakeButtons.Buttons[15].Left);

                    ChooseType(b, StakingTypeEnum.Liability);
                    Assert.Equal(StakingTypeEnum.Liability, b.StakeButtonValue.StakingType);
                    Assert.Equal(StakingTypeEnum.Liability, Opts.StakingTypes[16]);
                    AssertColours(b, StakingTypeEnum.Liability);
                    // The menu is closed before the finally block restores the button.
                    Menu(b).Close();
                }
                finally
                {
                    // Restores the button whatever point the test reached, with the type reset to
                    // Stake, as the other tests expect.
                    b.Stake = old;
                    b.StakingType = StakingTypeEnum.Stake;
                }
            });
        }

        [Fact]
        public void ChangedFontSizeTakesEffectOnTheNextPaint()
        {
            // Captured before the form opens, so finally can put the shared option back.
            float old = Opts.StakeButtonsFontSize.Value;
            var f = Open();
            try
            {
                var b = f.StakeButtons.Buttons[0];
                int width = 0, rowWidth = 0;
                Ui.Run(() =>
                {
                    // Paints first, so the width reflects the current font before the option
                    // changes.
                    Paint(b);
                    width = b.Width;
                    rowWidth = f.StakeButtons.Width;
                    Opts.StakeButtonsFontSize.Value = 14;
                    // Right after the change, the button still has the old font size.
                    Assert.Equal(old, b.Font.Size);
                });
                // The change repaints the buttons; the paint sets the new font and the row follows.
                Assert.True(Ui.WaitFor(() => b.Font.Size == 14));
                Ui.Pump(200);
                // Once the font has grown, the button, the row and the form's client area must
                // each be wide enough for it.
                Ui.Run(() => Assert.True(b.Width > width && f.StakeButtons.Width > rowWidth && f.ClientSize.Width >= f.StakeButtons.Width));
            }
            finally
            {
                // The old size is restored on the UI thread, as the change was.
                Ui.Run(() => Opts.StakeButtonsFontSize.Value = old);
                Hide();
            }
        }

        [Fact]
        public void OptionsPersistLikeTheOtherFloatingForms()
        {
            WithOpenForm(f =>
            {
                var b = f.StakeButtons.Buttons[4];
                double stake = b.Stake;
                var location = f.Location;
                float size = Opts.StakeButtonsFontSize.Value;
                var style = Opts.StakeButtonOptions.Value;
                try
                {
                    // Changes one of each kind of persisted value: a button's stake and type, the
                    // font size, the paint style and the form's location.
                    b.Stake = 33.5;
                    b.StakingType = StakingTypeEnum.Profit;
                    Opts.StakeButtonsFontSize.Value = 11;
                    Opts.StakeButtonOptions.Value = StakeButtonOptionsEnum.Priced1Up;
                    f.Location = new Point(150, 160);
                    // Save writes the options, and LoadCoreOptions reads them into a fresh
                    // instance, so the asserts check what was stored rather than the live object.
                    Opts.Save();
                    var loaded = (IROptions)IROptions.LoadCoreOptions(new IROptions());
                    Assert.Equal(33.5, loaded.Stakes[4]);
                    Assert.Equal(StakingTypeEnum.Profit, loaded.StakingTypes[4]);
                    Assert.Equal(11f, loaded.StakeButtonsFontSize.Value);
                    Assert.Equal(StakeButtonOptionsEnum.Priced1Up, loaded.StakeButtonOptions.Value);
                    // HideMe is stored as false because the form is open at save time.
                    Assert.False(loaded.HideMe.Value);
                    Assert.Equal(new Point(150, 160), loaded.FloatingLocation);
                }
                finally
                {
                    b.Stake = stake;
                    b.StakingType = StakingTypeEnum.Stake;
                    Opts.StakeButtonsFontSize.Value = size;
                    Opts.StakeButtonOptions.Value = style;
                    f.Location = location;
                    // The form is marked hidden before saving again, so the stored state matches
                    // the Hide that WithOpenForm performs next.
                    Opts.HideMe.Value = true;
                    Opts.Save();
                }
            });
        }

        [Fact]
        public void PaintStylesDrawTheirDividers()
        {
            WithOpenForm(f =>
            {
                InRunningStakeButton b = f.StakeButtons.Buttons[5], end = f.StakeButtons.Buttons[19];
                var old = Opts.StakeButtonOptions.Value;
                try
                {
                    // With a Liability button, the colour check below also covers a non-default
                    // type under every style.
                    b.StakingType = StakingTypeEnum.Liability;
                    foreach (StakeButtonOptionsEnum style in Enum.GetValues(typeof(StakeButtonOptionsEnum)))
                    {
                        Opts.StakeButtonOptions.Value = style;
                        // Only LogStakes and LinearStakes put the divider on the top edge; every
                        // other style draws it on the left edge instead.
                        bool top = style == StakeButtonOptionsEnum.LogStakes || style == StakeButtonOptionsEnum.LinearStakes;
                        var bmp = Paint(b);
                        Assert.Equal(top, bmp.GetPixel(b.Width / 2, 0) == Divider);
                        Assert.Equal(!top, bmp.GetPixel(0, b.Height / 2) == Divider);
                        // The end button (index 19) has no left divider.
                        Assert.NotEqual(Divider, Paint(end).GetPixel(0, end.Height / 2));
                        // The gradient must stay the same under every paint style.
                        AssertColours(b, StakingTypeEnum.Liability);
                    }
                }
                finally
                {
                    Opts.StakeButtonOptions.Value = old;
                    b.StakingType = StakingTypeEnum.Stake;
                }
            });
        }

        [Fact]
        public void StakingTypeChangeIsCheckedInTheMenuAndCarriedByTheValue()
        {
            WithOpenForm(f =>
            {
                var b = f.StakeButtons.Buttons[2];
                try
                {
                    ChooseType(b, StakingTypeEnum.Profit);
                    Click(b, Mouse(MouseButtons.Right));
                    // After Profit is chosen, only the third item is checked, so Profit is the
                    // third item in the menu.
                    Assert.Equal(new[] { false, false, true }, Menu(b).Items.OfType<ToolStripMenuItem>().Select(i => i.Checked));
                    Menu(b).Close();
                    // The stake box inside the menu takes the light colour of the chosen type.
                    Assert.Equal(StakeControl.StakingTypeBackColorLight(StakingTypeEnum.Profit), b.StakeBox.BackColor);
                    AssertColours(b, StakingTypeEnum.Profit);
                    // A left click then passes the type, along with the stake, to the form's
                    // current stake.
                    Click(b, Mouse(MouseButtons.Left));
                    Assert.Equal(StakingTypeEnum.Profit, f.CurrentStake.StakingType);
                    ChooseType(b, StakingTypeEnum.Stake);
                    AssertColours(b, StakingTypeEnum.Stake);
                    // Choosing a type through the menu also writes it to the stored option.
                    Assert.Equal(StakingTypeEnum.Stake, Opts.StakingTypes[2]);
                }
                finally { b.StakingType = StakingTypeEnum.Stake; }
            });
        }

        [Fact]
        public void KeyboardClickUsesTheValueLikeALeftClick()
        {
            WithOpenForm(f =>
            {
                // Button 0 is made the current stake first, so the check below depends on the
                // second click.
                Click(f.StakeButtons.Buttons[0], Mouse(MouseButtons.Left));
                var b = f.StakeButtons.Buttons[9];
                // Plain EventArgs stands for a keyboard click, which carries no mouse data yet
                // must still select the stake.
                Click(b, EventArgs.Empty);
                Assert.Equal(b.Stake, f.CurrentStake.Stake);
            });
        }
    }
}
