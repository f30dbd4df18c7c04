/*
 * Code-behind for a settings screen. It loads stored preferences into entries and switches, and
 * writes edits back to the static Settings store as the user types or leaves a field. It also runs
 * two long server-dependent actions: signing out, and refreshing the local conductor and
 * sag-tension tables. Both actions hide the scrolling form, show a progress view, and disable the
 * enclosing MainPage and its Master, re-enabling them on each finish path including their catch
 * blocks. InitializeSettings runs at construction and again after a refresh, keeping the
 * ruling-span switch and the paired standards switches in line with stored units and standards.
 * Most handlers catch exceptions and report them through the page's client only when a connection
 * is detected.
 */
using System;
using System.Threading.Tasks;
using Plugin.Connectivity;
using RalreLia.Models;
using RalreLia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreLia.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard for UpdateLocalButton_Clicked. It is set before any awaited work and
        /// cleared on every return path and in the catch, so a second tap during a refresh exits at
        /// once instead of starting a parallel delete and download.
        /// </summary>
        private bool updateLocalReq = false;

        /// <summary>
        /// One service client per page instance. It is used for error reporting, license checks and
        /// check-in, record upload, and reading the database units from the server config table.
        /// </summary>
        private DotNetQuickStart client = new DotNetQuickStart();

        /// <summary>
        /// Builds the controls, then copies each stored value into its control before
        /// InitializeSettings runs. InitializeSettings can then override the ruling-span switch
        /// when the stored units end in Standard. Assigning Text and IsToggled here can raise the
        /// handlers wired up by InitializeComponent, which write the same values back to Settings.
        /// </summary>
        public SettingsPage()
        {
            try
            {
                InitializeComponent();

                // These assignments must follow InitializeComponent, because the named controls do
                // not exist before it runs.
                AutoConversionThresholdEntry.Text = Settings.AutoConversionInchesSettings.ToString();
                SagTensionDecimalPlacesEntry.Text = Settings.SagTensionDecimalPlacesSettings.ToString();
                AllowCustomRulingSpansSwitch.IsToggled = Settings.CustomRulingSpansSettings;
                ReturnWavesEntry.Text = Settings.ReturnWavesSettings.ToString();
                CompanyValueLabel.Text = Settings.CompanyNameSettings;
                EmailUserLabel.Text = Settings.EmailSettings;

                // Runs after the entries are filled, so its forced values for the ruling-span
                // switch and the standards switches win over the values copied above.
                InitializeSettings();

                // if connected to internet and the user should not have the option to change password...
                if (CrossConnectivity.Current.IsConnected && !Settings.ChangePasswordSettings)
                {
                    // The grid and its separator line are hidden together so no empty divider is
                    // left behind. With no connection the option stays visible whatever the
                    // setting says.
                    ChangePasswordGrid.IsVisible = false;
                    ChangePasswordBoxView.IsVisible = false;
                }
            }
            catch (Exception exc)
            {
                // The same reporting pattern repeats in every catch below. The error is sent only
                // when a connection check passes; otherwise it is dropped and the page keeps
                // whatever state it reached before the failure.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage Constructor");
                }
            }
        }

        // set visual elements appropriately based on screen size
        private void SettingsPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Sizing is skipped until the app has recorded a positive screen height, so early
                // size events leave the XAML defaults in place.
                if (App.DisplayScreenHeight > 0)
                {
                    // division factors for setting visual elements are based on height because when the phone/tablet is in portrait mode, height is > width.
                    double spacingVal = Height / 30;
                    if (spacingVal < 15)
                    {
                        spacingVal = 15;
                    }
                    else if (spacingVal > 40)
                    {
                        spacingVal = 40;
                    }

                    // The same spacing value drives the stack gaps, its padding on all four sides,
                    // the results grid row gap and the progress view, so the screen scales evenly.
                    SettingsStack.Spacing = spacingVal;
                    SettingsStack.Padding = new Thickness(spacingVal);

                    // Font size is the page height divided by 40, clamped to 15..30. For example,
                    // a height of 600 gives 15, 800 gives 20, and 1500 gives 37.5 which is capped
                    // at 30.
                    double fontSizeVal = Height / 40;
                    if (fontSizeVal < 15)
                    {
                        fontSizeVal = 15;
                    }
                    else if (fontSizeVal > 30)
                    {
                        fontSizeVal = 30;
                    }

                    UnitsTitleLabel.FontSize = fontSizeVal;
                    UnitsLabel.FontSize = fontSizeVal;

                    // Row spacing of the results grid tracks the stack spacing rather than the
                    // font size.
                    ResultsGrid.RowSpacing = spacingVal;

                    AutoConversionLabel.FontSize = fontSizeVal;
                    AutoConversionThresholdEntry.FontSize = fontSizeVal;
                    ThresholdUnitsLabel.FontSize = fontSizeVal;
                    HelpButton.FontSize = fontSizeVal;

                    SagTensionDecimalPlacesLabel.FontSize = fontSizeVal;
                    SagTensionDecimalPlacesEntry.FontSize = fontSizeVal;
                    HelpButtonSagTensionDecimalPlaces.FontSize = fontSizeVal;

                    ReturnWavesLabel.FontSize = fontSizeVal;
                    ReturnWavesEntry.FontSize = fontSizeVal;
                    ReturnWavesHelpButton.FontSize = fontSizeVal;

                    CustomRulingSpanLabel.FontSize = fontSizeVal;
                    HelpRulingSpansButton.FontSize = fontSizeVal;

                    ChangePasswordButton.FontSize = fontSizeVal;
                    UpdateRecordsButton.FontSize = fontSizeVal;
                    ResetSettingsButton.FontSize = fontSizeVal;
                    DeleteRecordsButton.FontSize = fontSizeVal;
                    SignOutButton.FontSize = fontSizeVal;

                    EmailLabel.FontSize = fontSizeVal;
                    EmailUserLabel.FontSize = fontSizeVal;
                    CompanyLabel.FontSize = fontSizeVal;
                    CompanyValueLabel.FontSize = fontSizeVal;

                    NESCStandardLabel.FontSize = fontSizeVal;
                    GO95StandardLabel.FontSize = fontSizeVal;

                    // The progress view is sized here too, so it matches the form it replaces
                    // while a refresh runs.
                    ProgressStack.Padding = new Thickness(spacingVal);
                    ProgressStack.Spacing = spacingVal;
                    UpdateLabel.FontSize = fontSizeVal;
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage SizeChanged");
                }
            }
        }

        // disable the Back button if we are updating a datafile or changing settings
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press. Navigation is blocked while either
            // the refresh progress view or the sign-out activity indicator is showing, and allowed
            // otherwise.
            if (ProgressStack.IsVisible || MyActivityIndicator.IsVisible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private async void DeleteRecordsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The delete runs only when the user picks Yes; No returns without touching the
                // database.
                bool answer = await DisplayAlert("Delete Records", "Are you sure you want to delete locally stored Sag & Tension records?", "Yes", "No");
                if (answer)
                {
                    DatabaseCommands databaseConnection = new DatabaseCommands();
                    // Removes every row of the local SagTensionRecord table, with no filter.
                    // Records not yet uploaded are lost.
                    databaseConnection.ExecuteSqlStatementOnSagTensionRecord("Delete From SagTensionRecord");

                    // The confirmation is queued on the main thread. If the delete throws, it is
                    // never shown and the catch reports the error instead.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Delete Records", "Locally stored Sag Tension records have been deleted!", "OK");
                    });
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage DeleteRecordsButton_Clicked");
                }
            }
        }

        /// <summary>
        /// Sign-out sequence: check the connection, lock the UI, check the license, and optionally
        /// confirm with the user. Then, on a worker thread, check the license in and try to upload
        /// stored records before clearing them. Finally reset settings, unlock the UI, and replace
        /// the app's main page with the sign-in page. Without a connection nothing is changed and
        /// only an alert is shown.
        /// </summary>
        private async void SignOutButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // try to connect to the Stringer database - If no connection is found, do not allow them to sign out.
                if (await NetworkTools.CheckInternetStrength(timeoutMilliseconds: 5000))
                {
                    // The enclosing MainPage and its Master are disabled only when this page's
                    // grandparent is a MainPage; in any other hosting only this page's own views
                    // change.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsScroll.IsVisible = false;
                        // activity indicator comes to view while being updated
                        MyActivityIndicator.IsVisible = true;
                        // disable the interface while updating in background
                        if (this.Parent.Parent is MainPage)
                        {
                            ((MainPage)this.Parent.Parent).IsEnabled = false;
                            if (((MainPage)this.Parent.Parent).Master != null)
                            {
                                ((MainPage)this.Parent.Parent).Master.IsEnabled = false;
                            }
                        }
                    });

                    // The company name and device ID are read into locals before the background
                    // call, and the result is handed back through a captured local that is read
                    // after the await.
                    string companyName = Settings.CompanyNameSettings;
                    string UIDeviceID = App.UUID;
                    // check if the employee has a license on the Stringer database prior to signing out
                    bool checkIfEmployeeHasLicense = false;
                    await Task.Run(async () =>
                    {
                        checkIfEmployeeHasLicense = DotNetEmployeesExtension.CheckIfEmployeeHasLicense(client.DotNetEmployees, companyName, Settings.EmailSettings, UIDeviceID);
                    });

                    // The Yes/No prompt is shown only when a license is found. Without one, the
                    // code goes straight to check-in, upload and reset with no confirmation.
                    if (checkIfEmployeeHasLicense)
                    {
                        bool answer = await DisplayAlert("Sign Out", "Are you sure you want to sign out?", "Yes", "No");
                        // if the employee decides not to sign out...
                        if (!answer)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SettingsScroll.IsVisible = true;
                                // hide the activity indicator
                                MyActivityIndicator.IsVisible = false;
                                // enable the interface again
                                if (this.Parent.Parent is MainPage)
                                {
                                    ((MainPage)this.Parent.Parent).IsEnabled = true;
                                    if (((MainPage)this.Parent.Parent).Master != null)
                                    {
                                        ((MainPage)this.Parent.Parent).Master.IsEnabled = true;
                                    }
                                }
                            });

                            // Cancelling restores the form and re-enables the shell before
                            // returning, so nothing on the server or device has been changed at
                            // this point.
                            return;
                        }
                    }

                    // check in the license with the Stringer database and delete it from the user's device
                    await Task.Run(async () =>
                    {
                        // Check-in and the record upload run off the main thread. Local records
                        // are cleared only after one of the two upload calls reports success, so
                        // failed uploads leave them on the device.
                        client.DotNetLicenses.CheckInLicense(Settings.CompanyNameSettings, App.UUID);

                        // attempt to send any stored Sag & Tension records before signing out of the session
                        DatabaseCommands databaseConnection = new DatabaseCommands();
                        // store Sag & Tension records in a list
                        System.Collections.Generic.IList<SagTensionRecord> myRecords = SagTensionRecord.GetSagTenRecordList(databaseConnection);
                        // send stored Sag & Tension records by age - from oldest to newest 
                        bool recordsUploaded = SagTensionRecord.SendStoredRecords(myRecords, client, 3);
                        // If the first call, with a third argument of 3, returns false, the same
                        // list is sent again with 1. Only a true result from either call leads to
                        // clearing the table.
                        if (!recordsUploaded)
                        {
                            recordsUploaded = SagTensionRecord.SendStoredRecords(myRecords, client, 1);
                        }
                        // if at least some records have been uploaded to Stringer
                        if (recordsUploaded)
                        {
                            // delete all locally stored records
                            databaseConnection.ClearSagTensionRecords();
                        }
                    });

                    // Local settings are reset only after the background work has completed, so
                    // the upload and check-in above still read the signed-in company and email.
                    CalculatePage.ResetSettingsToDefault();

                    // The UI is unlocked before the root page is swapped. Both actions are queued
                    // on the main thread and run in the order queued.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsScroll.IsVisible = true;
                        // hide the activity indicator
                        MyActivityIndicator.IsVisible = false;
                        // enable the interface again
                        if (this.Parent.Parent is MainPage)
                        {
                            ((MainPage)this.Parent.Parent).IsEnabled = true;
                            if (((MainPage)this.Parent.Parent).Master != null)
                            {
                                ((MainPage)this.Parent.Parent).Master.IsEnabled = true;
                            }
                        }
                    });

                    // Replacing Application.Current.MainPage discards this page and its navigation
                    // stack, so no further handler here runs for the old session.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new SignInPage();
                    });
                }

                else // if we cannot connect to the server
                {
                    // In this branch the UI was never disabled, so only the alert is needed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "No Internet connection found! Please connect to the Internet and try again!", "OK");
                    });
                }
            }
            catch (Exception exc)
            {
                // The catch restores the form, hides the indicator and re-enables the shell. A
                // failure at any step still leaves the page usable, though work already done, such
                // as check-in, is not undone.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage SignOutButton_Clicked");
                }

                // activate user interface
                Device.BeginInvokeOnMainThread(() =>
                {
                    SettingsScroll.IsVisible = true;
                    // hide the activity indicator
                    MyActivityIndicator.IsVisible = false;
                    // enable the interface again
                    if (this.Parent.Parent is MainPage)
                    {
                        ((MainPage)this.Parent.Parent).IsEnabled = true;
                        if (((MainPage)this.Parent.Parent).Master != null)
                        {
                            ((MainPage)this.Parent.Parent).Master.IsEnabled = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Caps the entry at 4 characters: typing a fifth digit restores the previous text, so
        /// "1234" then "12345" stays "1234". Valid non-negative text is saved at once. A blank or
        /// negative value is left in the box without being saved until the Unfocused handler
        /// repairs it.
        /// </summary>
        private void AutoConversionThreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null && e.NewTextValue.Length > 4)
                {
                    AutoConversionThresholdEntry.Text = e.OldTextValue;
                }

                int resultVal = 0;

                // The precision entry is adjusted around the save depending on the old and new
                // threshold. From a stored 0 to 6, it is set to "0" first. From 120 to 0, it is
                // set to "2" after the save. Each change to that entry runs its own TextChanged
                // handler, which saves the precision.
                if (int.TryParse(AutoConversionThresholdEntry.Text, out resultVal) && int.Parse(AutoConversionThresholdEntry.Text) > -1)
                {
                    // if auto-conversion threshold is zero...
                    if (Settings.AutoConversionInchesSettings == 0)
                    {
                        // sag precision must be 0
                        SagTensionDecimalPlacesEntry.Text = "0";
                    }
                    // The text has already passed TryParse, so the conversion cannot fail here.
                    Settings.AutoConversionInchesSettings = Convert.ToInt32(AutoConversionThresholdEntry.Text);

                    // if the auto-conversion threshold has been set back to zero...
                    if (Settings.AutoConversionInchesSettings == 0)
                    {
                        // make the sag precision 2 again
                        SagTensionDecimalPlacesEntry.Text = "2";
                    }
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage AutoConversionThreshold_TextChanged");
                }
            }
        }

        /// <summary>
        /// On leaving the field, blank, non-numeric or negative text is replaced with the stored
        /// threshold. The text is then saved again with the same zero-threshold rules as the
        /// TextChanged handler, so the stored and shown values agree.
        /// </summary>
        private void AutoConversionInches_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                int resultVal = 0;

                // if the user makes the entry blank or there is a negative number in the box...
                if (!int.TryParse(AutoConversionThresholdEntry.Text, out resultVal) || int.Parse(AutoConversionThresholdEntry.Text) < 0)
                {
                    // make the entry what it was before editing
                    AutoConversionThresholdEntry.Text = Settings.AutoConversionInchesSettings.ToString();
                }

                // if auto-conversion threshold is zero...
                if (Settings.AutoConversionInchesSettings == 0)
                {
                    // sag precision must be 0
                    SagTensionDecimalPlacesEntry.Text = "0";
                }
                // Parses the repaired text. After the restore above it holds either the user's
                // valid number or the stored value.
                Settings.AutoConversionInchesSettings = int.Parse(AutoConversionThresholdEntry.Text);

                // if the auto-conversion threshold has been set back to zero...
                if (Settings.AutoConversionInchesSettings == 0)
                {
                    // make the sag precision 2 again
                    SagTensionDecimalPlacesEntry.Text = "2";
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage AutoConversionInches_Unfocused");
                }
            }
        }

        /// <summary>
        /// Limits precision to one character and to values 0..2. Typing "5" becomes "2", and any
        /// value becomes "2" while the threshold entry reads exactly "0". The adjusted value is
        /// then saved to Settings.
        /// </summary>
        private void SagTensionDecimalPlacesEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null && e.NewTextValue.Length > 1)
                {
                    SagTensionDecimalPlacesEntry.Text = e.OldTextValue;
                }

                int resultVal = 0;

                // Blank or negative text is not saved here; the Unfocused handler restores it when
                // the field loses focus.
                if (int.TryParse(SagTensionDecimalPlacesEntry.Text, out resultVal) && int.Parse(SagTensionDecimalPlacesEntry.Text) > -1)
                {
                    if (int.Parse(SagTensionDecimalPlacesEntry.Text) > 2 || AutoConversionThresholdEntry.Text.Equals("0"))
                    {
                        SagTensionDecimalPlacesEntry.Text = "2";
                    }
                    Settings.SagTensionDecimalPlacesSettings = Convert.ToInt32(SagTensionDecimalPlacesEntry.Text);
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage SagTensionDecimalPlacesEntry_TextChanged");
                }
            }
        }

        /// <summary>
        /// On leaving the field, invalid text is repaired before saving. &amp;&amp; binds tighter
        /// than ||. Inside this branch the text is blank, non-numeric or negative, so the left side
        /// is false and the choice rests on the threshold entry. If it reads "0" the precision
        /// becomes "2"; otherwise the stored precision is restored.
        /// </summary>
        private void SagTensionDecimalPlacesEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                int resultVal = 0;

                // if the user makes the entry blank or there is a negative number in the box...
                if (!int.TryParse(SagTensionDecimalPlacesEntry.Text, out resultVal) || int.Parse(SagTensionDecimalPlacesEntry.Text) < 0)
                {
                    if (int.TryParse(SagTensionDecimalPlacesEntry.Text, out resultVal) && int.Parse(SagTensionDecimalPlacesEntry.Text) > 2 || AutoConversionThresholdEntry.Text.Equals("0"))
                    {
                        SagTensionDecimalPlacesEntry.Text = "2";
                    }
                    else
                    {
                        // make the entry what it was before editing
                        SagTensionDecimalPlacesEntry.Text = Settings.SagTensionDecimalPlacesSettings.ToString();
                    }
                }
                // Saves whatever the entry now holds: the user's valid digit or one of the
                // repaired values above.
                Settings.SagTensionDecimalPlacesSettings = int.Parse(SagTensionDecimalPlacesEntry.Text);
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage SagTensionDecimalPlacesEntry_Unfocused");
                }
            }
        }

        private void HelpButtonSagTensionDecimalPlaces_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The alert quotes the live entry text, so it reflects the value currently shown,
                // including one not yet saved.
                DisplayAlert("Sag Precision", "Sag results will be carried out to " + SagTensionDecimalPlacesEntry.Text + " decimal places.", "OK");
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage HelpButtonSagTensionDecimalPlaces_Clicked");
                }
            }
        }

        private void HelpButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Explains the threshold's effect on sag display; the zero-threshold case matches
                // the precision rules applied in the entry handlers above.
                DisplayAlert("Auto-Conversion", "The Auto-Conversion threshold determines at what sag value the display format is changed from \"in\" to \"ft-in\". Setting the Auto-Conversion threshold to 0 will change the display format to \"ft\" with 2 decimal places.", "OK");
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage HelpButton_Clicked");
                }
            }
        }

        private void HelpRulingSpansButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Describes the ruling-span switch whose value CustomRulingSpanSwitch_Toggled
                // stores in Settings.
                DisplayAlert("Interpolation between Published Ruling Spans", "When disabled, users can only select ruling spans from the published list. When enabled, users can manually " +
                   "enter ruling spans within the valid range for the conductor. The sag and tension results for manually entered ruling spans is derived by linear " +
                   "interpolation between published ruling spans.", "OK");
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage HelpRulingSpansButton_Clicked");
                }
            }
        }

        private void ChangePasswordButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Wraps the password page in its own NavigationPage so the modal gets a navigation
                // bar; it is pushed on top of this page.
                Navigation.PushModalAsync(new NavigationPage(new ChangePasswordPage()));
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage ChangePasswordButton_Clicked");
                }
            }
        }

        /// <summary>
        /// Refreshes the local conductor and sag-tension tables from the server. It requires a
        /// connection and a license; without a license it signs the user out. Inside one
        /// transaction it deletes the rows with positive references, downloads replacements on a
        /// worker thread, and commits. It then refreshes the stored units, the ruling-span setting
        /// and the check-in date, and re-runs InitializeSettings.
        /// </summary>
        private async void UpdateLocalButton_Clicked(object sender, System.EventArgs e)
        {
            bool recordsUpdated;
            string updatedDatabaseUnits;
            // Declared outside the try so the catch can roll back. It stays null when the failure
            // happens before the transaction starts, and then no rollback is attempted.
            DatabaseCommands databaseConnection = null;
            try
            {
                // if an update has already been started - quit execution
                if (updateLocalReq)
                {
                    // A refresh is already in progress, so this tap exits without any alert.
                    return;
                }

                updateLocalReq = true;

                // The connection test allows up to 5000 ms. On failure the guard is cleared and
                // nothing is deleted.
                if (!await NetworkTools.CheckInternetStrength(timeoutMilliseconds: 5000))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "You must be connected to the Internet in order to update the local database!", "OK");
                    });

                    // update process is finished - allow for future calls to be made
                    updateLocalReq = false;
                    return;
                }

                // check local records for license and device ID match with the Stringer database
                bool licenseExists = DotNetEmployeesExtension.CheckIfEmployeeHasLicense(client.DotNetEmployees, Settings.CompanyNameSettings, Settings.EmailSettings, App.UUID);
                // Without a license, local settings are reset and the app is returned to the
                // sign-in page instead of refreshing.
                if (!licenseExists)
                {
                    // Clear all local settings
                    CalculatePage.ResetSettingsToDefault();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Notice", "You have been signed out. Please try to sign back in.", "OK");
                        // Runs in the same main-thread action as the alert, right after it is
                        // queued, so the sign-in page replaces this page.
                        Application.Current.MainPage = new SignInPage();
                    });

                    // update process is finished - allow for future calls to be made
                    updateLocalReq = false;
                    return;
                }

                // disable user interface while updating local database in the background
                Device.BeginInvokeOnMainThread(() =>
                {
                    SettingsScroll.IsVisible = false;
                    ProgressStack.IsVisible = true;
                    // disable the interface while updating in background
                    if (this.Parent.Parent is MainPage)
                    {
                        ((MainPage)this.Parent.Parent).IsEnabled = false;
                        if (((MainPage)this.Parent.Parent).Master != null)
                        {
                            ((MainPage)this.Parent.Parent).Master.IsEnabled = false;
                        }
                    }
                });

                // delete all locally stored conductor and sag and tension records so that we can download all new records from the Stringer database
                databaseConnection = new DatabaseCommands();
                // Only rows whose Reference or ConductorReference is above 0 are removed; rows at
                // 0 or below stay on the device. The delete and the download are one transaction,
                // so a failed download rolls the tables back.
                databaseConnection.BeginTransaction();
                databaseConnection.ExecuteSqlStatementOnConductor("Delete From Conductor Where Reference > 0");
                databaseConnection.ExecuteSqlStatementOnSagTension("Delete From Sag_Tension Where ConductorReference > 0");

                // reset database hash bytes to be empty - to allow for full download if unsuccessful
                Settings.ConductorHashByteSettings = "";
                Settings.SagTensionHashByteSettings = "";

                // The download runs on a worker thread and reports progress through
                // UpdateProgressBar. Its result only selects the alert wording below. Commit runs
                // only if it returns without throwing; otherwise the catch rolls back.
                recordsUpdated = await Task.Run(async () =>
                {
                    return await databaseConnection.UpdateLocalDatabase(UpdateProgressBar);
                });
                databaseConnection.Commit();
                // Units are fetched from the server config table after the commit, and the stored
                // value is written only when it differs.
                updatedDatabaseUnits = DotNetConfigTableExtension.GetDatabaseUnits(client.DotNetConfigTable, Settings.CompanyNameSettings, App.UUID);

                if (!Settings.DatabaseUnitsSettings.Equals(updatedDatabaseUnits))
                {
                    Settings.DatabaseUnitsSettings = updatedDatabaseUnits;
                }

                // if the new database units are standard - do not allow custom ruling span entry
                if (Settings.DatabaseUnitsSettings.Split('|')[Settings.DatabaseUnitsSettings.Split('|').Length - 1].Equals("Standard"))
                {
                    // The last '|' segment is compared. A value with no '|' is compared whole, so
                    // "Standard" and anything ending in "|Standard" both turn custom ruling spans
                    // off.
                    Settings.CustomRulingSpansSettings = false;
                }
                
                // The bool from UpdateLocalDatabase picks between the "has been updated" and "is
                // up to date" messages. Both are awaited, so the UI stays locked until the user
                // dismisses the alert.
                if (recordsUpdated)
                {
                    await DisplayAlert("Updated", "Local database has been updated!", "OK");
                }
                else
                {
                    await DisplayAlert("Updated", "Local database is up to date!", "OK");
                }

                DateTime todayDate = DateTime.Now;
                todayDate = todayDate.Date;
                // Stores today's local date as month/day/year text; the time of day is dropped.
                Settings.DateOfCheckInSettings = todayDate.ToString("MM/dd/yyyy");

                // enable user interface once the update is finished
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Restores the form and unlocks the shell. This is queued before
                    // InitializeSettings re-syncs the switches.
                    ProgressStack.IsVisible = false;
                    SettingsScroll.IsVisible = true;
                    // enable the interface again
                    if (this.Parent.Parent is MainPage)
                    {
                        ((MainPage)this.Parent.Parent).IsEnabled = true;
                        if (((MainPage)this.Parent.Parent).Master != null)
                        {
                            ((MainPage)this.Parent.Parent).Master.IsEnabled = true;
                        }
                    }
                });

                // Re-applies the unit and standards rules, since the refresh may have changed the
                // stored units and the standards data read by CheckStandards.
                InitializeSettings();

                // update process is finished - allow for future calls to be made
                updateLocalReq = false;
            }
            catch (Exception exc)
            {
                // update process has failed - allow for future calls to be made
                updateLocalReq = false;
                // Undoes the delete and any partial download when a transaction was opened. The
                // catch then reports the error and unlocks the UI, the same way the success path
                // does.
                databaseConnection?.Rollback();

                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage UpdateLocalButton_Clicked");
                }

                // enable user interface again
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProgressStack.IsVisible = false;
                    SettingsScroll.IsVisible = true;
                    // enable the interface again
                    if (this.Parent.Parent is MainPage)
                    {
                        ((MainPage)this.Parent.Parent).IsEnabled = true;
                        if (((MainPage)this.Parent.Parent).Master != null)
                        {
                            ((MainPage)this.Parent.Parent).Master.IsEnabled = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Resets values by setting control text, so each entry's TextChanged handler saves the
        /// value. A control already showing the same text raises no change event and writes
        /// nothing. The threshold is set before the precision so the precision handler sees "120"
        /// rather than "0" and keeps "0".
        /// </summary>
        private void ResetSettingsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                AutoConversionThresholdEntry.Text = "120";
                SagTensionDecimalPlacesEntry.Text = "0";
                ReturnWavesEntry.Text = "0";
                // Contains matches "Custom" anywhere in the units string, unlike
                // InitializeSettings, which compares only the last '|' segment with "Standard".
                if (Settings.DatabaseUnitsSettings.Contains("Custom"))
                {
                    AllowCustomRulingSpansSwitch.IsToggled = true;
                }
                else
                {
                    AllowCustomRulingSpansSwitch.IsToggled = false;
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage ResetSettingsButton_Clicked");
                }
            }
        }

        // change custom ruling span settings
        private void CustomRulingSpanSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // Reads the switch rather than the event args; both reflect the new state inside
                // this handler.
                Settings.CustomRulingSpansSettings = AllowCustomRulingSpansSwitch.IsToggled;
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage CustomRulingSpanSwitch_Toggled");
                }
            }
        }

        private void BackArrowNav_Activated(object sender, EventArgs e)
        {
            try
            {
                // Closes this page when it was shown modally.
                Navigation.PopModalAsync();
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage BackArrowNav_Activated");
                }
            }
        }

        private void ReturnWavesEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Caps the entry at 2 characters, giving 0..99: typing "100" restores "10". Only
                // valid non-negative text is saved at once.
                if (e.NewTextValue != null && e.NewTextValue.Length > 2)
                {
                    ReturnWavesEntry.Text = e.OldTextValue;
                }

                int resultVal = 0;

                if (int.TryParse(ReturnWavesEntry.Text, out resultVal) && int.Parse(ReturnWavesEntry.Text) > -1)
                {
                    Settings.ReturnWavesSettings = Convert.ToInt32(ReturnWavesEntry.Text);
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage ReturnWavesEntry_TextChanged");
                }
            }
        }

        /// <summary>
        /// On leaving the field, blank, non-numeric or negative text is replaced with the stored
        /// count, and the resulting text is saved.
        /// </summary>
        private void ReturnWavesEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                int resultVal = 0;

                // if the user makes the entry blank or there is a negative number in the box...
                if (!int.TryParse(ReturnWavesEntry.Text, out resultVal) || int.Parse(ReturnWavesEntry.Text) < 0)
                {
                    // make the entry what it was before editing
                    ReturnWavesEntry.Text = Settings.ReturnWavesSettings.ToString();
                }

                Settings.ReturnWavesSettings = int.Parse(ReturnWavesEntry.Text);
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage ReturnWavesEntry_Unfocused");
                }
            }
        }

        private void ReturnWavesHelpButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The text says 0 turns the method off, which is why the entry handlers accept 0
                // as a valid count.
                DisplayAlert("Return Wave Method", "Enter the number of return waves for the time measurement. The conductor wave propagation time corresponding to the target span sag " +
                   "will be displayed on the Sag & Tension Form. A return wave value of 0 turns off the return wave method.", "OK");
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage ReturnWavesHelpButton_Clicked");
                }
            }
        }

        /// <summary>
        /// Keeps exactly one of the two standards switches on. Turning NESC on stores code 0 and
        /// turns GO95 off, whose own handler then finds NESC already on. Turning NESC off turns
        /// GO95 on, whose handler stores 1. When GO95 is disabled, NESC is forced back on and no
        /// code changes.
        /// </summary>
        private void NESCSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                if (GO95Switch.IsEnabled)
                {
                    if (NESCSwitch.IsToggled)
                    {
                        Settings.StandardsCodeSettings = 0;
                        GO95Switch.IsToggled = false;
                    }
                    else 
                    {
                        GO95Switch.IsToggled = true;
                    }
                }
                else
                {
                    NESCSwitch.IsToggled = true;
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage NESCSwitch_Toggled");
                }
            }
        }

        /// <summary>
        /// Mirror of NESCSwitch_Toggled for code 1. Turning GO95 on stores 1 and turns NESC off;
        /// turning it off turns NESC on, which stores 0. When NESC is disabled, GO95 cannot be
        /// switched off.
        /// </summary>
        private void GO95Switch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                if (NESCSwitch.IsEnabled)
                {
                    if (GO95Switch.IsToggled)
                    {
                        Settings.StandardsCodeSettings = 1;
                        NESCSwitch.IsToggled = false;
                    }
                    else
                    {
                        NESCSwitch.IsToggled = true;
                    }
                }
                else
                {
                    GO95Switch.IsToggled = true;
                }
            }
            catch (Exception exc)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, exc.Message, exc.StackTrace, CalculatePage.AppVersion, "SettingsPage GO95Switch_Toggled");
                }
            }
        }

        /// <summary>
        /// Aligns the controls with the stored units and with the two CheckStandards results, for
        /// codes 0 and 1. The standards grid is shown only when both are true. With one true, the
        /// other switch is disabled, the code is forced and the grid is hidden. With neither, the
        /// grid is hidden and the stored code is kept.
        /// </summary>
        private void InitializeSettings()
        {
            // When the last '|' segment of the units is "Standard", custom ruling spans are turned
            // off and the switch is disabled so the user cannot re-enable them.
            if (Settings.DatabaseUnitsSettings.Split('|')[Settings.DatabaseUnitsSettings.Split('|').Length - 1].Equals("Standard"))
            {
                Settings.CustomRulingSpansSettings = false;
                AllowCustomRulingSpansSwitch.IsToggled = false;
                AllowCustomRulingSpansSwitch.IsEnabled = false;
            }

            DatabaseCommands databaseConnection = new DatabaseCommands();
            bool nESCStandard = databaseConnection.CheckStandards(0);
            bool gO95Standard = databaseConnection.CheckStandards(1);

            if (!nESCStandard && !gO95Standard)
            {
                StandardsGrid.IsVisible = false;
                StandardsBoxView.IsVisible = false;
            }
            else if (!nESCStandard)
            {
                // Toggling here can raise the Toggled handlers while both switches are still
                // enabled, and they may write a code. The explicit assignment that follows sets
                // the final value.
                NESCSwitch.IsToggled = false;
                NESCSwitch.IsEnabled = false;
                Settings.StandardsCodeSettings = 1;
                StandardsGrid.IsVisible = false;
                StandardsBoxView.IsVisible = false;
            }
            else if (!gO95Standard)
            {
                GO95Switch.IsToggled = false;
                GO95Switch.IsEnabled = false;
                Settings.StandardsCodeSettings = 0;
                StandardsGrid.IsVisible = false;
                StandardsBoxView.IsVisible = false;
            }
            else if (nESCStandard && gO95Standard)
            {
                // Both switches are re-enabled explicitly, because a previous run of this method
                // may have disabled one before a refresh changed the available standards.
                NESCSwitch.IsEnabled = true;
                GO95Switch.IsEnabled = true;
            }

            // Turns on the switch that matches the stored code. Through its Toggled handler, the
            // other switch is turned off when both are enabled. Any code other than 1 selects
            // NESC.
            if(Settings.StandardsCodeSettings == 1)
            {
                GO95Switch.IsToggled = true;
            }
            else
            {
                NESCSwitch.IsToggled = true;
            }
        }
    }
}
