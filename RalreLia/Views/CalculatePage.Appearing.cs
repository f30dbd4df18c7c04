/*
 * Runs the calculation page's appearing logic and its picker and menu handlers. When the stored
 * check-in date is before today, or either hash setting is empty, and the connection test passes,
 * it checks the user's licence. It then updates the local database through UpdateDatabaseAsync,
 * pulls units, permissions and tolerances from the server and uploads stored records. After that
 * it rebuilds the loading district, sag condition, conductor and ruling span inputs from Settings
 * and restores the last-used values. While work runs, ParentStack is swapped for an overlay stack
 * and the MainPage and its Master are disabled; OnBackButtonPressed also blocks Back while
 * ActivityIndicatorStack or UpdateStack is visible. Errors are sent to the server's error log only
 * when a connection is available; otherwise they are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalreLia.Helpers;
using RalreLia.Models;
using Xamarin.Forms;

namespace RalreLia.Views
{
    public partial class CalculatePage : ContentPage
    {
        /// <summary>
        /// Gives each dynamometer a 1-based Order and returns them in that order. First come those
        /// whose btDevice.Nickname equals a ConductorCategories entry, in category order and then
        /// list order. The rest follow in list order. Example: categories [A, B] and dynamometers
        /// [x (B), y (other), z (A)] give z = 1, x = 2, y = 3. The Order values are written onto
        /// the passed objects themselves.
        /// </summary>
        private List<Dynamometer> OrderDynos(List<Dynamometer> dynamometers)
        {
            var order = 1;
            var orderedDynos = new List<Dynamometer>();
            for (var i = 0; i < ConductorCategories.Length; i++)
            {
                for (var j = 0; j < dynamometers.Count; j++)
                {
                    // The Contains check skips a dynamometer that is already placed, so a category
                    // name listed twice cannot renumber it.
                    if (dynamometers[j].btDevice.Nickname.Equals(ConductorCategories[i]) && !orderedDynos.Contains((dynamometers[j])))
                    {
                        dynamometers[j].Order = order;
                        orderedDynos.Add(dynamometers[j]);
                        order += 1;
                    }
                }
            }

            // Second pass: anything whose nickname matched no category is appended after the
            // matched ones, and numbering carries on.
            for (var i = 0; i < dynamometers.Count; i++)
            {
                if (!orderedDynos.Contains(dynamometers[i]))
                {
                    dynamometers[i].Order = order;
                    orderedDynos.Add(dynamometers[i]);
                    order += 1;
                }
            }

            return orderedDynos;
        }

        /// <summary>
        /// Returns the text after a keyword plus one separator character, or the whole nickname
        /// when no keyword occurs. Example: "Primary A" has "Primary" at index 0, so the substring
        /// starts at 0 + 7 + 1 = 8, giving "A". If several keywords occur, the last one in array
        /// order wins, because the loop does not stop at a match.
        /// </summary>
        private string TrimNickname(string nickname)
        {
            var toReturn = "";
            var matched = false;
            string[] abbreviations = { "Spacer", "Primary", "Secondary", "Service" };
            for (var i = 0; i < abbreviations.Length; i++)
            {
                if (nickname.Contains(abbreviations[i]))
                {
                    toReturn = nickname.Substring(nickname.IndexOf(abbreviations[i]) + abbreviations[i].Length + 1);
                    matched = true;
                }
            }

            return !matched ? nickname : toReturn;
        }

        /// <summary>
        /// Returning true consumes the hardware Back press, so the user cannot leave while the
        /// update or licence-check overlay is showing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (UpdateStack.IsVisible || ActivityIndicatorStack.IsVisible) return true;
            return false;
        }

        /// <summary>
        /// PushModalAsync is not awaited, so the catch only sees exceptions thrown before the
        /// navigation task is returned.
        /// </summary>
        private void SettingsButton_Activated(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new SettingsPage()));
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage SettingsButton_Activated", 950);
            }
        }
        
        /// <summary>
        /// async void handler. Each UI change is queued with BeginInvokeOnMainThread, so the queued
        /// blocks run in the order they are posted here, after the handler yields.
        /// </summary>
        private async void CalculatePage_Appearing(object sender, EventArgs e)
        {
            try
            {
                // With return waves enabled, the installed value row moves one row below the
                // return wave row, e.g. return wave row 5 puts the installed value on row 6.
                // Otherwise the return wave controls are hidden and the installed value takes over
                // their row.
                if (Settings.ReturnWavesSettings > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ReturnWavesLabel.Text = DisplayNumberWithSubscript(Settings.ReturnWavesSettings) + " Return Wave";
                        ReturnWavesLabel.IsVisible = true;
                        ReturnWavesResult.IsVisible = true;
                        InstalledValueLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 1);
                        InstalledValueEntry.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty) + 1);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ReturnWavesLabel.IsVisible = false;
                        ReturnWavesResult.IsVisible = false;
                        InstalledValueLabel.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty));
                        InstalledValueEntry.SetValue(Grid.RowProperty, (int)ReturnWavesLabel.GetValue(Grid.RowProperty));
                    });
                }

                // The record id counter restarts on the first appearing of a new day.
                // DateOfCheckInSettings is only advanced after a successful database update.
                if (DateTime.Now.Date > Convert.ToDateTime(Settings.DateOfCheckInSettings))
                {
                    Settings.HighestRecordIdSettings = 0;
                }

                // The server sync runs at most once per day, unless a hash setting is empty. If
                // the connection test with the 5000 argument fails, the whole block is skipped and
                // the page works from local data.
                if (DateTime.Now.Date > Convert.ToDateTime(Settings.DateOfCheckInSettings) || string.IsNullOrEmpty(Settings.ConductorHashByteSettings) || string.IsNullOrEmpty(Settings.SagTensionHashByteSettings))
                {
                    //Check internet stregth
                    if (await NetworkTools.CheckInternetStrength(5000))
                    {
                        //Clear log file
                        Settings.LogFileSettings = "";

                        //Open activity indicator
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Hides the form, shows the spinner and disables the MainPage and its
                            // Master menu, so nothing can be navigated while the licence is
                            // checked.
                            ParentStack.IsVisible = false;
                            ActivityIndicatorStack.IsVisible = true;
                            if ((MainPage)Parent.Parent != null)
                            {
                                ((MainPage)Parent.Parent).IsEnabled = false;
                                if (((MainPage)Parent.Parent).Master != null)
                                    ((MainPage)Parent.Parent).Master.IsEnabled = false;
                            }
                        });

                        //Check that the employee has license in web-database
                        var checkIfEmployeeHasLicense = false;
                        // Runs the blocking licence web call on a worker thread, so the spinner
                        // stays responsive.
                        await Task.Run(async () =>
                        {
                            checkIfEmployeeHasLicense = client.DotNetEmployees.CheckIfEmployeeHasLicense(Settings.CompanyNameSettings, Settings.EmailSettings, App.UUID);
                        });

                        //If current employee is no longer in database, sign them out
                        if (!checkIfEmployeeHasLicense)
                        {
                            // Sign-out path: settings are reset, the app root is replaced with
                            // SignInPage and the return skips all remaining appearing work. The
                            // overlay is not restored, because this page is discarded.
                            ResetSettingsToDefault();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Notice", "You have been signed out. Please try to sign back in.", "OK");
                                Application.Current.MainPage = new SignInPage();
                            });
                            return;
                        }
                        
                        //Close activity indicator
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Restores the form before the database update, which puts up its own
                            // UpdateStack overlay and progress bar.
                            ParentStack.IsVisible = true;
                            ActivityIndicatorStack.IsVisible = false;
                            if ((MainPage)Parent.Parent != null)
                            {
                                ((MainPage)Parent.Parent).IsEnabled = true;
                                if (((MainPage)Parent.Parent).Master != null)
                                    ((MainPage)Parent.Parent).Master.IsEnabled = true;
                            }
                        });

                        //Update database
                        await Task.Run(async () =>
                        {
                            // The settings below are synced even when UpdateDatabaseAsync returns
                            // false, because its result is not checked.
                            await UpdateDatabaseAsync();

                            //Check for db-unit changes
                            var currentDbUnits = client.DotNetConfigTable.GetDatabaseUnits(Settings.CompanyNameSettings, App.UUID);
                            // The server's unit string replaces the local one whenever they
                            // differ.
                            if (!Settings.DatabaseUnitsSettings.Equals(currentDbUnits))
                            {
                                Settings.DatabaseUnitsSettings = currentDbUnits;
                            }
                            //If units are standard, turn off custom ruling spans
                            if (Settings.DatabaseUnitsSettings.Split('|')[Settings.DatabaseUnitsSettings.Split('|').Length - 1].Equals("Standard"))
                            {
                                Settings.CustomRulingSpansSettings = false;
                            }

                            //Update change password setting
                            var cp = client.DotNetEmployees.GetChangePassword_Manager(Settings.CompanyNameSettings, Settings.EmailSettings);
                            // Refreshes the permission flags and then lets the master menu
                            // re-evaluate whether the record search page is visible.
                            Settings.ChangePasswordSettings = cp.ChangePassword;
                            Settings.ManagerSettings = cp.Manager;
                            ((MasterPage) ((MainPage) Parent.Parent).Master).ChangeRecordSearchPageVisibility();

                            //Check if company has changed tolerances...
                            var tolerances = client.DotNetConfigTable.GetTolerances(Settings.CompanyNameSettings, App.UUID);
                            // Tolerances are only overwritten when the server returns a value, so
                            // a null reply keeps the previous ones.
                            if (tolerances != null)
                            {
                                Settings.PercentToleranceSettings = tolerances.PercentTolerance;
                                Settings.ExplicitToleranceSettings = tolerances.ExplicitTolerance;
                            }

                            //Move local records to online database
                            await Task.Run(async () =>
                            {
                                // Tries to upload all locally stored records, first with argument
                                // 3 and, if that fails, once more with 1. The local records are
                                // cleared only after an upload reports success, so failed uploads
                                // keep them for the next sync.
                                var sagTensionRecords = SagTensionRecord.GetSagTenRecordList(databaseConnection);
                                var sent = SagTensionRecord.SendStoredRecords(sagTensionRecords, client, 3);
                                if (!sent)
                                    sent = SagTensionRecord.SendStoredRecords(sagTensionRecords, client, 1);

                                if (sent)
                                    databaseConnection.ClearSagTensionRecords();
                            });
                        });
                    }
                }

                // Previous results are cleared on every appearing, whether or not a sync ran.
                ClearPastResults();

                //Check for standards
                var hasNescStandards = databaseConnection.CheckStandards(0);
                var hasGoStandards = databaseConnection.CheckStandards(1);
                // Only one prompt is ever offered: the flag is set below even when the dialog was
                // not shown. It is also not offered when the company name contains "RUS", and it
                // appears only when both standards exist locally.
                if (!Settings.StandardsCheckedSettings && !Settings.CompanyNameSettings.Contains("RUS"))
                {
                    if (hasNescStandards & hasGoStandards)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // DisplayAlert returns true for the accept button, "GO-95", giving
                            // code 1, and false for "NESC", giving code 0. The dialog does not
                            // block this handler, so the answer usually arrives after the pickers
                            // below have been built with the old code. The continuation can run
                            // off the UI thread, so its UI work is re-posted to the main thread.
                            DisplayAlert("Sag Tables", "Would you like to use NESC or GO-95 sag tables?", "GO-95", "NESC").ContinueWith((t) =>
                            {
                                if (t.Result)
                                {
                                    Settings.StandardsCodeSettings = 1;
                                }
                                else
                                {
                                    Settings.StandardsCodeSettings = 0;
                                }

                                // Rebuilds the loading district picker for the chosen standard:
                                // GO-95 offers two districts and NESC offers three. This
                                // overwrites what the main flow built before the answer came in.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (Settings.StandardsCodeSettings == 1)
                                    {
                                        //Go95 fills picker with 2 items and has a weather condition picker
                                        loadingDistricts = new[] { "Heavy", "Light" };
                                        LoadingDistrictLabel.Text = "GO-95 Loading District";
                                    }
                                    else
                                    {
                                        //NESC fills picker with 3 items and no weather condition picker
                                        loadingDistricts = new[] { "Heavy", "Medium", "Light" };
                                        LoadingDistrictLabel.Text = "NESC Loading District";
                                    }

                                    LoadingDistrictPicker.Items.Clear();
                                    foreach (var s in loadingDistricts)
                                    {
                                        LoadingDistrictPicker.Items.Add(s);
                                    }

                                    // Restores the saved district only when nothing is selected,
                                    // so an existing selection survives.
                                    if (LoadingDistrictPicker.SelectedIndex < 0)
                                    {
                                        LoadingDistrictPicker.SelectedIndex = Settings.ZoneIndexSettings;
                                    }
                                });
                                
                                // The conductor list is refilled after the standard is chosen.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ConductorPicker.SelectedIndex = -1;
                                    ConductorPicker.Items.Clear();
                                    FillConductorPicker();
                                });
                            });
                        });
                    }


                    // Set whether or not the prompt was shown, so later appearings never ask
                    // again.
                    Settings.StandardsCheckedSettings = true;
                }

                // When only one standard exists locally, the code is forced to it. If neither
                // exists, the first branch applies and the code becomes 1.
                if (!hasNescStandards)
                {
                    Settings.StandardsCodeSettings = 1;
                }
                else if (!hasGoStandards)
                {
                    Settings.StandardsCodeSettings = 0;
                }

                // Builds the loading district picker from the current standard code. It uses the
                // same logic as the dialog continuation above but runs on every appearing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Settings.StandardsCodeSettings == 1)
                    {
                        //Go95 fills picker with 2 items and has a weather condition picker
                        loadingDistricts = new[] { "Heavy", "Light" };
                        LoadingDistrictLabel.Text = "GO-95 Loading District";
                    }
                    else
                    {
                        //NESC fills picker with 3 items and no weather condition picker
                        loadingDistricts = new[] { "Heavy", "Medium", "Light" };
                        LoadingDistrictLabel.Text = "NESC Loading District";
                    }

                    LoadingDistrictPicker.Items.Clear();
                    foreach (var s in loadingDistricts)
                    {
                        LoadingDistrictPicker.Items.Add(s);
                    }

                    if (LoadingDistrictPicker.SelectedIndex < 0)
                    {
                        LoadingDistrictPicker.SelectedIndex = Settings.ZoneIndexSettings;
                    }
                });

                // Sag conditions come from the sagConditions field; the saved index is applied
                // only when the picker has no selection.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SagConditionPicker.Items.Clear();
                    foreach (var s in sagConditions)
                    {
                        SagConditionPicker.Items.Add(s);
                    }

                    if (SagConditionPicker.SelectedIndex < 0)
                    {
                        SagConditionPicker.SelectedIndex = Settings.SagConditionSettings;
                    }
                });


                // Empty sagworkpage
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Deselecting before clearing lets ConductorPicker_SelectedIndexChanged take
                    // its empty branch when a conductor was selected, which also empties the
                    // ruling span picker.
                    ConductorPicker.SelectedIndex = -1;
                    ConductorPicker.Items.Clear();
                    FillConductorPicker();
                });
                
                // Custom ruling spans swap the picker for a free-text entry; only one of the two
                // is visible at a time.
                if (Settings.CustomRulingSpansSettings)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RulingSpanPicker.IsVisible = false;
                        RulingSpanEntry.IsVisible = true;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RulingSpanEntry.IsVisible = false;
                        RulingSpanPicker.IsVisible = true;
                    });
                }

                //get last used values and populate them back in
                if (!string.IsNullOrEmpty(Settings.LastConductorSettings))
                {
                    // This block is queued after the conductor refill above, so it searches the
                    // new items. The last item whose text matches wins. Selecting it fires
                    // ConductorPicker_SelectedIndexChanged, which fills the ruling span picker.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ConductorPicker.SelectedIndex = -1;
                        for (var i = 0; i < ConductorPicker.Items.Count; i++)
                            if (ConductorPicker.Items[i].Equals(Settings.LastConductorSettings))
                                ConductorPicker.SelectedIndex = i;
                    });
                }
                // A saved ruling span is reselected by text in the picker, or, when custom spans
                // are on, written straight into the entry.
                if (!Settings.CustomRulingSpansSettings && !string.IsNullOrEmpty(Settings.LastRulingSpanSettings))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RulingSpanPicker.SelectedIndex = -1;
                        for (var i = 0; i < RulingSpanPicker.Items.Count; i++)
                            if (RulingSpanPicker.Items[i].Equals(Settings.LastRulingSpanSettings))
                                RulingSpanPicker.SelectedIndex = i;
                    });
                }
                else if(!string.IsNullOrEmpty(Settings.LastRulingSpanSettings))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RulingSpanEntry.Text = Settings.LastRulingSpanSettings;
                    });
                }

                // Normalises the saved values: a non-integer temperature becomes "0", and a
                // non-integer target or ruling span becomes empty. For example, "12.5" fails
                // int.TryParse and is replaced.
                if (!int.TryParse(Settings.LastTemperatureSettings, out _))
                {
                    Settings.LastTemperatureSettings = "0";
                }
                if (!int.TryParse(Settings.LastTargetSpanSettings, out _))
                {
                    Settings.LastTargetSpanSettings = "";
                }
                if (!int.TryParse(Settings.LastRulingSpanSettings, out _))
                {
                    Settings.LastRulingSpanSettings = "";
                }

                // Refills the text entries from the saved values; the work point is not validated.
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetSpanEntry.Text = Settings.LastTargetSpanSettings;
                    TemperatureEntry.Text = Settings.LastTemperatureSettings;
                    WorkPointEntry.Text = Settings.LastWorkPointSettings;
                });

                // A shown target sag is converted to inches and formatted again, so the display
                // follows the current conversion settings.
                if (!string.IsNullOrEmpty(TargetSagResult.Text))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TargetSagResult.Text = ConvertInchesAutoThreshold(ConvertStringSagToInches(TargetSagResult.Text));
                    });
                }

                //Query the local tables so that schema mismatches surface here
                databaseConnection.ExecuteSqlStatementOnConductor("Select * from Conductor");
                // Each WHERE clause names every expected column, so a missing column or table
                // throws an error with "no such column" or "no such table" in it. That error is
                // handled in the catch below. The compared values do not matter.
                databaseConnection.ExecuteSqlStatementOnConductor("Select * from Conductor Where Reference = 0 AND Description = '' AND Weight = 0 AND Diameter = 0 AND PrimaryLine = 0 AND SecondaryLine = 0 AND Neutral = 0 AND Service = 0 AND Shield = 0 AND Sort = 0 AND PRIMAXOT = 0 AND SECMAXOT = 0 AND NEUMAXOT = 0 AND SERMAXOT = 0 AND SHIMAXOT = 0 AND RBS = 0 AND Company = '' AND Multiplex = 0 AND SpacerCable = 0 AND SpacerMessenger = 0 AND AerialCable = 0 AND SpacerPhaseMAXOT = 0 AND SpacerMessengerMAXOT = 0 AND AerialMAXOT = 0 AND BeforeAndAfter = 0");
                databaseConnection.ExecuteSqlStatementOnSagTension("Select * from Sag_Tension");
                databaseConnection.ExecuteSqlStatementOnSagTension("Select * from Sag_Tension Where Id = 0 AND ConductorReference = 0 AND LoadingZone = '' AND RulingSpan = 0 AND Temperature = 0 AND InitialSag = 0 AND InitialTension = 0 AND FinalSag = 0 AND FinalTension = 0 AND Ice = 0 AND Wind = 0 AND K = 0 AND BeforeAttachment = 0 AND AfterAttachment = 0 AND Standard = 0");
                databaseConnection.ExecuteSqlStatementOnBluetoothDevice("Select * from BluetoothDevice");
                databaseConnection.ExecuteSqlStatementOnBluetoothDevice("Select * from BluetoothDevice Where Id = '' AND Name = '' AND IdNumber = 0 AND Connected = 0 AND Disconnected = 0 AND Nickname = '' AND Firmware = '' AND LoadLimit = 0 AND SerialNumber = '' AND CalibrationDate = ''");
                databaseConnection.ExecuteSqlStatementOnSagTensionRecord("Select * from SagTensionRecord");
                databaseConnection.ExecuteSqlStatementOnSagTensionRecord("Select * from SagTensionRecord Where ID = '' AND IDNumber = 0 AND Time = '' AND Date = '' AND Conductor = '' AND ConductorCategory = '' AND RulingSpan = 0 AND TargetSpan = 0 AND SpanUnits = '' AND NESCLoadingDistrict = '' AND LoadingDistrictStandard = '' AND SagCondition = '' AND DesignTemp = 0 AND InstalledTemp = 0 AND TempUnits = '' AND WorkPoint = '' AND TargetTension = 0 AND InstalledTension = 0 AND TensionUnits = '' AND TargetSag = 0 AND InstalledSag = 0 AND SagUnits = '' AND TargetWaveTime = 0 AND ReturnWaveCount = 0 AND InstalledWaveTime = 0 AND WaveTimeUnits = '' AND InstalledValue = '' AND InstalledValueSource = '' AND Latitude = 0 AND Longitude = 0 AND UserEmail = '' AND UIDeviceId = '' AND DeviceName = '' AND DynoSerialNumber = '' AND FirmwareVersion = '' AND DynoLoadLimit = 0 AND CalibrationDueDate = '' AND AppVersion = '' AND RecordVersion = 0");
            }
            catch (Exception ex)
            {
                // Schema errors are matched on the lowercased message, including the spelling "no
                // columm" as written.
                if (ex.Message.ToLower().Contains("no columm") || ex.Message.ToLower().Contains("no such column") ||
                    ex.Message.ToLower().Contains("no table") || ex.Message.ToLower().Contains("no such table"))
                {
                    // First schema error only: the check-in date is set to the "01/01/2000" marker
                    // and both hashes are cleared, and then the handler runs again. This forces
                    // the sync branch, and UpdateDatabaseAsync recreates the local database when
                    // it sees that date. The re-run is not awaited. A second schema error falls
                    // through to normal error reporting.
                    if (noSuchColumnFirstAttempt)
                    {
                        Settings.DateOfCheckInSettings = "01/01/2000";
                        Settings.ConductorHashByteSettings = "";
                        Settings.SagTensionHashByteSettings = "";
                        noSuchColumnFirstAttempt = false;
                        CalculatePage_Appearing(new object(), EventArgs.Empty);
                        return;
                    }
                }

                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage CalculatePage_Appearing", 1444);

                // Restores the form and re-enables navigation, since the failure may have happened
                // while an overlay was up.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentStack.IsVisible = true;
                    ActivityIndicatorStack.IsVisible = false;
                    if ((MainPage)Parent.Parent != null)
                    {
                        ((MainPage)Parent.Parent).IsEnabled = true;
                        if (((MainPage)Parent.Parent).Master != null)
                            ((MainPage)Parent.Parent).Master.IsEnabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Shows UpdateStack and disables navigation, recreates the local database when the
        /// check-in date equals the "01/01/2000" marker, and then runs UpdateLocalDatabase with the
        /// page's progress bar. After that it alerts the user, refills the conductor picker and
        /// records today as the check-in date. Returns true on success. On an exception it reports
        /// the error, restores the UI and returns false without touching the check-in date, so the
        /// next appearing tries again.
        /// </summary>
        private async Task<bool> UpdateDatabaseAsync()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentStack.IsVisible = false;
                    UpdateStack.IsVisible = true;
                    if ((MainPage)Parent.Parent != null)
                    {
                        ((MainPage)Parent.Parent).IsEnabled = false;
                        if (((MainPage)Parent.Parent).Master != null)
                            ((MainPage)Parent.Parent).Master.IsEnabled = false;
                    }
                });

                // Only the marker date causes the local database to be rebuilt from scratch; any
                // other date updates it in place.
                if (Convert.ToDateTime(Settings.DateOfCheckInSettings) == Convert.ToDateTime("01/01/2000"))
                    databaseConnection.CreateLocalDatabase();

                // Appends a dated header to the log that the sync block clears before each server
                // check.
                Settings.LogFileSettings += "\n\n\nToday: " + DateTime.Now + "\n\n\n";
                
                await Task.Run(async () =>
                {
                    var update = await databaseConnection.UpdateLocalDatabase(UpdateProgressBar);
                    
                    // The alert text depends on whether UpdateLocalDatabase reported any change.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (update)
                            DisplayAlert("Updated", "Local database has been updated!", "OK");
                        else
                            DisplayAlert("Updated", "Local database is up to date!", "OK");

                        FillConductorPicker();
                    });
                });
                
                // Written only after the update finishes, so later appearings the same day skip
                // the sync unless a hash setting is empty.
                Settings.DateOfCheckInSettings = DateTime.Now.Date.ToString("MM/dd/yyyy");

                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentStack.IsVisible = true;
                    UpdateStack.IsVisible = false;
                    if ((MainPage)Parent.Parent != null)
                    {
                        ((MainPage)Parent.Parent).IsEnabled = true;
                        if (((MainPage)Parent.Parent).Master != null)
                            ((MainPage)Parent.Parent).Master.IsEnabled = true;
                    }
                });

                return true;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage UpdateDatabaseAsync", 1557);

                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentStack.IsVisible = true;
                    UpdateStack.IsVisible = false;
                    if ((MainPage)Parent.Parent != null)
                    {
                        ((MainPage)Parent.Parent).IsEnabled = true;
                        if (((MainPage)Parent.Parent).Master != null)
                            ((MainPage)Parent.Parent).Master.IsEnabled = true;
                    }
                });

                return false;
            }
        }

        /// <summary>
        /// Index -1 is ignored, because the pickers are cleared and deselected while being rebuilt.
        /// A valid index is saved as the zone. The ruling span list is refilled only when a
        /// conductor is selected.
        /// </summary>
        private void LoadingDistrictPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (LoadingDistrictPicker.SelectedIndex < 0)
                    return;

                if (LoadingDistrictPicker.SelectedIndex > -1) Settings.ZoneIndexSettings = LoadingDistrictPicker.SelectedIndex;
                if (ConductorPicker.SelectedIndex > -1)
                {
                    FillRulingSpanPicker();
                }

                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage LoadingDistrictPicker_SelectedIndexChanged", 1599);
            }
        }

        /// <summary>
        /// Saves the chosen sag condition index, ignoring the -1 that occurs while the picker is
        /// rebuilt, and then re-validates inputs and clears results.
        /// </summary>
        private void SagConditionPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (SagConditionPicker.SelectedIndex < 0)
                    return;

                if (SagConditionPicker.SelectedIndex > -1) Settings.SagConditionSettings = SagConditionPicker.SelectedIndex;
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage SagConditionPicker_SelectedIndexChanged", 1621);
            }
        }

        /// <summary>
        /// Opens the line filter page as a modal inside its own NavigationPage.
        /// </summary>
        private void ConductorLabel_Clicked()
        {
            try
            {
                Navigation.PushModalAsync(new NavigationPage(new LineFilterPage()));
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage ConductorLabel_Clicked", 1641);
            }
        }

        /// <summary>
        /// A selected conductor is saved by its text, not its index, and drives the ruling span
        /// list. Deselecting empties the ruling span picker, so no stale span stays selected. Both
        /// paths re-check inputs and clear old results.
        /// </summary>
        private void ConductorPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ConductorPicker.SelectedIndex > -1)
                {
                    Settings.LastConductorSettings = ConductorPicker.SelectedItem.ToString();
                    FillRulingSpanPicker();
                }
                else
                {
                    RulingSpanPicker.Items.Clear();
                    RulingSpanPicker.SelectedIndex = -1;
                }

                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage ConductorPicker_SelectedIndexChanged", 1670);
            }
        }
    }
}
