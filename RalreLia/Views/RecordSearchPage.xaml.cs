/*
 * Lets the user build a records search from optional filters, each gated by a switch: date range,
 * location with radius, user email, notes and a tolerance flag. The search either fetches the
 * matching records as a KML file that is saved and opened on the device, or has them emailed.
 * RecordSearchPage_Appearing fills the fields from Settings, and Disappearing and both button
 * clicks write them back through SaveChangesToSettings over the same keys. Both buttons validate
 * the enabled filters the same way, replace disabled ones with "not_given" or double.Epsilon, and
 * use sentRequest so only one request runs at a time while a spinner replaces the form. Every
 * handler catches its own exceptions and reports them only when an Internet connection is
 * detected.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Settings;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Messaging;
using Plugin.Connectivity;

using RalreLia.Helpers;
using RalreLia.Models;

using System.Net.NetworkInformation;

using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading.Tasks;

namespace RalreLia.Views
{
    public partial class RecordSearchPage : ContentPage
    {
        /// <summary>
        /// Set true just before the server call in SendRecordsRequest and EmailButton_Clicked, and
        /// cleared when the call finishes, on each early return and in both click handlers' catch
        /// blocks. While it is true, a click still validates and saves settings but sends nothing
        /// and shows no message.
        /// </summary>
        private bool sentRequest = false; // Whether the app is waiting for the server to send the requested information or not

		/// <summary>
		/// Service client shared by every handler: its DotNetSagTensionRecord member sends the
		/// record queries and its DotNetErrorMessages member reports caught exceptions.
		/// </summary>
		DotNetQuickStart client = new DotNetQuickStart();

        /// <summary>
        /// Specified how to display the page
        /// </summary>
        public RecordSearchPage()
        {
            // A failure in InitializeComponent or in the platform check is reported, not rethrown,
            // so construction of the page still completes.
            try
            {
                InitializeComponent();

				// With the map and query buttons hidden on UWP, emailing the records is the only
				// search action offered there.
				if (Device.RuntimePlatform.Equals("UWP"))
                {
                    this.MapButton.IsVisible = false;
                    this.QueryButton.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // The error report goes out only when CheckInternetConnection returns true;
                // offline, the exception is dropped without any message. Every handler on this
                // page ends with this same pattern.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Helpers.Settings.VersionSettings, "RecordSearchPage InitializeComponent", 33);
                }
            }
        }

        /// <summary>
        /// Called when the page resizes; used to set element sizes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordsSearchPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // If the display screen height is less than or equal to 0, return. This handles the case where UWP does not properly update the DisplayScreenHeight and DisplayScreenWidth variables. We do not adjust the element sizes for UWP.
                if (App.DisplayScreenHeight <= 0)
                {
                    return;
                }

                // Spacing is height/30 clamped to 15..40, then scaled by 0.85. For a height of 900
                // that is 30, then 25.5, giving row spacing 25.5/1.4 ≈ 18.2 and column spacing
                // 25.5/3 = 8.5. A height of 1500 clamps to 40 and ends at 34.
                double spacing = App.DisplayScreenHeight / 30;
                if (spacing < 15)
                {
                    spacing = 15;
                }
                else if (spacing > 40)
                {
                    spacing = 40;
                }

                double spacingAdjust = 1.4;
                double columnSpacingAdjust = 3;

                spacing *= 0.85;

                ParentStack.Padding = new Thickness(spacing);
                ParentStack.Spacing = spacing;
                ParentGrid.RowSpacing = spacing / spacingAdjust;
                ParentGrid.ColumnSpacing = spacing / columnSpacingAdjust;

                // Font size is height/40 clamped to 15..30: a height of 900 gives 22.5, a height
                // of 480 gives 12 and is raised to 15, and a height of 1500 gives 37.5 and is
                // capped at 30.
                double labelFontSize = App.DisplayScreenHeight / 40;
                if (labelFontSize < 15)
                {
                    labelFontSize = 15;
                }
                else if (labelFontSize > 30)
                {
                    labelFontSize = 30;
                }

                this.DateRangeLabel.FontSize = labelFontSize;

                this.StartDatePicker.WidthRequest = App.DisplayScreenWidth * 0.0001;
                this.EndDatePicker.WidthRequest = App.DisplayScreenWidth * 0.0001;

                this.LatitudeLabel.FontSize = labelFontSize;
                this.LatitudeEntry.FontSize = labelFontSize;

                // Reads the latitude entry's current laid-out Height, so the pickers take whatever
                // height the entry had after the last layout pass.
                this.StartDatePicker.HeightRequest = this.LatitudeEntry.Height;
                this.EndDatePicker.HeightRequest = this.LatitudeEntry.Height;

                this.LocationLabel.FontSize = labelFontSize;
                this.LongitudeLabel.FontSize = labelFontSize;
                this.LongitudeEntry.FontSize = labelFontSize;
                this.RadiusLabel.FontSize = labelFontSize;
                this.RadiusEntry.FontSize = labelFontSize;

                this.UserEmailLabel.FontSize = labelFontSize;
                this.UserEmailEntry.FontSize = labelFontSize;

                this.ToleranceLabel.FontSize = labelFontSize;

                this.NotesLabel.FontSize = labelFontSize;
                this.NotesEntry.FontSize = labelFontSize;

                // Button width follows the font size: at a font size of 22.5 each button requests
                // a width of 90.
                this.QueryButton.FontSize = labelFontSize;
                this.QueryButton.WidthRequest = labelFontSize * 4;

				this.EmailButton.FontSize = labelFontSize;
				this.EmailButton.WidthRequest = labelFontSize * 4;

            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Helpers.Settings.VersionSettings, "RecordSearchPage SizeChanged", 109);
                }
            }
        }

        /// <summary>
        /// Called when the page finishes loading; used to populate entry views with last used values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordSearchPage_Appearing(object sender, EventArgs e)
        {
            try
            {
                // Each switch is first set to the opposite of its stored value and then to the
                // stored value. Toggled fires only on an actual change, so this makes its handler
                // run once with the final value. The linked controls are then enabled or disabled
                // to match even when the stored value equals the switch's current state.
                this.DateRangeSwitch.IsToggled = !Helpers.Settings.UsedDateRangeSettings;
                this.DateRangeSwitch.IsToggled = Helpers.Settings.UsedDateRangeSettings;
                // If either stored date still equals "01/01/2000", both are replaced with the
                // first and last day of the current year, so the pickers open on a year-long
                // range.
                if (Helpers.Settings.LastUsedDateFromSettings.Equals("01/01/2000") || Helpers.Settings.LastUsedDateToSettings.Equals("01/01/2000"))
                {
                    string currentYear = System.DateTime.Now.ToString("yyyy");
                    Helpers.Settings.LastUsedDateFromSettings = "01/01/" + currentYear.ToString();
                    Helpers.Settings.LastUsedDateToSettings = "12/31/" + currentYear.ToString();
                }
                // The stored dates are parsed back in the invariant culture, which reads month
                // before day as SaveChangesToSettings writes them ("MM-dd-yyyy") whatever the
                // phone's culture.
                this.StartDatePicker.Date = Convert.ToDateTime(Helpers.Settings.LastUsedDateFromSettings, CultureInfo.InvariantCulture);
                this.EndDatePicker.Date = Convert.ToDateTime(Helpers.Settings.LastUsedDateToSettings, CultureInfo.InvariantCulture);

                // Same opposite-then-stored toggle, so LocationSwitch_Toggled sets the enabled
                // state of the three entries and the map button.
                this.LocationSwitch.IsToggled = !Helpers.Settings.UsedLocationSettings;
                this.LocationSwitch.IsToggled = Helpers.Settings.UsedLocationSettings;
                // These assignments pass through the TextChanged filters. A stored value whose
                // text has characters other than digits, '.' and '-', or runs past the length cap,
                // is reverted to the entry's previous text.
                this.LatitudeEntry.Text = Helpers.Settings.LastUsedLatitudeSettings.ToString();
                this.LongitudeEntry.Text = Helpers.Settings.LastUsedLongitudeSettings.ToString();
                this.RadiusEntry.Text = Helpers.Settings.LastUsedRadiusSettings.ToString();

                // The email text is restored before its switch, and the switch then goes through
                // the same double toggle so UserEmailSwitch_Toggled sets the entry's enabled
                // state.
                this.UserEmailEntry.Text = Helpers.Settings.LastUsedUserEmailSettings;
                this.UserEmailSwitch.IsToggled = !Helpers.Settings.UsedUserEmailSettings;
                this.UserEmailSwitch.IsToggled = Helpers.Settings.UsedUserEmailSettings;

                // The tolerance switch gates no field here; its state is only passed as the
                // toleranceException argument when a request is sent.
                this.ToleranceSwitch.IsToggled = !Helpers.Settings.UsedToleranceLimitSettings;
                this.ToleranceSwitch.IsToggled = Helpers.Settings.UsedToleranceLimitSettings;

                this.NotesEntry.Text = Helpers.Settings.LastUsedNotesSettings;
                this.NotesSwitch.IsToggled = !Helpers.Settings.UsedNotesSettings;
                this.NotesSwitch.IsToggled = Helpers.Settings.UsedNotesSettings;

                // On UWP the first and third columns of the date grid both get a star width of 5,
                // so they split the space they share equally.
                if (Device.RuntimePlatform.Equals("UWP"))
                {
                    this.DatePickerGrid.ColumnDefinitions[0].SetValue(ColumnDefinition.WidthProperty, new GridLength(5, GridUnitType.Star));
                    this.DatePickerGrid.ColumnDefinitions[2].SetValue(ColumnDefinition.WidthProperty, new GridLength(5, GridUnitType.Star));
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage RecordSearchPage_Appearing", 176);
                }
            }

        }

        /// <summary>
        /// Saves the form whenever the page is left, so values entered without pressing a button
        /// are still restored by RecordSearchPage_Appearing next time.
        /// </summary>
        private void Handle_Disappearing(object sender, EventArgs e)
        {
            try
            {
                this.SaveChangesToSettings();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage Handle_Disappearing", 195);
                }
            }
        }

        /// <summary>
        /// Handles opening the map page when the Get Latitude & Longitude button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MapButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Awaits a connectivity check with 5000 as its argument before opening the map.
                // Without a connection, the alert is queued on the main thread and the handler
                // returns without waiting for it.
                if (!await NetworkTools.CheckInternetStrength(5000))
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        await DisplayAlert("Error", "No Internet connection found! Please connect to the Internet!", "OK");
                    });
                    return;
                }

                // Pushing MapPage raises this page's Disappearing, which saves the form. Coming
                // back raises Appearing, which reloads the entries from Settings.
                await this.Navigation.PushAsync(new MapPage());
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage MapButton_Clicked", 224);
                }
            }
        }

        /// <summary>
        /// Handles the date switch being toggled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DateRangeSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // The pickers are usable only while the date filter is on; with it off, the
                // request sends "not_given" instead of their dates.
                this.StartDatePicker.IsEnabled = e.Value;
                this.EndDatePicker.IsEnabled = e.Value;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage DateRangeSwitch_Toggled", 244);
                }
            }
        }

        /// <summary>
        /// Handles checking whether text was entered correctly in the LatitudeEntry field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LatitudeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Any edit that would leave a character other than a digit, '.' or '-' is undone
                // by writing back OldTextValue; typing "a" after "45." restores "45.". The pattern
                // also accepts text like "--1..2", so numeric checking happens at double.TryParse
                // in the click handlers.
                var regex = new Regex("^[0-9.-]*$");
                if (!regex.IsMatch(e.NewTextValue))
                {
                    // Setting Text raises TextChanged again with the old value as the new text,
                    // which passes the pattern, so the revert does not repeat.
                    this.LatitudeEntry.Text = e.OldTextValue;
                }

                // Checked after any revert: a 26th character is rejected and the entry returns to
                // its 25-character text.
                if (this.LatitudeEntry.Text != null && this.LatitudeEntry.Text.Length > 25)
                {
                    this.LatitudeEntry.Text = e.OldTextValue;
                }

            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage LatitudeEntry_TextChanged", 275);
                }
            }

        }

        /// <summary>
        /// Handles checking whether text was entered correctly in the LongitudeEntry field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LongitudeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same filter as latitude, applied to longitude with the same 25-character cap.
                var regex = new Regex("^[0-9.-]*$");
                if (!regex.IsMatch(e.NewTextValue))
                {
                    this.LongitudeEntry.Text = e.OldTextValue;
                }

                if (this.LongitudeEntry.Text != null && this.LongitudeEntry.Text.Length > 25)
                {
                    this.LongitudeEntry.Text = e.OldTextValue;
                }

            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage LongitudeEntry_TextChanged", 306);
                }
            }

        }

        /// <summary>
        /// Handles checking whether text was entered correctly in the RadiusEntry field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadiusEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The radius pattern leaves out '-', so a negative radius cannot be typed, and the
                // cap is 10 characters. The 0.1 lower bound is checked only when a request is
                // sent.
                var regex = new Regex("^[0-9.]*$");
                if (!regex.IsMatch(e.NewTextValue))
                {
                    this.RadiusEntry.Text = e.OldTextValue;
                }

                if (this.RadiusEntry.Text != null && this.RadiusEntry.Text.Length > 10)
                {
                    this.RadiusEntry.Text = e.OldTextValue;
                }

            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage RadiusEntry_TextChanged", 337);
                }
            }
        }

        /// <summary>
        /// Handles when the location switch is toggled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocationSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // The map button is enabled and disabled together with the coordinate and radius
                // entries.
                this.LongitudeEntry.IsEnabled = e.Value;
                this.LatitudeEntry.IsEnabled = e.Value;
                this.RadiusEntry.IsEnabled = e.Value;
                this.MapButton.IsEnabled = e.Value;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage LocationSwitch_Toggled", 359);
                }
            }
        }

        /// <summary>
        /// Handles when the user email switch is toggled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserEmailSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // Disabling the entry keeps its text, and SaveChangesToSettings still stores that
                // text.
                this.UserEmailEntry.IsEnabled = e.Value;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage UserEmailSwitch_Toggled", 378);
                }
            }
        }

        /// <summary>
        /// Called when the user email entry has text entered in it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserEmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Allows letters, digits and a fixed set of punctuation, but no spaces. It does
                // not check address format, and the click handlers only reject an empty value.
                var regex = new Regex(@"^[a-zA-Z0-9@#$()+=;:,._^{}|~!\[\]-]*$");
                if (!regex.IsMatch(e.NewTextValue))
                {
                    this.UserEmailEntry.Text = e.OldTextValue;
                }

                // Capped at 50 characters; a longer edit reverts to the previous text.
                if (this.UserEmailEntry.Text != null && this.UserEmailEntry.Text.Length > 50)
                {
                    this.UserEmailEntry.Text = e.OldTextValue;
                }

            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage UserEmailEntry_TextChanged", 409);
                }
            }
        }

        /// <summary>
        /// Called when the notes switch is toggled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotesSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // As with email, disabling the entry keeps its text for SaveChangesToSettings.
                this.NotesEntry.IsEnabled = e.Value;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage NotesSwitch_Toggled", 435);
                }
            }
        }

        /// <summary>
        /// Called when the notes entry has text entered in it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotesEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Differs from the email pattern only by allowing a space, so notes can hold
                // several words; the cap is 50 characters.
                var regex = new Regex(@"^[a-zA-Z0-9@#$()+=;:,._^{}|~!\[\] -]*$");
                if (!regex.IsMatch(e.NewTextValue))
                {
                    this.NotesEntry.Text = e.OldTextValue;
                }

                if (this.NotesEntry.Text != null && this.NotesEntry.Text.Length > 50)
                {
                    this.NotesEntry.Text = e.OldTextValue;
                }

            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage NotesEntry_TextChanged", 458);
                }
            }
        }

        /// <summary>
        /// Handles sending a request to the Server Backend when the Query button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void QueryButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Without a connection, the alert is queued and the handler returns before any
                // validation or saving.
                if (!await NetworkTools.CheckInternetStrength(5000))
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        await DisplayAlert("Error", "No Internet connection found! Please connect to the Internet!", "OK");
                    });
                    return;
                }

                // Each filter below ends as either validated input or a placeholder, so these
                // defaults never reach the request.
                string dateFrom = "";
                string dateTo = "";
                double latitude = 0;
                double longitude = 0;
                double radius = 0;
                string searchEmail = "";
                string notes = "";

                // Check date range values for validity if the switch is enabled
                if (this.DateRangeSwitch.IsToggled)
                {
					// An end date before the start date is rejected; equal dates pass as a one-day
					// range. Both dates are formatted "MM-dd-yyyy" with hyphens, the same format
					// SaveChangesToSettings stores.
					if (this.EndDatePicker.Date < this.StartDatePicker.Date)
                    {
                        Device.BeginInvokeOnMainThread(async () => {

                            await DisplayAlert("Error", "Please select a valid date range!", "OK");
                        });
                        return;
                    }
                    else
                    {
                        dateFrom = this.StartDatePicker.Date.ToString("MM-dd-yyyy");
                        dateTo = this.EndDatePicker.Date.ToString("MM-dd-yyyy");
                    }
                }
                else
                {
                    // "not_given" is what the request receives for a text filter whose switch is
                    // off: dates, email or notes.
                    dateFrom = "not_given";
                    dateTo = "not_given";
                }

                // Check the location values for validity if the switch is enabled
                if (this.LocationSwitch.IsToggled)
                {
                    double tempLat;
                    double tempLon;
                    double tempRad;
                    // All three fields must parse and the radius must be at least 0.1, so "0.05"
                    // or an empty latitude stops the request. Because of short-circuiting, tempRad
                    // is compared only after all three have parsed.
                    if (!double.TryParse(this.LatitudeEntry.Text, out tempLat) || !double.TryParse(this.LongitudeEntry.Text, out tempLon) || !double.TryParse(this.RadiusEntry.Text, out tempRad) || tempRad < .1)
                    {
                        Device.BeginInvokeOnMainThread(async () => {

                            await DisplayAlert("Error", "Please enter valid Latitude, Longitude, and Radius values!", "OK");
                        });
                        return;
                    }
                    else
                    {
                        latitude = tempLat;
                        longitude = tempLon;
                        radius = tempRad;
                    }

                }
                else
                {
                    // With the location filter off, double.Epsilon is sent for latitude, longitude
                    // and radius in place of real values.
                    latitude = double.Epsilon;
                    longitude = double.Epsilon;
                    radius = double.Epsilon;
                }

                // Check the user email validity if the switch is enabled
                if (this.UserEmailSwitch.IsToggled)
                {
                    // Only emptiness is checked; any text that got past UserEmailEntry_TextChanged
                    // is sent as it is.
                    if (String.IsNullOrEmpty(this.UserEmailEntry.Text))
                    {
                        Device.BeginInvokeOnMainThread(async () => {

                            await DisplayAlert("Error", "Please enter a valid email!", "OK");
                        });
                        return;
                    }
                    else
                    {
                        searchEmail = this.UserEmailEntry.Text;
                    }
                }
                else
                {
                    searchEmail = "not_given";
                }

                // Check the notes validity if the switch is enabled
                if (this.NotesSwitch.IsToggled)
                {
                    if (String.IsNullOrEmpty(this.NotesEntry.Text))
                    {
                        Device.BeginInvokeOnMainThread(async () => {

                            await DisplayAlert("Error", "Please enter a valid Notes value!", "OK");
                        });
                        return;
                    }
                    else
                    {
                        notes = this.NotesEntry.Text;
                    }

                }
                else
                {
                    notes = "not_given";
                }

				// Settings are saved here only after every enabled filter passed; a rejected form
				// is still saved later by Handle_Disappearing.
				this.SaveChangesToSettings();

                // Check to make sure the last request attempt has finished before trying another request
                if (!this.sentRequest)
                {
					// Checked before SendRecordsRequest, so when CheckUrl returns false the user
					// only sees the install message and the spinner is never shown.
					if (!DependencyService.Get<IAppHandler>().CheckUrl("comgoogleearth://"))
					{
						Device.BeginInvokeOnMainThread(async () => {
						
							await DisplayAlert("Error", "Please install Google Earth from the App Store in order to open KML files locally.", "OK");
						});
						return;
					}

                    // SendRecordsRequest is awaited, so its exceptions reach the catch below. It
                    // sets and clears sentRequest itself.
                    await this.SendRecordsRequest(RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID, RalreLia.Helpers.Settings.EmailSettings, dateFrom, dateTo, latitude, longitude, radius, searchEmail, this.ToleranceSwitch.IsToggled, notes);
                }
            }
            catch (Exception ex)
            {
                // After a failure, the form is shown again and the enclosing MainPage and its
                // Master are re-enabled, in case they were hidden or disabled before the
                // exception, and the next request is let through.
                this.sentRequest = false;
                Device.BeginInvokeOnMainThread(async () => {

                    this.ParentStack.IsVisible = true;

                    this.ActivityIndicatorStack.IsVisible = false;

                    // The page sits two levels below the MainPage; only when its grandparent is a
                    // MainPage are it and its Master re-enabled.
                    if (this.Parent.Parent is MainPage)
                    {
                        (this.Parent.Parent as MainPage).IsEnabled = true;

                        if ((this.Parent.Parent as MainPage).Master != null)
                        {
                            (this.Parent.Parent as MainPage).Master.IsEnabled = true;
                        }
                    }
                });

                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage QueryButton_Clicked", 623);
                }
            }

        }

        /// <summary>
        /// Called when the email button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void EmailButton_Clicked(object sender, EventArgs e)
        {
			try
			{
				// Same connectivity gate as QueryButton_Clicked.
				if (!await NetworkTools.CheckInternetStrength(5000))
				{
					Device.BeginInvokeOnMainThread(async () => {

                        await DisplayAlert("Error", "No Internet connection found! Please connect to the Internet!", "OK");
					});
					return;
				}

				// The validation below repeats QueryButton_Clicked step for step, so a change to
				// one filter's rules has to be made in both handlers to keep them alike.
				string dateFrom = "";
				string dateTo = "";
				double latitude = 0;
				double longitude = 0;
				double radius = 0;
				string searchEmail = "";
				string notes = "";

				// Check date range values for validity if the switch is enabled
				if (this.DateRangeSwitch.IsToggled)
				{
					if (this.EndDatePicker.Date < this.StartDatePicker.Date)
					{
						Device.BeginInvokeOnMainThread(async () => {

							await DisplayAlert("Error", "Please select a valid date range!", "OK");
						});
						return;
					}
					else
					{
						dateFrom = this.StartDatePicker.Date.ToString("MM-dd-yyyy");
						dateTo = this.EndDatePicker.Date.ToString("MM-dd-yyyy");
					}
				}
				else
				{
					dateFrom = "not_given";
					dateTo = "not_given";
				}

				// Check the location values for validity if the switch is enabled
				if (this.LocationSwitch.IsToggled)
				{
					double tempLat;
					double tempLon;
					double tempRad;
					if (!double.TryParse(this.LatitudeEntry.Text, out tempLat) || !double.TryParse(this.LongitudeEntry.Text, out tempLon) || !double.TryParse(this.RadiusEntry.Text, out tempRad) || tempRad < .1)
					{
						Device.BeginInvokeOnMainThread(async () => {

							await DisplayAlert("Error", "Please enter valid Latitude, Longitude, and Radius values!", "OK");
						});
						return;
					}
					else
					{
						latitude = tempLat;
						longitude = tempLon;
						radius = tempRad;
					}

				}
				else
				{
					latitude = double.Epsilon;
					longitude = double.Epsilon;
					radius = double.Epsilon;
				}

				// Check the user email validity if the switch is enabled
				if (this.UserEmailSwitch.IsToggled)
				{
					if (String.IsNullOrEmpty(this.UserEmailEntry.Text))
					{
						Device.BeginInvokeOnMainThread(async () => {

							await DisplayAlert("Error", "Please enter a valid email!", "OK");
						});
						return;
					}
					else
					{
						searchEmail = this.UserEmailEntry.Text;
					}
				}
				else
				{
					searchEmail = "not_given";
				}

				// Check the notes validity if the switch is enabled
				if (this.NotesSwitch.IsToggled)
				{
					if (String.IsNullOrEmpty(this.NotesEntry.Text))
					{
						Device.BeginInvokeOnMainThread(async () => {

							await DisplayAlert("Error", "Please enter a valid Notes value!", "OK");
						});
						return;
					}
					else
					{
						notes = this.NotesEntry.Text;
					}

				}
				else
				{
					notes = "not_given";
				}

				this.SaveChangesToSettings();

				// Check to make sure the last request attempt has finished before trying another request
				if (!this.sentRequest)
				{
                    // The form is swapped for the spinner on the main thread, and the enclosing
                    // MainPage and its Master are disabled so the user cannot navigate away while
                    // the call runs.
                    Device.BeginInvokeOnMainThread(async () => {

                        this.ParentStack.IsVisible = false;

                        this.ActivityIndicatorStack.IsVisible = true;

                        if (this.Parent.Parent is MainPage)
                        {
                            (this.Parent.Parent as MainPage).IsEnabled = false;

                            if ((this.Parent.Parent as MainPage).Master != null)
                            {
                                (this.Parent.Parent as MainPage).Master.IsEnabled = false;
                            }
                        }
                    });

                    // The flag is set right after the UI change is queued, not after it runs; the
                    // flag alone is what blocks a second request.
                    this.sentRequest = true;

					// QueryRecordsAsync returns only a success result. On success, the alert names
					// Settings.EmailSettings as the recipient, not the search email filter.
					BooleanMessage output = await client.DotNetSagTensionRecord.QueryRecordsAsync(RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID, RalreLia.Helpers.Settings.EmailSettings, dateFrom, dateTo, latitude, longitude, radius, searchEmail, this.ToleranceSwitch.IsToggled, notes);

                    // The form and navigation are restored before the result is inspected,
                    // whatever the outcome.
                    Device.BeginInvokeOnMainThread(async () => {

                        this.ParentStack.IsVisible = true;

                        this.ActivityIndicatorStack.IsVisible = false;

                        if (this.Parent.Parent is MainPage)
                        {
                            (this.Parent.Parent as MainPage).IsEnabled = true;

                            if ((this.Parent.Parent as MainPage).Master != null)
                            {
                                (this.Parent.Parent as MainPage).Master.IsEnabled = true;
                            }
                        }
                    });

					// A null result is treated the same as Success == false.
					if (output == null || output.Success == false)
					{
                        await DisplayAlert("Error", "Request failed. Please try again.", "OK");
					}
					else
					{
                        await DisplayAlert("Success", "An email containing the desired records has been sent to " + RalreLia.Helpers.Settings.EmailSettings + ".", "OK");
					}

					// Cleared only after the alert is dismissed, so no new request can start while
					// the result is on screen.
					this.sentRequest = false;
				}

			}
			catch (Exception ex)
			{
				// Same recovery as in QueryButton_Clicked: the flag is cleared and the form,
				// MainPage and Master are restored.
				this.sentRequest = false;
				Device.BeginInvokeOnMainThread(async () => {

					this.ParentStack.IsVisible = true;

					this.ActivityIndicatorStack.IsVisible = false;

					if (this.Parent.Parent is MainPage)
					{
						(this.Parent.Parent as MainPage).IsEnabled = true;

						if ((this.Parent.Parent as MainPage).Master != null)
						{
							(this.Parent.Parent as MainPage).Master.IsEnabled = true;
						}
					}
				});

				if (NetworkTools.CheckInternetConnection())
				{
					client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordSearchPage EmailButton_Clicked", 811);
				}
			}
		}

        /// <summary>
        /// Sends a request to the server for the records matching the given input
        /// </summary>
        /// <param name="companyName">Company name</param>
        /// <param name="uiDeviceId">Phone UUID</param>
        /// <param name="email">Email</param>
        /// <param name="dateFrom">Beginning date for data search</param>
        /// <param name="dateTo">End date for data search</param>
        /// <param name="latitude">Latitude for data search</param>
        /// <param name="longitude">Longitude for data search</param>
        /// <param name="radius">Radius in miles for data search</param>
        /// <param name="searchEmail">Email for data search</param>
        /// <param name="toleranceException">Whether or not to check incongruent tolerance records or not</param>
        /// <param name="notes">Notes for data search</param>
        private async Task SendRecordsRequest(string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes)
        {
            // Hides the form behind the spinner and disables MainPage and its Master before the
            // call. The UI comes back as soon as the server answers, and every path out of this
            // method clears sentRequest, including the early returns.
            Device.BeginInvokeOnMainThread(() => {

                this.ParentStack.IsVisible = false;

                this.ActivityIndicatorStack.IsVisible = true;

                if (this.Parent.Parent is MainPage)
                {
                    (this.Parent.Parent as MainPage).IsEnabled = false;

                    if ((this.Parent.Parent as MainPage).Master != null)
                    {
                        (this.Parent.Parent as MainPage).Master.IsEnabled = false;
                    }
                }
            });

            this.sentRequest = true;


            DependencyService.Get<IAppHandler>().CheckUrl("comgoogleearth://");

            // The records come back as text in output.Message, which is written out as a .kml file
            // below.
            BooleanMessage output = await client.DotNetSagTensionRecord.QueryRecordsReturnStringAsync(companyName, uiDeviceId, email, dateFrom, dateTo, latitude, longitude, radius, searchEmail, toleranceException, notes);

            Device.BeginInvokeOnMainThread(() => {

                this.ParentStack.IsVisible = true;

                this.ActivityIndicatorStack.IsVisible = false;

                if (this.Parent.Parent is MainPage)
                {
                    (this.Parent.Parent as MainPage).IsEnabled = true;

                    if ((this.Parent.Parent as MainPage).Master != null)
                    {
                        (this.Parent.Parent as MainPage).Master.IsEnabled = true;
                    }
                }
            });

            // On failure the alert is queued, and execution falls through to the final reset of
            // sentRequest.
            if (output == null || output.Success == false)
            {
                Device.BeginInvokeOnMainThread(async () => {

                    await DisplayAlert("Error", "Request failed. Please try again.", "OK");
                });
            }
            else
            {
                // On Android the prefix is empty, so Path.Combine yields just
                // "RalreLiaRecords.kml" and SaveTextInDownloads decides the folder; on other
                // platforms the file goes under FilePath.Path.
                string specialPath = FilePath.Path;
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    specialPath = "";
                }

                string kmlStr = output.Message;

                // A reply containing "no records" in any letter case counts as an empty result. It
                // is shown to the user as it came back instead of being saved.
                if (kmlStr.ToLower().Contains("no records"))
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        await DisplayAlert("No Records Found", output.Message, "OK");
                    });
                    this.sentRequest = false;
                    return;
                }

                // Storage permission is checked and requested once if missing. The request's
                // answer replaces the status only when it has an entry for Storage, and anything
                // other than Granted stops before the file is written.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }

                if (status != PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        await DisplayAlert("Error", "Please enable storage services for RalreLia in order to open the records found.", "OK");
                    });
            
                    this.sentRequest = false;
                    return;
                }

                // Every search uses this same file name.
                var filePath = Path.Combine(specialPath, "RalreLiaRecords.kml");
                
                DependencyService.Get<ISaveAndLoad>().SaveTextInDownloads(filePath, kmlStr);

                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    // On iOS the launch path is looked up again through GetFilePath instead of
                    // reusing the combined path, then handed to LaunchApp with the same URL scheme
                    // checked in QueryButton_Clicked.
                    filePath = DependencyService.Get<ISaveAndLoad>().GetFilePath("RalreLiaRecords.kml");
                    await DependencyService.Get<IAppHandler>().LaunchApp("comgoogleearth://", filePath);
                }
                else if (Device.RuntimePlatform.Equals("Android"))
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        await DisplayAlert("Records Downloaded", "A file containing the records found in the search has been saved in Downloads under the name 'RalreLiaRecords.kml'. Please import the file in Google Earth.", "OK");
                    });

                    Device.OpenUri(new Uri("kml://"));
                }
                else
                {
                    // KML file will not open using UWP
                    Device.BeginInvokeOnMainThread(async () => {

                        await DisplayAlert("Records Downloaded", "A kml file containing the records found in the search has been created. Please import the file in Google Earth using a preferred Internet browser.", "OK");
                    });

                    await DependencyService.Get<IAppHandler>().LaunchApp("file:///", filePath);
                }

            }

            // Reached after the failure alert and after a successful save and launch; the early
            // returns above clear the flag themselves.
            this.sentRequest = false;
        }

        /// <summary>
        /// Used to save the date, location, user email, tolerance flag, and notes values to check last used values so the next time this page is used, the user can auto-populate all the fields with the same info
        /// </summary>
        private void SaveChangesToSettings()
        {
            // Writes each switch state with its field values under the keys
            // RecordSearchPage_Appearing reads back.
            Helpers.Settings.UsedDateRangeSettings = this.DateRangeSwitch.IsToggled;
            // Both dates are stored as "MM-dd-yyyy" with hyphens, whether the date filter is on or
            // off.
            Helpers.Settings.LastUsedDateFromSettings = this.StartDatePicker.Date.ToString("MM-dd-yyyy");
            Helpers.Settings.LastUsedDateToSettings = this.EndDatePicker.Date.ToString("MM-dd-yyyy");

            Helpers.Settings.UsedLocationSettings = this.LocationSwitch.IsToggled;
            double lat;
            // Numeric fields are stored only when they parse, so empty or unparsable text leaves
            // the last stored value in Settings.
            if (double.TryParse(this.LatitudeEntry.Text, out lat))
            {
                Helpers.Settings.LastUsedLatitudeSettings = lat;
            }
            double lon;
            if (double.TryParse(this.LongitudeEntry.Text, out lon))
            {
                Helpers.Settings.LastUsedLongitudeSettings = lon;
            }
            double tempRad;
            if (double.TryParse(RadiusEntry.Text, out tempRad))
            {
                Helpers.Settings.LastUsedRadiusSettings = tempRad;
            }

            Helpers.Settings.UsedUserEmailSettings = this.UserEmailSwitch.IsToggled;
            // Email and notes text are stored as they are, even when empty and even when their
            // switches are off.
            Helpers.Settings.LastUsedUserEmailSettings = this.UserEmailEntry.Text;

            Helpers.Settings.UsedToleranceLimitSettings = this.ToleranceSwitch.IsToggled;

            Helpers.Settings.UsedNotesSettings = this.NotesSwitch.IsToggled;
            Helpers.Settings.LastUsedNotesSettings = this.NotesEntry.Text;
        }
    }

}
