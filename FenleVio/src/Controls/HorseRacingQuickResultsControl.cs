/*
 * Shows a quick results widget page, reusing the refresh, timer, layout and drag behaviour of
 * HorseRacingLiveInfoControl and changing only the title, help topic, options type and URL.
 * Because the base navigation handler strips heading and link text only on this URL's path, that
 * cleanup happens for this control alone.
 */
using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using FenleVio.CoreDataTypes;
using static FenleVio.Controls.MainInfoPanel;
using FenleVio.Forms.Floating_Controls;
using FenleVio.Options;


namespace FenleVio.Controls
{
	public class HorseRacingQuickResultsControl : HorseRacingLiveInfoControl
	{		
		protected override InfoControlDisplayOptions NewOptions{get{return new HorseRacingQuickResultsDisplayOptions();}}
		public class HorseRacingQuickResultsDisplayOptions : HorseRacingLiveInfoDisplayOptions
		{
			/// <summary>
			/// Returns this subclass type so new option objects made for this control are quick
			/// results options.
			/// </summary>
			protected override FloatingForm.FloatingControlOptions NewObjectOptions()
			{return new HorseRacingQuickResultsDisplayOptions();}
		}

		
		public HorseRacingQuickResultsControl(LayoutManager layout_manager, MainInfoPanel mainPanel) : base(layout_manager, mainPanel)
		{
		}

		
		public override string HeaderMainText
			{get{return "Horses - Quick Results";}}
				
		public override string URL
			{get{return "https://www.timeform.com/horse-racing/widget/latestresults";}}		

		public override string HelpFile
			{get{return "Horses Quick Results";}}


		/// <summary>
		/// Swaps fixed English phrases for their translations under the Horse Info / Results
		/// category; the ran phrase keeps its closing EM tag so only that marked-up use is
		/// replaced.
		/// </summary>
		protected override string TranslationReplacements(string data)
		{	
			data = data.Replace("Starting Prices", TranslationManager.Translate("Horse Info / Results", "Starting Prices"));
			data = data.Replace("Industry", TranslationManager.Translate("Horse Info / Results", "Industry"));
			data = data.Replace("Status: Finished", TranslationManager.Translate("Horse Info / Results", "Status: Finished"));
			data = data.Replace("Status: Weighed In", TranslationManager.Translate("Horse Info / Results", "Status: Weighed In"));
			data = data.Replace("Status: Result", TranslationManager.Translate("Horse Info / Results", "Status: Result"));
			data = data.Replace(" ran</EM>", " " + TranslationManager.Translate("Horse Info / Results", "ran") + "</EM>"); 
			data = data.Replace("Fast results will appear here after the first race of the day.", TranslationManager.Translate("Horse Info / Results", "Fast results will appear here after the first race of the day."));
			return data;
		}
		
		//-----------------------------------------------------
		protected override void RefreshData()
		{
			// Reloads this class's URL unless the web view has been disposed.
			if(!WebView2.IsDisposed)
			{
				WebView2.Source = new Uri(URL);
			}
		}
		//-----------------------------------------------------
	}
}
