/*
 * Builds the side-menu page, whose list shows one of two fixed sets of menu entries and whose text
 * and row sizes follow the page height. The constructor calls ChangeRecordSearchPageVisibility,
 * which picks the longer set, with an extra "Record Search" entry, when Settings.ManagerSettings
 * is true, and the shorter set otherwise. The swap is sent to the main thread. Exceptions are sent
 * to the shared error service when a connection is available. MasterPageItem holds the title, icon
 * source and page type of each entry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreLia.Helpers;
using RalreLia.Models;

namespace RalreLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPage : ContentPage
	{

		DotNetQuickStart client = new DotNetQuickStart();

		/// <summary>
		/// Entries shown when ManagerSettings is false.
		/// </summary>
		MasterPageItem[] defaultArray = new MasterPageItem[] {
			new MasterPageItem {
					Title = "Sag & Tension",
					IconSource = "",
					TargetType = typeof(CalculatePage)
				},
				new MasterPageItem {
					Title = "Devices",
					IconSource = "",
					TargetType = typeof(DevicesPage)
				},
				new MasterPageItem {
					Title = "Engineering", 
					IconSource = "",
					TargetType = typeof(QueryPage)
				},
				new MasterPageItem {
					Title = "Ruling Span",
					IconSource = "",
					TargetType = typeof(RulingSpanCalculatorPage)
				},
				new MasterPageItem {
					Title = "Records",
					IconSource = "",
					TargetType = typeof(RecordsPage)
				},
				new MasterPageItem {
					Title = "Settings",
					IconSource = "",
					TargetType = typeof(SettingsPage)
				},
				new MasterPageItem {
					Title = "About",
					IconSource = "",
					TargetType = typeof(AboutPage)
				}
			};
		
		/// <summary>
		/// Same entries as defaultArray, plus "Record Search" placed between Records and Settings.
		/// </summary>
		MasterPageItem[] withRecordSearchArray = new MasterPageItem[] {
			new MasterPageItem {
					Title = "Sag & Tension",
					IconSource = "",
					TargetType = typeof(CalculatePage)
				},
				new MasterPageItem {
					Title = "Devices",
					IconSource = "",
					TargetType = typeof(DevicesPage)
				},
				new MasterPageItem {
					Title = "Engineering", 
					IconSource = "",
					TargetType = typeof(QueryPage)
				},
				new MasterPageItem {
					Title = "Ruling Span",
					IconSource = "",
					TargetType = typeof(RulingSpanCalculatorPage)
				},
				new MasterPageItem {
					Title = "Records",
					IconSource = "",
					TargetType = typeof(RecordsPage)
				},
				new MasterPageItem {
					Title = "Record Search",
					IconSource = "",
					TargetType = typeof(RecordSearchPage)
				},
				new MasterPageItem {
					Title = "Settings",
					IconSource = "",
					TargetType = typeof(SettingsPage)
				},
				new MasterPageItem {
					Title = "About",
					IconSource = "",
					TargetType = typeof(AboutPage)
				}
			};

		public MasterPage ()
		{
			try
			{
				InitializeComponent();
				ChangeRecordSearchPageVisibility();
			}
			catch (Exception ex)
			{
				if (NetworkTools.CheckInternetConnection())
					client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MasterPage Constructor", 53);
			}
		}

		/// <summary>
		/// Gives code outside the page access to the menu list.
		/// </summary>
		public ListView ListView { get { return listView; } }

		private void MasterPage_SizeChanged(object sender, EventArgs e)
        {
			try
			{
				// Waits until a screen height is known, but the sizes below come from this page's
				// own Height.
				if (App.DisplayScreenHeight <= 0)
				{
					return;
				}
				// Worked example with Height 800: 800 / 40 = 20, inside the 15..30 clamp, so rows
				// are 60 high; the row height is truncated to a whole number.
				double labelSize = Height / 40;
				if (labelSize < 15)
				{
					labelSize = 15;
				}
				else if (labelSize > 30)
				{
					labelSize = 30;
				}
				MasterLabel.FontSize = labelSize;
				listView.RowHeight = (int)(labelSize*3);
			}
			catch (Exception ex)
			{
				if (NetworkTools.CheckInternetConnection())
					client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MasterPage SizeChanged", 82);
			}
		}
        
		public void ChangeRecordSearchPageVisibility()
		{
			// Runs on the main thread because ItemsSource changes the list's UI.
			Device.BeginInvokeOnMainThread(() => {
				if (Settings.ManagerSettings)
				{
					listView.ItemsSource = withRecordSearchArray;
				}
				else
				{
					listView.ItemsSource = defaultArray;
				}
			});
		}

	}

	public class MasterPageItem
	{
		public string Title { get; set; }

		public string IconSource { get; set; }

		public Type TargetType { get; set; }
	}
}
