/*
 * Hosts a web view showing a horse racing information page and reloads it on a timer, on header
 * refresh clicks and whenever the interval changes. Every reload goes through RefreshData, which
 * sets the source to the virtual URL, so subclasses change the page by overriding URL. After each
 * navigation the control takes the web view's height, and during drag and drop an overlay shows a
 * snapshot of the page.
 */
using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using FenleVio.CoreDataTypes;
using static FenleVio.Controls.MainInfoPanel;
using FenleVio.Options;
using FenleVio.Forms.Floating_Controls;

namespace FenleVio.Controls
{
	public class HorseRacingLiveInfoControl : InfoControl
	{
		protected override InfoControlMenu NewContextMenuStrip
		{get{return new MarketInformationMenu(this);}}
		public HorseRacingLiveInfoDisplayOptions DisplayOptions
		{get{return base.DisplayOptions as HorseRacingLiveInfoDisplayOptions;}}
		protected override InfoControlDisplayOptions NewOptions{get{return new HorseRacingLiveInfoDisplayOptions();}}
		
		protected readonly InfoControlBrowser2 WebView2 = new InfoControlBrowser2();
		private readonly Timer AutoRefreshTimer = new Timer();
		/// <summary>
		/// Overlay inside the web view, shown only during drag and drop with a still image of the
		/// page.
		/// </summary>
		private readonly Panel Panel = new Panel();
		
		//--------------------------------------------------------------
		private class MarketInformationMenu : InfoControl.InfoControlMenu
		{
			public MarketInformationMenu(HorseRacingLiveInfoControl ctrl) : base(ctrl)
			{
			}
		}

		//--------------------------------------------------------------
		public class HorseRacingLiveInfoDisplayOptions : InfoControlDisplayOptions
		{
			/// <summary>
			/// Seconds between reloads; 180 means every three minutes, and 0 turns the timer off.
			/// </summary>
			public EnhancedType<int> AutoRefresh = new EnhancedType<int>(180);

			protected override void SetObject(object obj)
			{
				var selectOptions = obj as HorseRacingLiveInfoDisplayOptions;
				base.SetObject(obj);
				// Copies the interval after the base options so a copied options object keeps the
				// same reload period.
				AutoRefresh.Value = selectOptions.AutoRefresh.Value;
			}

			protected override FloatingForm.FloatingControlOptions NewObjectOptions()
			{return new HorseRacingLiveInfoDisplayOptions();}
		}

		//--------------------------------------------------------------
		//--------------------------------------------------------------
		public HorseRacingLiveInfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel) : base(layout_manager, mainPanel)
		{
			AutoSize = true;
			Name = HeaderMainText;
			
			// Choices run from 0 to 900 seconds in 60 second steps and are bound to AutoRefresh,
			// whose change handlers below retune the timer.
			ControlContainer.ContextMenuStrip.Items.Add(new AutoRefreshSubMenu(DisplayOptions.AutoRefresh, new int[]{0, 60, 120, 180, 240, 300, 360, 420, 480, 540, 600, 660, 720, 780, 840, 900}));

			Controls.Add(WebView2);
			WebView2.ScrollBarsEnabled = true;
			WebView2.MinHeight = 600;
			WebView2.NavigationCompleted += WebView2_NavigationCompleted;
			WebView2.SizeChanged += WebView2_SizeChanged;

			Panel.BackColor = System.Drawing.Color.Transparent;
			Panel.Dock = DockStyle.Fill;
			Panel.Visible = false;
			// The overlay is a child of the web view, so docked to fill it covers the page
			// exactly.
			WebView2.Controls.Add(Panel);

			AutoRefreshTimer.Tick += AutoRefreshTimer_Tick;
			// Loads the page once now; the timer is not started until OnRefreshIntervalChanged
			// runs below. URL is virtual, so a subclass's page is loaded even from this base
			// constructor.
			AutoRefreshTimer_Tick(null, null);

			DisplayOptions.AutoRefresh.OnChanged.EventHandlers += OnRefreshIntervalChanged;
			// A new interval, chosen in the panel menu, also reloads the page at once.
			DisplayOptions.AutoRefresh.OnChanged.EventHandlers += RefreshData;
			// Applies the current interval to the timer now rather than waiting for a change
			// event.
			OnRefreshIntervalChanged();
			
			SetData();
			DoLayout();
			
			FloatingForm.Header.ShowRefreshLabel = true;
			FloatingForm.Header.RefreshClick.EventHandlers += RefreshData;	
			Header.ShowRefreshLabel = true;
			Header.RefreshClick.EventHandlers += RefreshData;	

			DragDropChange.EventHandlers += OnDragDropChange;

			CreateHandle();
		}

		public override string HeaderMainText
			{get{return "Horses - Live Info";}}
		public override bool IsSelectionControl
			{get{return true;}}
				
		public virtual string URL
			{get{return "https://sports.betfair.com/horse-racing?modules=liveinformation&isAjax=true&container=false&id=undefined&alt=json";}}

		public override bool IsGeneralControl
			{get{return true;}}

		public override string HelpFile
			{get{return "Horses Live Info";}}

		public override bool ShowMe
		{
			// Shown only when the exchange flag is set to Automatic.
			get { return (BetfairAPI.TaskBase.BetfairAPITask.BetdaqFlag.Value == BetfairAPI.TaskBase.BetfairAPITask.ProductExchange.Automatic); }
		}

		//-----------------------------------------------------
		
		//set the back colour
		protected override void SetColors()
		{
			BackColor = Palette.Colour("Header Dark Shade");
		}
		
		//set the data for this control
		protected override void SetData()
		{
			Header.ItemCount = -1;
		}
		
		//sets the size and location of the control
		protected override void DoLayout()
		{
			// Height follows the web view plus 2 pixels when docked: a 600 pixel view gives 602
			// docked and 600 floating.
			Height = WebView2.Height + (DisplayOptions.Docked.Value ? 2 : 0);
		}

		//-----------------------------------------------------------
		private void WebView2_SizeChanged(object sender, EventArgs e)
		{
			DoLayout();
		}

		//-----------------------------------------------------------
		private void WebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
		{
			// Only the quick results page loaded by HorseRacingQuickResultsControl has this path,
			// so text is stripped only there.
			if(WebView2.Source.AbsolutePath == "/horse-racing/widget/latestresults")
			{
					// Not awaited: layout and colours below run before the scripts finish.
					replaceText();
			}
			DoLayout();	
			SetColors();
		}
		
		/// <summary>
		/// Runs four scripts in turn, each rewriting the whole document from its own innerHTML. The
		/// first two use global regular expressions and remove every match; the last two pass plain
		/// strings, so JavaScript removes only the first match. Any exception from the scripts is
		/// caught and ignored.
		/// </summary>
		private async void replaceText()
		{
			try{
				await WebView2.ExecuteScriptAsync("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/FULL RESULT/g, '')");
				await WebView2.ExecuteScriptAsync("document.documentElement.innerHTML = document.documentElement.innerHTML.replace(/QUICK RESULT/g, '')");
				await WebView2.ExecuteScriptAsync("document.documentElement.innerHTML = document.documentElement.innerHTML.replace('LATEST HORSE RACING RESULTS', '')");
				await WebView2.ExecuteScriptAsync("document.documentElement.innerHTML = document.documentElement.innerHTML.replace('Go to Horse Racing Results', '')");

			}catch(Exception){}
		}

		//-----------------------------------------------------
		private void OnRefreshIntervalChanged()
		{
			// Zero disables the timer; any other value is seconds, so 120 gives an Interval of
			// 120000 milliseconds.
			AutoRefreshTimer.Enabled = DisplayOptions.AutoRefresh.Value != 0;
			if(AutoRefreshTimer.Enabled)
			{
				AutoRefreshTimer.Interval = DisplayOptions.AutoRefresh.Value * 1000;
			}
		}

		//-----------------------------------------------------
		private void AutoRefreshTimer_Tick(object sender, EventArgs e)
		{
			RefreshData();
		}

		//-----------------------------------------------------
		protected virtual void RefreshData()
		{
			// Skips the reload once the web view has been disposed; otherwise setting Source
			// navigates to URL again.
			if(!WebView2.IsDisposed)
			{
				WebView2.Source = new Uri(URL);
			}
		}


		/// <summary>
		/// Hook for subclasses to rewrite page text; the base returns it unchanged.
		/// </summary>
		protected virtual string TranslationReplacements(string data)
		{
			return data;
		}

		//-----------------------------------------------------
		protected void OnDragDropChange(bool state)
		{
			// Frees the previous snapshot first, so at most one bitmap is held at a time.
			var img = Panel.BackgroundImage;
			Panel.BackgroundImage = null;
			img?.Dispose();

			// A bitmap cannot be created with a zero width or height, so an unsized view gets no
			// snapshot and the panel is shown empty.
			if (state && WebView2.Width > 0 && WebView2.Height > 0)
			{
				var image = new System.Drawing.Bitmap(WebView2.Width, WebView2.Height);
				WebView2.DrawToBitmap(image, new System.Drawing.Rectangle(0, 0, image.Width, image.Height));
				Panel.BackgroundImage = image;
			}
			Panel.Visible = state;
		}

		//-----------------------------------------------------
		//-----------------------------------------------------
	}
}
