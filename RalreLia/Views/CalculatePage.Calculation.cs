/*
 * Works out a target sag and tension for the selected conductor from Sag_Tension table rows when
 * the calculate button is pressed, and shows them on the page. The handler reads the ruling span,
 * temperature and target span, converts them to database units, and looks up the conductor. It
 * then uses an exact table row if one exists, or interpolates over temperature, or, with custom
 * ruling spans, over ruling span and temperature. FindSagWithinRulingSpan scales each sag to the
 * target span, and the FindTwoClosest helpers and LinearInterpolation supply the bracketing rows
 * and the blended values. The results go into the labels and the lastCalculated fields, and the
 * handler also fills in the return wave time, warns about the dynamometer load limit and shows the
 * save button. The beforeOrAfterAttachmentStr field is reset on every click and appended to every
 * query, so all lookups in one calculation share the same attachment filter.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreLia.Models;
using RalreLia.Helpers;
using RalreLia.ViewModels;
using Acr.UserDialogs;
using System.Linq;
using static RalreLia.Views.DevicesPage;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Plugin.BluetoothLE;
using System.Linq.Expressions;

namespace RalreLia.Views
{
    public partial class CalculatePage : ContentPage
    {
        /// <summary>
        /// Each error path shows its alert and returns early, leaving the result labels as they
        /// were. Exceptions are caught at the bottom, where the results are blanked, the user is
        /// told and the error is reported.
        /// </summary>
        private async void CalculateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Validate inputs
                double sag = double.Epsilon;
                // Both results start at double.Epsilon as a marker, which is checked before the
                // labels are written to detect a value no branch replaced.
                double targetTension = double.Epsilon;

                // What counts as a valid ruling span depends on the mode: a picker selection when
                // custom ruling spans are off, and an entry that parses as an int when they are
                // on.
                bool isRulingSpanValid = false;

                // Validate RulingSpan...
                if (!Settings.CustomRulingSpansSettings && RulingSpanPicker.SelectedIndex > -1)
                    isRulingSpanValid = true;
                else if (Settings.CustomRulingSpansSettings && (!string.IsNullOrEmpty(RulingSpanEntry.Text) && int.TryParse(RulingSpanEntry.Text, out _)))
                    isRulingSpanValid = true;

                // Only the ruling span and the temperature gate the calculation; any failure drops
                // to the else branch, which lists the problems.
                if (isRulingSpanValid && int.TryParse(TemperatureEntry.Text, out int temperature))
                {
                    // Calculate results...
                    double rulingSpan;

                    if (Settings.CustomRulingSpansSettings)
                        rulingSpan = Convert.ToDouble(RulingSpanEntry.Text);
                    else
                        rulingSpan = Convert.ToDouble(RulingSpanPicker.SelectedItem);

                    // Model user input ruling span, temperature, and target span to database units...
                    rulingSpan = ConvertSpanToDatabaseUnits(rulingSpan);
                    // Conversion must happen before any query, because the table rows are matched
                    // by equality in database units.
                    temperature = ConvertTemperatureToDatabaseUnits(temperature);

                    double targetSpanLength;
                    // The target span is optional. When it does not parse, it equals the ruling
                    // span, so FindSagWithinRulingSpan multiplies by (1)^2 and returns the table
                    // sag unchanged.
                    if (int.TryParse(TargetSpanEntry.Text, out _))
                        targetSpanLength = ConvertSpanToDatabaseUnits(Convert.ToDouble(TargetSpanEntry.Text));
                    else
                        targetSpanLength = rulingSpan;

                    // Determine bool for Initial/Final Sag
                    bool initialSag = true;
                    // Needs a selection in the sag condition picker, since a null SelectedItem
                    // throws here and is handled by the catch. Any text containing "Final" selects
                    // the final columns, and everything else uses the initial ones.
                    if (SagConditionPicker.SelectedItem.ToString().Contains("Final"))
                        initialSag = false;

                    // Find conductor reference
                    string sqlStatementConductor = "Select * From Conductor Where Description = '" + ConductorPicker.SelectedItem.ToString().Replace("'", "''") + "'";
                    IList<Conductor> conductorRows = databaseConnection.ExecuteSqlStatementOnConductor(sqlStatementConductor);

                    // With no conductor row there is nothing to key the Sag_Tension queries on, so
                    // the user is sent to refresh the local database.
                    if (conductorRows.Count < 1)
                    {
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Please update your local database in the settings and try again!", "OK"));
                        return;
                    }

                    // Only the first matching conductor row is used, for both its reference and
                    // its BeforeAndAfter flag.
                    int conductorReference = Convert.ToInt32(conductorRows[0].Reference);

                    // Check for 'Before or After' attachment conductor data...
                    bool hasBeforeAndAfterAttachment = conductorRows[0].BeforeAndAfter;
                    // The default filter selects rows with neither attachment flag set. It is
                    // reassigned on every click so that a previous answer to the prompt below
                    // never carries over.
                    beforeOrAfterAttachmentStr = " And BeforeAttachment = 0 And AfterAttachment = 0";

                    // Query for AFTER...
                    if (hasBeforeAndAfterAttachment)
                    {
                        // DisplayAlert with accept and cancel buttons returns true for the accept
                        // button, here "After". The two answers select rows flagged
                        // AfterAttachment or BeforeAttachment respectively.
                        bool afterAttachment = await DisplayAlert("Before or After Attachment", "Display sag and tension for messenger before or after the 'Spacer Cable' conductors are attached to messenger?",
                        "After", "Before");

                        if (afterAttachment)
                            beforeOrAfterAttachmentStr = " And BeforeAttachment = 0 And AfterAttachment = 1";
                        else
                            beforeOrAfterAttachmentStr = " And BeforeAttachment = 1 And AfterAttachment = 0";
                    }

                    // Find applicable Initial/Final Sag & Tension values if they exist...
                    string sagTensionSqlStatement1 = "Select * from Sag_Tension Where ConductorReference = " + conductorReference.ToString() + 
                        " And LoadingZone = '" + GetLoadingDistrictZone() + 
                        "' And RulingSpan = " + rulingSpan.ToString() + " And Temperature = " + temperature.ToString() + " And Ice = 0 And Wind = 0 And K = 0 And Standard = " 
                        + Settings.StandardsCodeSettings.ToString() + beforeOrAfterAttachmentStr;

                    // This is an exact lookup: conductor, zone, ruling span, temperature and
                    // standard all match, with ice, wind and K all zero.
                    IList<Sag_Tension> sagTensionRows1 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement1);

                    // More than one exact match is treated as an inconsistent local table rather
                    // than picking one row.
                    if (sagTensionRows1.Count > 1)
                    {
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Please update your local database and try again!", "OK"));
                        return;
                    }

                    // Find applicable Sag & Tension values for different temperatures if these don't exist above...
                    string sagTensionSqlStatement2 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + 
                        " And LoadingZone = '" + GetLoadingDistrictZone() + 
                        "' And RulingSpan = " + rulingSpan.ToString() + " And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings.ToString() + beforeOrAfterAttachmentStr;

                    // These are all rows at the entered ruling span at any temperature. They are
                    // queried on every click but used only by the temperature interpolation
                    // branch.
                    IList<Sag_Tension> sagTensionRows2 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement2);

                    double sagResult = 0.0;

                    // Exact match: sag and tension come straight from the row, and only the sag is
                    // rescaled to the target span.
                    if (sagTensionRows1.Count == 1)
                    {
                        Sag_Tension foundSagTensionInDatabase = sagTensionRows1[0];

                        if (initialSag)
                            sagResult = foundSagTensionInDatabase.InitialSag;
                        else
                            sagResult = foundSagTensionInDatabase.FinalSag;

                        sag = FindSagWithinRulingSpan(sagResult, rulingSpan, targetSpanLength);

                        if (initialSag)
                            targetTension = foundSagTensionInDatabase.InitialTension;
                        else
                            targetTension = foundSagTensionInDatabase.FinalTension;
                    }
                    else if (sagTensionRows2.Count > 0)
                    {
                        // Reached only when no row has the exact temperature, so the two
                        // bracketing rows differ in temperature once the range check passes.
                        // Example: with table temperatures 0, 20 and 40 and an input of 30, this
                        // returns the rows at 20 and 40.
                        List<Sag_Tension> closestTemps = FindTwoClosestTemperatures(sagTensionRows2, temperature);

                        // Out of range, one side keeps a row from the wrong side of the input. For
                        // an input of 50 with temperatures 0, 20 and 40, both entries are the 40
                        // row, and 40 < 50 triggers this error. For -10, both are the 0 row.
                        if (closestTemps[0].Temperature > temperature || closestTemps[1].Temperature < temperature)
                        {
                            Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Temperature is out of valid range!", "OK"));
                            return;
                        }

                        // Despite their names, x1 and x2 hold sags and y1 and y2 hold tensions,
                        // one pair per bracketing temperature.
                        double x1 = 0, x2 = 0, y1 = 0, y2 = 0;

                        if (initialSag)
                        {
                            x1 = closestTemps[0].InitialSag;
                            x2 = closestTemps[1].InitialSag;
                            y1 = closestTemps[0].InitialTension;
                            y2 = closestTemps[1].InitialTension;
                        }
                        else
                        {
                            x1 = closestTemps[0].FinalSag;
                            x2 = closestTemps[1].FinalSag;
                            y1 = closestTemps[0].FinalTension;
                            y2 = closestTemps[1].FinalTension;
                        }

                        // Example: with a sag of 1.0 at 20 and 1.4 at 40 and an input of 30, the
                        // result is (30-20)*(1.4-1.0)/(40-20)+1.0 = 1.2. The blended sag is then
                        // rescaled to the target span.
                        sagResult = LinearInterpolation(closestTemps[0].Temperature, temperature, closestTemps[1].Temperature, x1, x2);
                        sag = FindSagWithinRulingSpan(sagResult, rulingSpan, targetSpanLength);

                        targetTension = LinearInterpolation(closestTemps[0].Temperature, temperature, closestTemps[1].Temperature, y1, y2);

                    }
                    else if (Settings.CustomRulingSpansSettings)
                    {
                        string sagTensionSqlStatement3 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + 
                            " And LoadingZone = '" + GetLoadingDistrictZone() + 
                            "' And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings.ToString() + beforeOrAfterAttachmentStr;

                        // These are all rows for this conductor, zone and standard across every
                        // ruling span and temperature, and they are used only to find the
                        // bracketing ruling spans.
                        IList<Sag_Tension> sagTensionRows3 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement3);

                        if (sagTensionRows3.Count < 1)
                        {
                            Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", string.Format("No data found for '{0}' in Loading District '{1}'!",
                            ConductorPicker.SelectedItem.ToString(), LoadingDistrictPicker.SelectedItem.ToString()), "OK"));
                            return;
                        }

                        // Find the two closest ruling spans instead of simple '<=' to allow interpolation,
                        // currently doesn't allow extrapolation beyond already existing bounds...
                        List<Sag_Tension> closestRulingSpans = FindTwoClosestRulingSpans(sagTensionRows3, rulingSpan);

                        // The range check works like the temperature check: an entered span
                        // outside the table leaves both entries on the same extreme row, on the
                        // wrong side of the input.
                        if (closestRulingSpans[0].RulingSpan > rulingSpan || closestRulingSpans[1].RulingSpan < rulingSpan)
                        {
                            Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Ruling Span is out of valid range!", "OK"));
                            return;
                        }

                        // Check if temperature exists or if we must interpolate based on temps as well...
                        // Query closest ruling spans to find if there's a matching temp...
                        string sagTensionSqlStatement4 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + 
                            " And LoadingZone = '" + GetLoadingDistrictZone() + 
                            "' And (RulingSpan = " + closestRulingSpans[0].RulingSpan.ToString() + " OR RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + 
                            ")  And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings.ToString() + beforeOrAfterAttachmentStr;

                        // These rows cover both bracketing spans at every temperature. They are
                        // used only when no row matches the exact temperature, to find the
                        // temperatures around it.
                        IList<Sag_Tension> sagTensionRows4 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement4);

                        string sagTensionSqlStatement5 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + 
                            " And LoadingZone = '" + GetLoadingDistrictZone() + 
                            "' And (RulingSpan = " + closestRulingSpans[0].RulingSpan.ToString() + " OR RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + 
                            ") And Temperature = " + temperature.ToString() + " And Ice = 0 And Wind = 0 And K = 0 And Standard = " 
                            + Settings.StandardsCodeSettings.ToString() + beforeOrAfterAttachmentStr;

                        // These rows cover both bracketing spans at exactly the entered
                        // temperature. When any exist, only ruling span needs to be interpolated.
                        IList<Sag_Tension> sagTensionRows5 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement5);

                        // Rows 0 and 1 are taken as the two spans. Their order does not matter
                        // because LinearInterpolation draws the same line whichever endpoint comes
                        // first.
                        if (sagTensionRows5.Count > 0)
                        {
                            // Query result found, get sag/tension values of both ruling spans with same temp...
                            double x1 = 0, x2 = 0, y1 = 0, y2 = 0;

                            if (initialSag)
                            {
                                x1 = sagTensionRows5[0].InitialSag;
                                x2 = sagTensionRows5[1].InitialSag;

                                y1 = sagTensionRows5[0].InitialTension;
                                y2 = sagTensionRows5[1].InitialTension;
                            }
                            else
                            {
                                x1 = sagTensionRows5[0].FinalSag;
                                x2 = sagTensionRows5[1].FinalSag;

                                y1 = sagTensionRows5[0].FinalTension;
                                y2 = sagTensionRows5[1].FinalTension;
                            }

                            // Example: with a sag of 2.0 at span 300 and 3.0 at span 400 and an
                            // entered span of 350, the result is (350-300)*(3.0-2.0)/(400-300)+2.0
                            // = 2.5.
                            sagResult = LinearInterpolation(sagTensionRows5[0].RulingSpan, rulingSpan, sagTensionRows5[1].RulingSpan, x1, x2);
                            sag = FindSagWithinRulingSpan(sagResult, rulingSpan, targetSpanLength);

                            targetTension = LinearInterpolation(sagTensionRows5[0].RulingSpan, rulingSpan, sagTensionRows5[1].RulingSpan, y1, y2);
                        }
                        else
                        {
                            // There is no query result for same ruling span / different temp, so need to interpolate again...
                            // Find ruling span nearest in neighboring temps for each ruling span...
                            if (sagTensionRows4.Count < 1)
                            {
                                Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", string.Format("No data found for '{0}' in Loading District '{1}'!",
                                ConductorPicker.SelectedItem.ToString(), LoadingDistrictPicker.SelectedItem.ToString()), "OK"));
                                return;
                            }

                            // The bracketing temperatures are chosen from the rows of both spans
                            // pooled together, so the same pair of temperatures is then queried at
                            // each span.
                            List<Sag_Tension> closestTemps = FindTwoClosestTemperatures(sagTensionRows4, temperature);

                            // Same check as in the temperature branch: a temperature outside the
                            // pooled rows leaves both entries on one extreme row.
                            if (closestTemps[0].Temperature > temperature || closestTemps[1].Temperature < temperature)
                            {
                                Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Temperature is out of valid range!", "OK"));
                                return;
                            }

                            // Query closest ruling span with temperatures above and below user input temp for each ruling span...
                            string sagTensionSqlStatement6 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + 
                                " And LoadingZone = '" + GetLoadingDistrictZone()
                                + "' And RulingSpan = " + closestRulingSpans[0].RulingSpan.ToString() + " And (Temperature = " + closestTemps[0].Temperature.ToString() + 
                                " OR Temperature = " + closestTemps[1].Temperature.ToString() + ") And Ice = 0 And Wind = 0 And K = 0 And Standard = "
                                + Settings.StandardsCodeSettings.ToString() + beforeOrAfterAttachmentStr;

                            IList<Sag_Tension> sagTensionRows6 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement6);

                            string sagTensionSqlStatement7 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + 
                                " And LoadingZone = '" + GetLoadingDistrictZone()
                                + "' And RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + " And (Temperature = " + closestTemps[0].Temperature.ToString() + 
                                " OR Temperature = " + closestTemps[1].Temperature.ToString() + ") And Ice = 0 And Wind = 0 And K = 0 And Standard = "
                                + Settings.StandardsCodeSettings.ToString() + beforeOrAfterAttachmentStr;

                            IList<Sag_Tension> sagTensionRows7 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement7);

                            // Each span contributes a sag pair and a tension pair: x and y for the
                            // lower span, z and w for the upper.
                            double x1 = 0, x2 = 0, y1 = 0, y2 = 0, z1 = 0, z2 = 0, w1 = 0, w2 = 0;

                            if (initialSag)
                            {
                                x1 = sagTensionRows6[0].InitialSag;
                                x2 = sagTensionRows6[1].InitialSag;
                                y1 = sagTensionRows6[0].InitialTension;
                                y2 = sagTensionRows6[1].InitialTension;

                                z1 = sagTensionRows7[0].InitialSag;
                                z2 = sagTensionRows7[1].InitialSag;
                                w1 = sagTensionRows7[0].InitialTension;
                                w2 = sagTensionRows7[1].InitialTension;
                            }
                            else
                            {
                                x1 = sagTensionRows6[0].FinalSag;
                                x2 = sagTensionRows6[1].FinalSag;
                                y1 = sagTensionRows6[0].FinalTension;
                                y2 = sagTensionRows6[1].FinalTension;

                                z1 = sagTensionRows7[0].FinalSag;
                                z2 = sagTensionRows7[1].FinalSag;
                                w1 = sagTensionRows7[0].FinalTension;
                                w2 = sagTensionRows7[1].FinalTension;
                            }

                            double n1, n2;

                            // Bilinear interpolation works in two steps, first across temperature
                            // within each span and then across span. Example: at span 300, sags of
                            // 1.0 and 1.4 at 20 and 40 give n1 = 1.2 at 30. At span 400, sags of
                            // 2.0 and 2.6 give n2 = 2.3. At span 350 the result is 1.2 +
                            // 50*1.1/100 = 1.75.
                            n1 = LinearInterpolation(sagTensionRows6[0].Temperature, temperature, sagTensionRows6[1].Temperature, x1, x2);
                            n2 = LinearInterpolation(sagTensionRows7[0].Temperature, temperature, sagTensionRows7[1].Temperature, z1, z2);
                            // Each of the two row sets holds a single ruling span, so any row's
                            // RulingSpan from a set gives that set's span.
                            sagResult = LinearInterpolation(sagTensionRows6[0].RulingSpan, rulingSpan, sagTensionRows7[1].RulingSpan, n1, n2);
                            sag = FindSagWithinRulingSpan(sagResult, rulingSpan, targetSpanLength);

                            double a1, a2;

                            // Tension follows the same two steps as sag: first across temperature
                            // within each span, then across ruling span.
                            a1 = LinearInterpolation(sagTensionRows6[0].Temperature, temperature, sagTensionRows6[1].Temperature, y1, y2);
                            a2 = LinearInterpolation(sagTensionRows7[0].Temperature, temperature, sagTensionRows7[1].Temperature, w1, w2);
                            targetTension = LinearInterpolation(sagTensionRows6[0].RulingSpan, rulingSpan, sagTensionRows7[0].RulingSpan, a1, a2);
                        }
                    }
                    else
                    {
                        return;
                    }

                    // If either result still holds the Epsilon marker, the labels are blanked
                    // instead of showing a meaningless value.
                    if (targetTension == double.Epsilon || sag == double.Epsilon)
                    {
                        TargetSagResult.Text = "";
                        TargetTensionResult.Text = "";
                        ReturnWavesResult.Text = "";
                        return;
                    }

                    // Tension is floored at 1, so a zero or negative interpolated tension is shown
                    // and stored as 1.
                    if (targetTension < 1)
                        targetTension = 1;

                    // The stored results are zeroed first, so if formatting fails part way the
                    // catch leaves zeros rather than the previous calculation's values.
                    lastCalculatedSag = 0.0;
                    lastCalculatedTension = 0.0;
                    lastCalculatedWaveTime = 0.0;

                    // Update UI...
                    TargetSagResult.Text = DisplaySagResult(sag);
                    lastCalculatedSag = sag;

                    TargetTensionResult.Text = DisplayTensionResult(targetTension);
                    lastCalculatedTension = targetTension;

                    // Find return waves if applicable...
                    if (Settings.ReturnWavesSettings > 0)
                    {
                        // Return waves are computed only when the setting is positive. Otherwise
                        // the wave label keeps whatever text it had and the stored wave time stays
                        // 0.
                        double returnWaveTime = CalculateReturnWaveTime(sag);

                        ReturnWavesResult.Text = DisplayReturnWaveTime(returnWaveTime);
                        lastCalculatedWaveTime = returnWaveTime;
                    }

                    // The warning needs an adapter, at least one connected device, and a tension
                    // above the smallest saved load limit. When no limit is set, the helper
                    // returns int.MaxValue, so the comparison is false and no warning appears. The
                    // results stay on screen either way.
                    if (_bleAdapter != null && await DevicesPage.CountEnumerator(_bleAdapter.GetConnectedDevices()) > 0 && FindSmallestLoadLimit() > 0 && targetTension > FindSmallestLoadLimit())
                    {
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "The target tension calculated is greater " +
                            "than the dynamometer's working load limit! Do not to exceed the dynamometer's working load limit of " + FindSmallestLoadLimit().ToString() + "!", "OK"));
                    }

                    // Saving is offered only when the live tension entry is shown and a tension
                    // result has been written.
                    if (Device1LiveTensionEntry.IsVisible && TargetTensionResult.Text != null && !string.IsNullOrEmpty(TargetTensionResult.Text))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SaveButton.IsEnabled = true;
                            SaveButton.IsVisible = true;
                        });
                    }
                }
                else
                {
                    // Tell the user which inputs are missing or invalid...
                    string message = "";

                    // Each check runs on its own, so one alert can list several missing or invalid
                    // inputs.
                    if (!Settings.CustomRulingSpansSettings && RulingSpanPicker.SelectedIndex < 0)
                        message += "Please select a ruling span!" + Environment.NewLine;

                    if (Settings.CustomRulingSpansSettings && !int.TryParse(RulingSpanEntry.Text, out int customRulingSpan))
                        message += "Please input a valid ruling span!" + Environment.NewLine;

                    if (!int.TryParse(TargetSpanEntry.Text, out int targetSpan))
                        message += "Please provide a valid target span length!" + Environment.NewLine;

                    if (!int.TryParse(TemperatureEntry.Text, out int validTemperature))
                        message += "Please provide a valid temperature!" + Environment.NewLine;

                    // The alert is queued on the main thread and the handler returns without
                    // touching the result labels.
                    Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", message, "OK"));
                    return;
                }
            }
            catch (Exception ex)
            {
                // The results of earlier inputs are blanked and the user told. Failures are
                // reported only when a connection is available.
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetSagResult.Text = "";
                    TargetTensionResult.Text = "";
                    ReturnWavesResult.Text = "";
                    DisplayAlert("Error", "An error occurred! Please try again!", "OK");
                });

                if (NetworkTools.CheckInternetConnection())
                {
                    // The report carries the company name and email settings, the exception text
                    // and stack trace, the app version, and a tag naming this page and handler.
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, 
                        ex.Message, ex.StackTrace, AppVersion, "CalculatePage CalculateButton_Clicked");
                }
            }
        }

        /// <summary>
        /// Finds the smallest working load limit of the saved dynamometers.
        /// </summary>
        /// <returns>The smallest non-zero load limit, or int.MaxValue if none is set.</returns>
        private int FindSmallestLoadLimit()
        {
            // Starting at int.MaxValue means an empty list, or one where every limit is 0, returns
            // int.MaxValue. A limit of 0 counts as unset. Example: limits of 0, 5000 and 3000 give
            // 3000.
            int smallestLoadLimit = int.MaxValue;

            for (int i = 0; i < App.SavedDynos.Count; i++)
            {
                // App.SavedDynos is an app-wide list, so the limit can change between calls as
                // dynamometers are saved.
                int loadLimit = App.SavedDynos[i].btDevice.LoadLimit;

                if (loadLimit < smallestLoadLimit && loadLimit != 0)
                    smallestLoadLimit = loadLimit;
            }

            return smallestLoadLimit;
        }

        /// <summary>
        /// Returns every row at the given ruling span if any exist. Otherwise, with custom ruling
        /// spans on, it returns the rows at the two bracketing spans that match the exact
        /// temperature. It returns null, not an empty list, when neither lookup finds rows or
        /// custom ruling spans are off, so callers must test for null.
        /// </summary>
        public IList<Sag_Tension> GetApplicableSagTensionList(int conductorReference, int rulingSpan, int temperature, string beforeOrAfterStr)
        {
            // Find applicable Initial/Final Sag & Tension values if they exist...
            string sagTensionSqlStatement1 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + " And LoadingZone = '" 
                + GetLoadingDistrictZone() + "' And RulingSpan = " + rulingSpan.ToString() + " And Ice = 0 And Wind = 0 And K = 0 And Standard = " 
                + Settings.StandardsCodeSettings.ToString() + beforeOrAfterStr;

            IList <Sag_Tension> sagTensionRows1 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement1);

            if (sagTensionRows1.Count > 0)
            {
                return sagTensionRows1;
            }
            else if (Settings.CustomRulingSpansSettings)
            {
                string sagTensionSqlStatement2 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + " And LoadingZone = '" 
                    + GetLoadingDistrictZone() + "' And Ice = 0 And Wind = 0 And K = 0 And Standard = " 
                    + Settings.StandardsCodeSettings.ToString() + beforeOrAfterStr;

                IList<Sag_Tension> sagTensionRows2 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement2);

                // Without a range check here, a span outside the table brackets on the extreme
                // row, the same way the handler's helpers behave.
                List<Sag_Tension> closestRulingSpans = FindTwoClosestRulingSpans(sagTensionRows2, rulingSpan);

                string sagTensionSqlStatement3 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + " And LoadingZone = '" 
                    + GetLoadingDistrictZone() + "' And (RulingSpan = "
                    + closestRulingSpans[0].RulingSpan.ToString() + " OR RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + ")  And Ice = 0 And Wind = 0 And K = 0 And Standard = " 
                    + Settings.StandardsCodeSettings.ToString() + beforeOrAfterStr;

                databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement3);

                string sagTensionSqlStatement4 = "Select * From Sag_Tension Where ConductorReference = " + conductorReference.ToString() + " And LoadingZone = '" 
                    + GetLoadingDistrictZone() + "' And (RulingSpan = " + closestRulingSpans[0].RulingSpan.ToString()
                    + " OR RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + ") And Temperature = " + temperature.ToString() 
                    + " And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings.ToString() + beforeOrAfterStr;

                IList<Sag_Tension> sagTensionRows4 = databaseConnection.ExecuteSqlStatementOnSagTension(sagTensionSqlStatement4);

                if (sagTensionRows4.Count > 0)
                    return sagTensionRows4;
            }

            return null;
        }

        /// <summary>
        /// Finds the sag within ruling span.
        /// </summary>
        /// <returns>The sag within ruling span.</returns>
        /// <param name="sagRulingSpan">Sag ruling span.</param>
        /// <param name="rulingSpanLength">Ruling span length.</param>
        /// <param name="spanLength">Span length.</param>
        public static double FindSagWithinRulingSpan(double sagRulingSpan, double rulingSpanLength, double spanLength)
        {
            // Sag grows with the square of the span. Example: a sag of 2.0 for a 300 ruling span
            // gives 2.0*(150/300)^2 = 0.5 for a 150 span, and 2.0*(600/300)^2 = 8.0 for a 600
            // span.
            return sagRulingSpan * Math.Pow((spanLength / rulingSpanLength), 2);
        }

        /// <summary>
        /// Rounds to nearest NESC centimeter.
        /// </summary>
        /// <returns>The to nearest NESC centimeter.</returns>
        /// <param name="valueInCentimeters">Value in centimeters.</param>
        public static double RoundToNearestNESCCentimeter(double valueInCentimeters)
        {
            // Snaps to the nearest multiple of 2.5. Example: 101 gives 40.4, rounded to 40, which
            // gives 100. Math.Round defaults to rounding midpoints to even, so 6.25 gives 2.5,
            // rounded to 2, which gives 5.
            return (Math.Round(valueInCentimeters / 2.5, 0) * 2.5);
        }

        /// <summary>
        /// Gets the loading district zone.
        /// </summary>
        /// <returns>The loading district zone.</returns>
        public string GetLoadingDistrictZone()
        {
            string loadingDistrictZone;

            // The zone is found by substring in the picker text, checked in the order Heavy,
            // Medium, Light. This needs a selection, because a null SelectedItem throws. The
            // picker is re-read on every call, and the handler calls this for each query.
            if (LoadingDistrictPicker.SelectedItem.ToString().Contains("Heavy"))
                loadingDistrictZone = "Heavy";
            else if (LoadingDistrictPicker.SelectedItem.ToString().Contains("Medium"))
                loadingDistrictZone = "Medium";
            else if (LoadingDistrictPicker.SelectedItem.ToString().Contains("Light"))
                loadingDistrictZone = "Light";
            else
                loadingDistrictZone = "";

            // An unmatched selection returns an empty string, which is written into the queries as
            // LoadingZone = ''.
            return loadingDistrictZone;
        }

        /// <summary>
        /// Returns [lower, upper], where lower is the closest row at or below compareValue and
        /// upper the closest row strictly above it, or an empty list for empty input. A row equal
        /// to compareValue counts as lower. On ties, the strict comparisons keep the first row
        /// found. Example: temperatures 0, 20, 20 and 40 with an input of 25 give the first 20 row
        /// and the 40 row.
        /// </summary>
        public static List<Sag_Tension> FindTwoClosestTemperatures(IList<Sag_Tension> rows, double compareValue)
        {
            if (rows.Count < 1)
                return new List<Sag_Tension>();

            // Get min and max temps from list...
            Sag_Tension lowerRow = rows[0];
            // Seeds: lowerRow becomes the coldest row and upperRow the hottest after the first
            // pass. The second pass only replaces them with strictly closer rows on the correct
            // side. A side with no candidate keeps its extreme, which callers detect with their
            // range check.
            Sag_Tension upperRow = rows[rows.Count - 1];

            foreach (Sag_Tension row in rows)
            {
                if (row.Temperature > upperRow.Temperature)
                    upperRow = row;

                if (row.Temperature < lowerRow.Temperature)
                    lowerRow = row;
            }

            //Find the closest two temperatures... 
            double lowerMinimum = Math.Abs(compareValue - lowerRow.Temperature);
            double upperMinimum = Math.Abs(compareValue - upperRow.Temperature);

            foreach (Sag_Tension row in rows)
            {
                // A row's side is decided by comparing it with compareValue, and the distance then
                // decides whether it replaces the current candidate on that side.
                double diff = Math.Abs(compareValue - row.Temperature);

                if (row.Temperature > compareValue)
                {
                    if (diff < upperMinimum)
                    {
                        upperRow = row;
                        upperMinimum = diff;
                    }
                }
                else
                {
                    if (diff < lowerMinimum)
                    {
                        lowerRow = row;
                        lowerMinimum = diff;
                    }
                }
            }

            return new List<Sag_Tension>() { lowerRow, upperRow };
        }

        /// <summary>
        /// Uses the same two-pass bracketing as FindTwoClosestTemperatures, keyed on RulingSpan.
        /// Example: spans 200, 300 and 400 with an input of 350 give the 300 and 400 rows, while an
        /// input of 300 gives the 300 row as lower and the 400 row as upper.
        /// </summary>
        public static List<Sag_Tension> FindTwoClosestRulingSpans(IList<Sag_Tension> rows, double compareValue)
        {
            if (rows.Count < 1)
                return new List<Sag_Tension>();

            // Get min and max ruling spans from list...
            Sag_Tension lowerRow = rows[0];
            Sag_Tension upperRow = rows[rows.Count - 1];

            foreach (Sag_Tension row in rows)
            {
                if (row.RulingSpan > upperRow.RulingSpan)
                    upperRow = row;

                if (row.RulingSpan < lowerRow.RulingSpan)
                    lowerRow = row;
            }

            //Find the closest two ruling spans... 
            double lowerMinimum = Math.Abs(compareValue - lowerRow.RulingSpan);
            double upperMinimum = Math.Abs(compareValue - upperRow.RulingSpan);

            foreach (Sag_Tension row in rows)
            {
                double diff = Math.Abs(compareValue - row.RulingSpan);

                // A row exactly at compareValue falls into the lower branch, so it can only ever
                // become the lower row.
                if (row.RulingSpan > compareValue)
                {
                    if (diff < upperMinimum)
                    {
                        upperRow = row;
                        upperMinimum = diff;
                    }
                }
                else
                {
                    if (diff < lowerMinimum)
                    {
                        lowerRow = row;
                        lowerMinimum = diff;
                    }
                }
            }

            return new List<Sag_Tension>() { lowerRow, upperRow };
        }

        /// <summary>
        /// Uses the same two-pass bracketing as the two methods above, but reads the compared value
        /// through the row's string indexer with propertyName and casts it to double on every
        /// access.
        /// </summary>
        public static List<Sag_Tension> FindTwoClosestValues(IList<Sag_Tension> rows, double compareValue, string propertyName)
        {
            if (rows.Count < 1)
                return new List<Sag_Tension>();

            // Get min and max values from list...
            Sag_Tension lowerRow = rows[0];
            Sag_Tension upperRow = rows[rows.Count - 1];

            foreach (Sag_Tension row in rows)
            {
                if ((double)row[propertyName] > (double)upperRow[propertyName])
                    upperRow = row;

                if ((double)row[propertyName] < (double)lowerRow[propertyName])
                    lowerRow = row;
            }

            //Find the closest two values... 
            double lowerMinimum = Math.Abs(compareValue - ((double)lowerRow[propertyName]));
            double upperMinimum = Math.Abs(compareValue - ((double)upperRow[propertyName]));

            foreach (Sag_Tension row in rows)
            {
                double diff = Math.Abs(compareValue - ((double)row[propertyName]));

                if ((double)row[propertyName] > compareValue)
                {
                    if (diff < upperMinimum)
                    {
                        upperRow = row;
                        upperMinimum = diff;
                    }
                }
                else
                {
                    if (diff < lowerMinimum)
                    {
                        lowerRow = row;
                        lowerMinimum = diff;
                    }
                }
            }

            return new List<Sag_Tension>() { lowerRow, upperRow };
        }

        /// <summary>
        /// Returns the y value at x2 on the line through (x1, y1) and (x3, y3). Example:
        /// LinearInterpolation(20, 30, 40, 1.0, 1.4) gives 1.2. If x3 equals x1, the double
        /// division yields infinity or NaN instead of throwing.
        /// </summary>
        public static double LinearInterpolation(double x1, double x2, double x3, double y1, double y3)
        {
            return (((x2 - x1) * (y3 - y1)) / (x3 - x1) + y1);
        }

        /// <summary>
        /// Converts a span from local units to database units.
        /// </summary>
        /// <returns>The span in database units.</returns>
        /// <param name="span">Span in local units.</param>
        private double ConvertSpanToDatabaseUnits(double span)
        {
            // Returns 0.0 when the database span field is none of Inches, Feet, Centimeters or
            // Meters and the units differ.
            double convertedSpan = 0.0;

            if (SameUnits())
                return span;

            // The database units setting is split on '|'. The first field holds the span unit and
            // the third holds the temperature unit, which is read by
            // ConvertTemperatureToDatabaseUnits.
            string databaseSpanUnits = Settings.DatabaseUnitsSettings.Split('|')[0];

            // Rounding puts the converted span on a whole foot or a 2.5 cm step before it is used
            // in the equality filters of the queries. Metric databases go from feet to
            // centimeters, snap to 2.5 cm, then go to meters.
            if (databaseSpanUnits.Equals("Inches") || databaseSpanUnits.Equals("Feet"))
                convertedSpan = Math.Round(span * FromMetersToFeetFactor, 0);
            else if (databaseSpanUnits.Equals("Centimeters") || databaseSpanUnits.Equals("Meters"))
                convertedSpan = RoundToNearestNESCCentimeter(span * FromFeetToCentimetersFactor) * FromCentimetersToMetersFactor;

            return convertedSpan;
        }

        /// <summary>
        /// Converts a temperature from local units to database units.
        /// </summary>
        /// <returns>The temperature.</returns>
        /// <param name="temperature">Temperature in local units.</param>
        private int ConvertTemperatureToDatabaseUnits(int temperature)
        {
            // When the units differ, a Fahrenheit database means the input is treated as Celsius,
            // and any other database unit means the input is treated as Fahrenheit. The result
            // stays an int, as the queries expect.
            if (!SameUnits())
            {
                if (Settings.DatabaseUnitsSettings.Split('|')[2].Equals("Fahrenheit"))
                    temperature = ConvertCelsiusToFahrenheit(temperature);
                else
                    temperature = ConvertFahrenheitToCelsius(temperature);
            }

            return temperature;
        }

        /// <summary>
        /// Checks whether the local units match the database units.
        /// </summary>
        /// <returns><c>true</c> if both use the same unit system.</returns>
        private bool SameUnits()
        {
            // The checks run in order and the first match decides. Contains is case-sensitive, so
            // "Centimeters" does not match the "Meters" tests. Inches or Feet paired with US, and
            // Meters or Centimeters paired with Metric, count as the same units.
            string databaseUnits = Settings.DatabaseUnitsSettings;
            string localUnits = Settings.LocalUnitsSettings;

            if (databaseUnits.Contains("Inches") && localUnits.Contains("Metric"))
                return false;

            if (databaseUnits.Contains("Feet") && localUnits.Contains("Metric"))
                return false;

            if (databaseUnits.Contains("Inches") && localUnits.Contains("US"))
                return true;

            if (databaseUnits.Contains("Feet") && localUnits.Contains("US"))
                return true;

            if (databaseUnits.Contains("Meters") && localUnits.Contains("US"))
                return false;

            if (databaseUnits.Contains("Centimeters") && localUnits.Contains("US"))
                return false;

            if (databaseUnits.Contains("Meters") && localUnits.Contains("Metric"))
                return true;

            if (databaseUnits.Contains("Centimeters") && localUnits.Contains("Metric"))
                return true;

            // Any combination not listed counts as different units, which sends callers into
            // conversion.
            return false;
        }
    }
}
