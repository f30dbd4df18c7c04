/*
 * Hosts the app's master-detail shell: a menu page at the side and a navigation stack in the
 * detail area that is replaced whenever a menu item is chosen. Both constructors and the selection
 * handler record the page being shown in Settings before setting the detail page, which is built
 * by reflection from the item's TargetType. When the page appears, the installed version is
 * compared with the store's, and if the store's is newer the user is sent to the store and the app
 * closes. Caught exceptions are reported through the error client only while an internet
 * connection is present.
 */
using System;
using RalreLia.Helpers;
using RalreLia.Models;
using Xamarin.Forms;

namespace RalreLia.Views
{
  public partial class MainPage : MasterDetailPage
  {
    /// <summary>
    /// Used only to report caught exceptions from the handlers of this page.
    /// </summary>
    private DotNetQuickStart client = new DotNetQuickStart();

    private MasterPage masterPage = new MasterPage();

    public MainPage()
    {
      try
      {
        InitializeComponent();
        Master = masterPage;

        // Assay master pages items in Master Detail Page
        masterPage.ListView.ItemSelected += OnItemSelected;
        // Popover shows the menu over the detail page instead of beside it.
        MasterBehavior = MasterBehavior.Popover;

        // Set last open page on close of app
        Settings.LastOpenPageSettings = "MainPage";

        // The default start page is wrapped in a NavigationPage so it gets a navigation bar and
        // can push further pages.
        Detail = new NavigationPage(new CalculatePage());
      }
      catch (Exception ex)
      {
        if (NetworkTools.CheckInternetConnection())
          client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MainPage Constructor", 36);
      }
    }

    /// <summary>
    /// Opens straight on the given item's page; with a null item no detail page is set and only
    /// "MainPage" is saved as the last page.
    /// </summary>
    public MainPage(MasterPageItem item)
    {
      InitializeComponent();
      Master = masterPage;
      masterPage.ListView.ItemSelected += OnItemSelected;

      // Set last open page on close of app
      Settings.LastOpenPageSettings = "MainPage";

      if (item != null)
      {
        // Set last open page on close of app
        Settings.LastOpenPageSettings = item.Title;

        // Set reading live data to false so app can navigate back to navbar page
        Settings.ReadingLiveDataSettings = false;

        // TargetType must derive from Page and have a public parameterless constructor, or
        // CreateInstance or the cast throws.
        Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
        masterPage.ListView.SelectedItem = null;
        IsPresented = false;
      }
    }

    /// <summary>
    /// Clearing SelectedItem below raises this event again with a null item, which the null check
    /// turns into a no-op.
    /// </summary>
    void OnItemSelected(Object sender, SelectedItemChangedEventArgs e)
    {
      try
      {
        var item = e.SelectedItem as MasterPageItem;
        if (item != null)
        {
          // Set last open page on close of app
          Settings.LastOpenPageSettings = item.Title;

          // On platforms other than Android, pages whose title contains "Engineering" turn off the
          // swipe gesture that opens the menu.
          if (item.Title.Contains("Engineering") && !Device.RuntimePlatform.Equals("Android"))
          {
            IsGestureEnabled = false;
          }
          else
          {
            IsGestureEnabled = true;
          }

          // Set reading live data to false so app can navigate back to navbar page
          Settings.ReadingLiveDataSettings = false;

          Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
          // Clearing the selection lets the same item be chosen again later.
          masterPage.ListView.SelectedItem = null;
          // Hides the menu so the new detail page is visible.
          IsPresented = false;
        }
      }
      catch (Exception ex)
      {
        if (NetworkTools.CheckInternetConnection())
          client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MainPage OnItemSelected", 82);
      }
    }

    async void MasterDetailPage_Appearing(object sender, EventArgs e)
    {
      try
      {
        // The check is skipped on UWP and whenever the connection-strength test, called with 5000,
        // does not succeed.
        if (Device.RuntimePlatform.Equals("UWP") == false && await NetworkTools.CheckInternetStrength(5000) == true)
        {
          string latestReleaseVersion = "";
          string packageName = "com.seldario.RalreLia";
          string store = "App Store";
          string url = "itms-apps://itunes.apple.com/app/com.seldario.RalreLia/id1350921579";

          // On iOS the App Store defaults above stay in place; only Android switches to the Play
          // Store link.
          if (Device.RuntimePlatform.Equals("Android"))
          {
            packageName = "com.seldario.RalreLia";
            url = "https://play.google.com/store/apps/details?id=" + packageName;
            store = "Google Play Store";
            latestReleaseVersion = await Plugin.LatestVersion.CrossLatestVersion.Current.GetLatestVersionNumber(packageName);
          }

          if (Device.RuntimePlatform.Equals("iOS"))
          {
            latestReleaseVersion = await Plugin.LatestVersion.CrossLatestVersion.Current.GetLatestVersionNumber(packageName);
          }

          // A result of 2 means the store version is higher at the first part that differs, e.g.
          // "1.4.2" against "1.10.0" gives 2 because 4 < 10.
          if (CompareVersions(Settings.VersionSettings, latestReleaseVersion) == 2)
          {
            // The alert is shown on the main thread because this code resumes after awaits.
            Device.BeginInvokeOnMainThread(async () =>
            {
              await DisplayAlert("Update", "A new version of RalreLia is available on the " + store + ". Please download the latest update.", "OK");
              // The store opens and the app closes once the alert is dismissed with OK.
              Device.OpenUri(new Uri(url));
              // Platform specific close application code
              DependencyService.Get<ICloseApplication>().CloseApplication();
            });
          }
          else
          {
            // Reached when the versions match, the installed one is newer, or a part fails to
            // parse.
            Settings.VersionCheckSettings = false;
          }
        }
      }
      catch (Exception ex)
      {
        if (NetworkTools.CheckInternetConnection())
          client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MainPage MainPage_Appearing", 141);
      }
    }

    /// <summary>
    /// Returns 1 if version1 is higher, 2 if version2 is higher, 0 if a compared part is not an
    /// integer, and 3 if every compared part is equal.
    /// </summary>
    public static int CompareVersions(string version1, string version2)
    {
      var allow_less_than_or_greater_than = true;

      string[] firstNums = version1.Split(new char[] { '.' });
      string[] secondNums = version2.Split(new char[] { '.' });

      int minLength = firstNums.Length;
      if (secondNums.Length < minLength)
        minLength = secondNums.Length;

      // Only parts up to the shorter length are compared, so "1.2" against "1.2.5" returns 3.
      for (int i = 0; i < minLength; i++)
      {
        //check both parts are valid integers
        if ((int.TryParse(firstNums[i], out var firstInt)) && (int.TryParse(secondNums[i], out var secondInt)))
        {
          //compare parts
          if (firstInt > secondInt) //1
            return 1;

          else if (secondInt > firstInt) //2
            return 2;

          else //equal
          {
            if (firstInt != secondInt)
              allow_less_than_or_greater_than = false;
          }
        }
        else //not valid integers
          return 0;
      }

      if (allow_less_than_or_greater_than == true) //3
        return 3;
      else
        return 0;
    }
  }
}
