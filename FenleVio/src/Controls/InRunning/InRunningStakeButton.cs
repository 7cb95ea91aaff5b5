/*
 * A label that works as a stake button. It shows the stake held by its embedded StakeControl and
 * paints a two-band gradient background whose colours follow the staking type. A left click, or a
 * click that does not come from the mouse, broadcasts its StakeButtonValue through a static event;
 * a right click opens a menu instead. Changes to the stake box's stake or staking type are copied
 * into StakeButtonValue, so that property has to be assigned before either change happens. A stake
 * change also needs the parent to be an InRunningStakeButtons, which is asked to lay out again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenleVio.Controls.InRunning
{
	public class InRunningStakeButton : Label
	{
		/// <summary>
		/// A static event shared by every stake button; subscribers receive the StakeButtonValue of
		/// whichever button was clicked.
		/// </summary>
		public static readonly VoidEventWithParam<StakeButtonValue> NotifyUseStakeButtonValue = new VoidEventWithParam<StakeButtonValue>();
		/// <summary>
		/// The stake and staking type of the button live here; the button's own Text only mirrors
		/// the text of this box.
		/// </summary>
		public readonly StakeControl StakeBox = new StakeControl();
		/// <summary>
		/// Cache for StakeButtonStandardFont; it is rebuilt when it is missing or its size no
		/// longer matches the option.
		/// </summary>
		private Font stakeButtonStandardFont;
		private readonly InRunningForm.InRunningFormOptions options;
		/// <summary>
		/// Only the top-bottom painting reads this: index 19 gets no left divider line.
		/// </summary>
		private readonly int Index;
		public double Stake
		{
			get
			{
				return this.StakeBox.Stake;
			}
			set
			{
				this.StakeBox.Stake = value;
				// Text is read back from the box after assignment, so it shows the value as the
				// box stored it, for example "5" after setting 5.
				Text = this.StakeBox.Stake.ToString();
			}
		}
		public Options.StakingTypeEnum StakingType
		{
			get
			{
				return this.StakeBox.StakingType.Value;
			}
			set
			{
				StakeBox.StakingType.Value = value;
			}
		}
		public StakeButtonValue StakeButtonValue { get; set; }
		public StakeControl StakeControl
		{
			get
			{
				return StakeBox;
			}
		}
		private InRunningStakeButtonsMenu inRunningStakeButtonsMenu;
		public Font StakeButtonStandardFont
		{
			get
			{
				// The size is compared with the current option on every read, so changing
				// StakeButtonsFontSize takes effect at the next paint without any other
				// notification.
				if (this.stakeButtonStandardFont == null || this.stakeButtonStandardFont.Size != this.options.StakeButtonsFontSize)
				{
					this.stakeButtonStandardFont = new Font("Tahoma", this.options.StakeButtonsFontSize.Value, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
				}

				// Workaround for an exception in GDI+ version 1.0
				try
				{
					// GetHeight is called only as a probe; if it throws ArgumentException, a fresh
					// font of the same size replaces the cached one.
					this.stakeButtonStandardFont.GetHeight();
				}
				catch (ArgumentException)
				{
					this.stakeButtonStandardFont = new Font("Tahoma", this.options.StakeButtonsFontSize.Value, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
				}

				return this.stakeButtonStandardFont;
			}
		}
		public InRunningStakeButton(InRunningForm.InRunningFormOptions options, int index)
		{
			this.options = options;
			this.Index = index;
			this.DoubleBuffered = true;
			this.Width = 30;
			BorderStyle = BorderStyle.None;
			this.Dock = DockStyle.Left;
			this.BackColor = Color.LightGray;
			// The stake box's handlers are attached only at the end of the constructor, so the
			// initial stake of 2 set below neither replaces this "10" nor touches
			// StakeButtonValue.
			this.Text = "10";
			this.AutoSize = true;
			this.TextAlign = ContentAlignment.MiddleCenter;
			this.Cursor = Cursors.Hand;
			this.StakeBox.Visible = true;
			this.StakeBox.Stake = 2;
			this.StakeBox.TextAlign = HorizontalAlignment.Center;
			this.StakeBox.Width = 50;
			this.StakeBox.BorderStyle = BorderStyle.Fixed3D;
			this.StakeBox.Cursor = Cursors.Hand;
			this.StakeBox.StakingType.Value = Options.StakingTypeEnum.Stake;
			// The menu shares the box's StakingType object, so a type chosen from the menu fires
			// StakingTypeChange through OnChanged.
			this.inRunningStakeButtonsMenu = new InRunningStakeButtonsMenu(this.StakeBox.StakingType, this);
			this.StakeBox.OnStakeChange.EventHandlers += new VoidEvent.VoidDelegate(OnStakeChange);
			this.StakeBox.TextChanged += new EventHandler(StakeBox_TextChanged);
			this.StakeBox.StakingType.OnChanged.EventHandlers += new VoidEvent.VoidDelegate(StakingTypeChange);
		}
		private void StakingTypeChange()
		{
			// StakeButtonValue must be set, or this throws; Refresh repaints at once so the
			// background colours follow the new type.
			this.StakeButtonValue.StakingType = this.StakingType;
			this.Refresh();
		}
		private void OnStakeChange()
		{
			// The cast returns null unless the parent is an InRunningStakeButtons, and the
			// DoLayout call on the next line then throws.
			this.StakeButtonValue.Stake = this.StakeBox.Stake;
			(this.Parent as InRunningStakeButtons).DoLayout();
		}
		private void StakeBox_TextChanged(object sender, EventArgs e)
		{
			try
			{
				Text = this.StakeBox.Text;
			}
			catch (Exception ex)
			{
				ErrorManager.LogException(this, "StakeBox_TextChanged()", ex);
			}
		}
		protected override void OnClick(EventArgs e)
		{
			try
			{
				// A click that is not a mouse click (from the keyboard) counts as a left click.
				if ((e as MouseEventArgs)?.Button == MouseButtons.Right)
				{
					// MousePosition is in screen coordinates, which is where the menu is shown.
					inRunningStakeButtonsMenu.Show(MousePosition);
				}
				else
				{
					NotifyUseStakeButtonValue.TriggerEvent(this.StakeButtonValue);
				}
			}
			catch (Exception ex)
			{
				ErrorManager.LogException(this, "OnClick()", ex);
			}
			// The base click handling runs after either branch, and also after a logged exception.
			base.OnClick(e);
		}
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			try
			{
				// Any other option value paints nothing here, and the base background is not drawn
				// either.
				StakeButtonOptionsEnum sb_type = this.options.StakeButtonOptions.Value;
				switch (sb_type)
				{
					case StakeButtonOptionsEnum.LogStakes:
					case StakeButtonOptionsEnum.LinearStakes:
						PaintLeftRight(pevent);
						break;
					case StakeButtonOptionsEnum.Priced1Up:
					case StakeButtonOptionsEnum.PricedUpDown:
						PaintTopBottom(pevent);
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				ErrorManager.LogException(this, "OnPaintBackground()", ex);
			}
		}
		private void PaintTopBottom(PaintEventArgs pevent)
		{
			// The font and cursor are reapplied on every paint, so a font-size option change shows
			// up at the next repaint.
			this.Font = this.StakeButtonStandardFont;
			this.Cursor = Cursors.Hand;
			Color Light = FenleVio.Controls.StakeControl.StakingTypeBackColorLight(this.StakingType);
			Color Dark = FenleVio.Controls.StakeControl.StakingTypeBackColorDark(this.StakingType);
			// Each channel of Dark1 is the integer midpoint of Light and Dark; for example, R
			// values 200 and 100 give 100 + 50 = 150.
			int red = Math.Min(Light.R, Dark.R) + Math.Abs((Light.R - Dark.R) / 2);
			int green = Math.Min(Light.G, Dark.G) + Math.Abs((Light.G - Dark.G) / 2);
			int blue = Math.Min(Light.B, Dark.B) + Math.Abs((Light.B - Dark.B) / 2);
			Color Dark1 = Color.FromArgb(red, green, blue);
			
			// The top band covers a quarter of the height, starting one pixel above the top edge;
			// with Height 40 it is y = -1 and height 11. The 270° angle runs the gradient
			// vertically.
			System.Drawing.Rectangle rckF = new System.Drawing.Rectangle(0, -1, this.Width, this.Height / 4 + 1);
			using (LinearGradientBrush brsh = new LinearGradientBrush(rckF, Light, Dark1, 270f))
			{
				pevent.Graphics.FillRectangle(brsh, rckF);
			}
		
			// The lower band starts at Height/4 and runs to the bottom, with the colours in
			// reverse order; with Height 40 it is y = 10 and height 31.
			rckF = new System.Drawing.Rectangle(0, this.Height / 4, this.Width, this.Height * 3 / 4 + 1);
			using (LinearGradientBrush brsh = new LinearGradientBrush(rckF, Dark1, Light, 270f))
			{
				pevent.Graphics.FillRectangle(brsh, rckF);
			}

			using (Brush brsh = new SolidBrush(Light))
			{
				// A one-pixel line in the light colour is drawn over the seam between the two
				// bands.
				pevent.Graphics.FillRectangle(brsh, 0, this.Height / 4, this.Width, 1);
			}

			// All buttons except index 19 get a dark vertical divider at x = 0, from y = 2 to
			// Height - 4.
			if (Index != 19)
			{
				using (Pen p = new Pen(Color.FromArgb(75, 75, 75)))
				{
					pevent.Graphics.DrawLine(p, 0, 2, 0, this.Height - 4);  
				}
			}
		}
		/// <summary>
		/// The fill is the same as in PaintTopBottom; only the divider differs. Here it is a
		/// horizontal line along the top edge, from x = 2 to Width - 4, drawn on every button.
		/// </summary>
		private void PaintLeftRight(PaintEventArgs pevent)
		{
			this.Font = this.StakeButtonStandardFont;
			this.Cursor = Cursors.Hand;
			Color Light = FenleVio.Controls.StakeControl.StakingTypeBackColorLight(this.StakingType);
			Color Dark = FenleVio.Controls.StakeControl.StakingTypeBackColorDark(this.StakingType);
			int red = Math.Min(Light.R, Dark.R) + Math.Abs((Light.R - Dark.R) / 2);
			int green = Math.Min(Light.G, Dark.G) + Math.Abs((Light.G - Dark.G) / 2);
			int blue = Math.Min(Light.B, Dark.B) + Math.Abs((Light.B - Dark.B) / 2);
			Color Dark1 = Color.FromArgb(red, green, blue);

			System.Drawing.Rectangle rckF = new System.Drawing.Rectangle(0, -1, this.Width, this.Height / 4 + 1);
			using (LinearGradientBrush brsh = new LinearGradientBrush(rckF, Light, Dark1, 270f))
			{
				pevent.Graphics.FillRectangle(brsh, rckF);
			}

			rckF = new System.Drawing.Rectangle(0, this.Height / 4, this.Width, this.Height * 3 / 4 + 1);
			using (LinearGradientBrush brsh = new LinearGradientBrush(rckF, Dark1, Light, 270f))
			{
				pevent.Graphics.FillRectangle(brsh, rckF);
			}

			using (Brush brsh = new SolidBrush(Light))
			{
				pevent.Graphics.FillRectangle(brsh, 0, this.Height / 4, this.Width, 1);
			}

			using (Pen p = new Pen(Color.FromArgb(75, 75, 75)))
			{
				pevent.Graphics.DrawLine(p, 2, 0, this.Width - 4, 0);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The text colour is forced to black on each paint, before the base Label draws the
			// text.
			this.ForeColor = Color.Black;
			base.OnPaint(e);
		}
	}
}
