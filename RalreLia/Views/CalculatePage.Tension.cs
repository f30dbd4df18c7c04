/*
 * Looks up a conductor's sag-tension table in a local database and derives a tension for a given
 * ruling span and temperature, interpolating across temperature, ruling span or both when no exact
 * row matches. Double.Epsilon serves as the shared "no result" value for every failed lookup. The
 * page also lets the user tag up to four saved dynamometer slots in App.SavedDynos with a
 * conductor category, restarting ReadLiveData after each choice. When the page disappears it stops
 * live readings unless the last open page setting still names "Sag & Tension". The database
 * connection, the attachment filter string, App.SavedDynos and Settings are state shared with the
 * rest of the page.
 */
using System.Timers;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.ComponentModel;
using RalreLia.Models;
using RalreLia.Helpers;
using Plugin.Connectivity;
using Plugin.Settings;
using Plugin.SimpleAudioPlayer;
using System.Runtime.CompilerServices;

namespace RalreLia.Views
{
    public partial class CalculatePage : ContentPage
    {
        /// <summary>
        /// Unit conversion factors: multiply a value in the first unit by the factor to get the
        /// second unit, so 10 inches times 2.54 gives 25.4 centimeters.
        /// </summary>
        public static readonly double FromInchesToFeetFactor = 1.0 / 12.0;
        public static readonly double FromInchesToCentimetersFactor = 2.54;
        public static readonly double FromInchesToMetersFactor = 0.0254;

        public static readonly double FromFeetToInchesFactor = 12.0;
        public static readonly double FromFeetToCentimetersFactor = 30.48;
        public static readonly double FromFeetToMetersFactor = 0.3048;

        /// <summary>
        /// These are reciprocals written with more digits than a double keeps, so they are rounded
        /// to about 15 to 17 significant digits when stored.
        /// </summary>
        public static readonly double FromCentimetersToInchesFactor = 0.3937007874015748031496062992126;
        public static readonly double FromCentimetersToFeetFactor = 0.032808398950131233595800524934383;
        public static readonly double FromCentimetersToMetersFactor = 0.01;

        public static readonly double FromMetersToInchesFactor = 39.370078740157480314960629921254;
        public static readonly double FromMetersToFeetFactor = 3.2808398950131233595800524934383;
        public static readonly double FromMetersToCentimetersFactor = 100;

        /// <summary>
        /// Pound-force to newtons and back, so 100 lb times 4.44822 gives 444.822 N, and
        /// multiplying that by the factor below returns about 100 lb.
        /// </summary>
        public static readonly double FromPoundsToNewtons = 4.44822;
        public static readonly double FromNewtonsToPounds = 0.2248090247334889;

        /// <summary>
        /// Static initializers run once per process, so a later change to the version setting is
        /// not seen here.
        /// </summary>
        public static string AppVersion = Settings.VersionSettings;
        public static string AppName = "RalreLia";
        public static string TestCompanyName = "RUS";

        /// <summary>
        /// These 18 strings become the action sheet buttons in the dynamometer label handlers, and
        /// the chosen text is stored as both the label text and the device nickname.
        /// </summary>
        public static string[] ConductorCategories = { "Primary Phase A", "Primary Phase B", "Primary Phase C", "Neutral", "Secondary Multiplex",
                                            "Secondary Phase A", "Secondary Phase B", "Secondary Phase C",  "Service Multiplex", "Service Phase A", "Service Phase B",
                                            "Service Phase C", "Shield", "Spacer Primary Phase A", "Spacer Primary Phase B",
                                            "Spacer Primary Phase C", "Messenger", "Aerial Cable" };

        /// <summary>
        /// Tries an exact row first, then temperature interpolation within the requested ruling
        /// span, then the custom ruling span path when that setting is on. Any failure returns
        /// Double.Epsilon.
        /// </summary>
        public double CalculateTension(string conductorDesc, string sagCondition, double rulingSpan, double spanLength, int temperature)
        {
            // Double.Epsilon is the smallest positive double, so an ordinary table tension will
            // not take this value by accident.
            double calcTension = Double.Epsilon;
            bool isInitial = true;
            // Any sag condition containing "Final" reads the Final columns; every other string
            // reads the Initial columns.
            if (sagCondition.Contains("Final"))
                isInitial = false;
            // Single quotes are doubled so a description containing an apostrophe stays inside the
            // SQL string literal.
            string sqlString = "Select * From Conductor Where Description = '" + conductorDesc?.Replace("'", "''") + "'";
            var resultsList = databaseConnection.ExecuteSqlStatementOnConductor(sqlString);
            if (resultsList.Count < 1)
                return Double.Epsilon;
            // Only the first matching conductor row is used, and its Reference keys every
            // Sag_Tension query below.
            int conductorRef = Convert.ToInt32(resultsList[0].Reference);
            // Every Sag_Tension query filters Ice, Wind and K to 0, filters on the standard code
            // from settings and appends beforeOrAfterAttachmentStr last. This one also pins both
            // ruling span and temperature.
            sqlString = "Select * from Sag_Tension Where ConductorReference = " + conductorRef + " And LoadingZone = '" + GetLoadingDistrictZone() + "' And RulingSpan = " + rulingSpan.ToString() + " And Temperature = " + temperature.ToString() +
                                " And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings + beforeOrAfterAttachmentStr;
            var resultsListSagTension = databaseConnection.ExecuteSqlStatementOnSagTension(sqlString);
            // More than one exact match returns Epsilon rather than picking one of the rows.
            if (resultsListSagTension.Count > 1)
                return Double.Epsilon;
            // The same filters without temperature give every temperature row for this ruling
            // span, for use when no exact temperature row exists.
            sqlString = "Select * From Sag_Tension Where ConductorReference = " + conductorRef + " And LoadingZone = '" + GetLoadingDistrictZone() + "' And RulingSpan = " + rulingSpan.ToString() +
                               " And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings + beforeOrAfterAttachmentStr;
            var resultsListRulingSpanAndTemp = databaseConnection.ExecuteSqlStatementOnSagTension(sqlString);
            // Exactly one exact row means no interpolation is needed.
            if (resultsListSagTension.Count == 1)
            {
                if (isInitial)
                {
                    calcTension = resultsListSagTension[0].InitialTension;
                }
                else
                {
                    calcTension = resultsListSagTension[0].FinalTension;
                }
            }
            else if (resultsListRulingSpanAndTemp.Count > 0)
            {
                // Traced example: if the two rows returned are at 60 and 90 while the requested
                // temperature is 45, 60 > 45 fails the bracket test and Epsilon is returned.
                var closestTemps = FindTwoClosestTemperatures(resultsListRulingSpanAndTemp, temperature);
                if (closestTemps[0].Temperature > temperature || closestTemps[1].Temperature < temperature) //Outside of the table
                    return Double.Epsilon;
                // The sag and tension pairs are taken from the same two rows whose temperatures
                // are passed in, so each value stays matched to its own temperature.
                double closestTempSag1 = 0, closestTempSag2 = 0, closestTempTension1 = 0, closestTempTension2 = 0;
                if (isInitial)
                {
                    closestTempSag1 = closestTemps[0].InitialSag;
                    closestTempSag2 = closestTemps[1].InitialSag;
                    closestTempTension1 = closestTemps[0].InitialTension;
                    closestTempTension2 = closestTemps[1].InitialTension;
                }
                else
                {
                    closestTempSag1 = closestTemps[0].FinalSag;
                    closestTempSag2 = closestTemps[1].FinalSag;
                    closestTempTension1 = closestTemps[0].FinalTension;
                    closestTempTension2 = closestTemps[1].FinalTension;
                }
                //Sags
                double interpolatedSag1 = LinearInterpolation(closestTemps[0].Temperature, temperature, closestTemps[1].Temperature, closestTempSag1, closestTempSag2);
                //Tensions
                double interpolatedTension = LinearInterpolation(closestTemps[0].Temperature, temperature, closestTemps[1].Temperature, closestTempTension1, closestTempTension2);
                calcTension = interpolatedTension;
            }
            else if (Settings.CustomRulingSpansSettings)
            {
                //Logic for custom ruling span
                sqlString = "Select * From Sag_Tension Where ConductorReference = " + conductorRef + " And LoadingZone = '" + GetLoadingDistrictZone() +
                                              "' And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings + beforeOrAfterAttachmentStr;
                // Dropping the ruling span and temperature filters collects every row for this
                // conductor, zone and standard, from which the two ruling spans around the request
                // are chosen.
                var resultsListForCustomRulingSpans = databaseConnection.ExecuteSqlStatementOnSagTension(sqlString);
                if (resultsListForCustomRulingSpans.Count < 1)
                    return Double.Epsilon;
                // Traced example: a requested span of 250 with table spans at 200 and 300 passes
                // the check below. If the spans found are 300 and 400, 300 > 250 and Epsilon is
                // returned.
                var closestRulingSpans = FindTwoClosestRulingSpans(resultsListForCustomRulingSpans, rulingSpan);
                if (closestRulingSpans[0].RulingSpan > rulingSpan || closestRulingSpans[1].RulingSpan < rulingSpan) //Outside of the table
                    return Double.Epsilon;
                sqlString = "Select * From Sag_Tension Where ConductorReference = " + conductorRef + " And LoadingZone = '" + GetLoadingDistrictZone() + "' And (RulingSpan = " +
                                         closestRulingSpans[0].RulingSpan.ToString() + " OR RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + ")  And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings + beforeOrAfterAttachmentStr;
                // The list is replaced by rows for just the two bracketing spans across all
                // temperatures. It is reused below to bracket the temperature.
                resultsListForCustomRulingSpans = databaseConnection.ExecuteSqlStatementOnSagTension(sqlString);
                sqlString = "Select * From Sag_Tension Where ConductorReference = " + conductorRef + " And LoadingZone = '" + GetLoadingDistrictZone() + "' And (RulingSpan = " +
                                        closestRulingSpans[0].RulingSpan.ToString() + " OR RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + ") And Temperature = " + temperature.ToString() + " And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings + beforeOrAfterAttachmentStr;
                // Rows for the two bracketing spans at exactly the requested temperature; when
                // present, only span interpolation is needed.
                var resultsListForCustomRulingSpansAndTemp = databaseConnection.ExecuteSqlStatementOnSagTension(sqlString);
                if (resultsListForCustomRulingSpansAndTemp.Count > 0) //Only 2 entries using closest 2 ruling spans and corresponding within table temperature
                {
                    // The tension result comes from the tension pair.
                    double closestSpanSag1 = 0.0, closestSpanSag2 = 0.0, closestSpanTension1 = 0.0, closestSpanTension2 = 0.0;
                    // Indices 0 and 1 are read, so this branch expects one row per bracketing
                    // span. Passing each row's own RulingSpan alongside its values keeps each pair
                    // matched whatever the row order.
                    if (isInitial)
                    {
                        closestSpanSag1 = resultsListForCustomRulingSpansAndTemp[0].InitialSag;
                        closestSpanSag2 = resultsListForCustomRulingSpansAndTemp[1].InitialSag;
                        closestSpanTension1 = resultsListForCustomRulingSpansAndTemp[0].InitialTension;
                        closestSpanTension2 = resultsListForCustomRulingSpansAndTemp[1].InitialTension;
                    }
                    else
                    {
                        closestSpanSag1 = resultsListForCustomRulingSpansAndTemp[0].FinalSag;
                        closestSpanSag2 = resultsListForCustomRulingSpansAndTemp[1].FinalSag;
                        closestSpanTension1 = resultsListForCustomRulingSpansAndTemp[0].FinalTension;
                        closestSpanTension2 = resultsListForCustomRulingSpansAndTemp[1].FinalTension;
                    }
                    //Sags
                    double interpolatedSag1 = LinearInterpolation(resultsListForCustomRulingSpansAndTemp[0].RulingSpan, rulingSpan, resultsListForCustomRulingSpansAndTemp[1].RulingSpan, closestSpanSag1, closestSpanSag2);
                    //Tensions
                    double interpolatedTension = LinearInterpolation(resultsListForCustomRulingSpansAndTemp[0].RulingSpan, rulingSpan, resultsListForCustomRulingSpansAndTemp[1].RulingSpan, closestSpanTension1, closestSpanTension2);
                    calcTension = interpolatedTension;
                }
                else //The entries that use the 2 closest ruling spans also need a 2 temperature interpolation
                {
                    // The requested temperature is not in the table for these spans, so values are
                    // blended over both temperature and ruling span.
                    if (resultsListForCustomRulingSpans.Count < 1) //Outside of the table
                        return Double.Epsilon;
                    // Temperatures are bracketed from rows of both spans together, so the two
                    // temperatures chosen must exist for each span for the per-span queries to
                    // return two rows.
                    var closestTemps = FindTwoClosestTemperatures(resultsListForCustomRulingSpans, temperature);
                    if (closestTemps[0].Temperature > temperature || closestTemps[1].Temperature < temperature) //Outside of the table
                        return Double.Epsilon;
                    sqlString = "Select * From Sag_Tension Where ConductorReference = " + conductorRef + " And LoadingZone = '" + GetLoadingDistrictZone() + "' And RulingSpan = " + closestRulingSpans[0].RulingSpan.ToString() + " And (Temperature = " +
                                    closestTemps[0].Temperature.ToString() + " OR Temperature = " + closestTemps[1].Temperature.ToString() + ") And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings + beforeOrAfterAttachmentStr;
                    // Each per-span query should yield two rows, one for each bracketing
                    // temperature. Index 1 is read unchecked below.
                    var resultsForFirstRulingSpan = databaseConnection.ExecuteSqlStatementOnSagTension(sqlString);
                    sqlString = "Select * From Sag_Tension Where ConductorReference = " + conductorRef + " And LoadingZone = '" + GetLoadingDistrictZone() + "' And RulingSpan = " + closestRulingSpans[1].RulingSpan.ToString() + " And (Temperature = " +
                                closestTemps[0].Temperature.ToString() + " OR Temperature = " + closestTemps[1].Temperature.ToString() + ") And Ice = 0 And Wind = 0 And K = 0 And Standard = " + Settings.StandardsCodeSettings + beforeOrAfterAttachmentStr;
                    var resultsForSecondRulingSpan = databaseConnection.ExecuteSqlStatementOnSagTension(sqlString);

                    //Indices for interpolation
                    double interpolatedRulingSpan1TempIndex1Sag = 0.0, interpolatedRulingSpan1TempIndex2Sag = 0.0, interpolatedRulingSpan2TempIndex1Sag = 0.0, interpolatedRulingSpan2TempIndex2Sag = 0.0;
                    double interpolatedRulingSpan1TempIndex1Tension = 0.0, interpolatedRulingSpan1TempIndex2Tension = 0.0, interpolatedRulingSpan2TempIndex1Tension = 0.0, interpolatedRulingSpan2TempIndex2Tension = 0.0;
                    // These are the four corner values of the span-by-temperature grid, picked
                    // from the Initial or Final columns.
                    if (isInitial)
                    {
                        interpolatedRulingSpan1TempIndex1Sag = resultsForFirstRulingSpan[0].InitialSag;
                        interpolatedRulingSpan1TempIndex2Sag = resultsForFirstRulingSpan[1].InitialSag;
                        interpolatedRulingSpan2TempIndex1Sag = resultsForSecondRulingSpan[0].InitialSag;
                        interpolatedRulingSpan2TempIndex2Sag = resultsForSecondRulingSpan[1].InitialSag;

                        interpolatedRulingSpan1TempIndex1Tension = resultsForFirstRulingSpan[0].InitialTension;
                        interpolatedRulingSpan1TempIndex2Tension = resultsForFirstRulingSpan[1].InitialTension;
                        interpolatedRulingSpan2TempIndex1Tension = resultsForSecondRulingSpan[0].InitialTension;
                        interpolatedRulingSpan2TempIndex2Tension = resultsForSecondRulingSpan[1].InitialTension;
                    }
                    else
                    {
                        interpolatedRulingSpan1TempIndex1Sag = resultsForFirstRulingSpan[0].FinalSag;
                        interpolatedRulingSpan1TempIndex2Sag = resultsForFirstRulingSpan[1].FinalSag;
                        interpolatedRulingSpan2TempIndex1Sag = resultsForSecondRulingSpan[0].FinalSag;
                        interpolatedRulingSpan2TempIndex2Sag = resultsForSecondRulingSpan[1].FinalSag;

                        interpolatedRulingSpan1TempIndex1Tension = resultsForFirstRulingSpan[0].FinalTension;
                        interpolatedRulingSpan1TempIndex2Tension = resultsForFirstRulingSpan[1].FinalTension;
                        interpolatedRulingSpan2TempIndex1Tension = resultsForSecondRulingSpan[0].FinalTension;
                        interpolatedRulingSpan2TempIndex2Tension = resultsForSecondRulingSpan[1].FinalTension;
                    }

                    //Temperature Interpolation
                    double interpolatedTemp1Sag = LinearInterpolation(resultsForFirstRulingSpan[0].Temperature, temperature, resultsForFirstRulingSpan[1].Temperature, interpolatedRulingSpan1TempIndex1Sag, interpolatedRulingSpan1TempIndex2Sag);
                    // Temperature is blended first within each ruling span, giving one value per
                    // span; those two are then blended across ruling span.
                    double interpolatedTemp2Sag = LinearInterpolation(resultsForSecondRulingSpan[0].Temperature, temperature, resultsForSecondRulingSpan[1].Temperature, interpolatedRulingSpan2TempIndex1Sag, interpolatedRulingSpan2TempIndex2Sag);
                    //Ruling span interpolation of the sags
                    double interpolatedSag1 = LinearInterpolation(resultsForFirstRulingSpan[0].RulingSpan, rulingSpan, resultsForSecondRulingSpan[1].RulingSpan, interpolatedTemp1Sag, interpolatedTemp2Sag);

                    //Temperature interpolation of the tensions
                    double interpolatedTemp1Tension = LinearInterpolation(resultsForFirstRulingSpan[0].Temperature, temperature, resultsForFirstRulingSpan[1].Temperature, interpolatedRulingSpan1TempIndex1Tension, interpolatedRulingSpan1TempIndex2Tension);
                    double interpolatedTemp2Tension = LinearInterpolation(resultsForSecondRulingSpan[0].Temperature, temperature, resultsForSecondRulingSpan[1].Temperature, interpolatedRulingSpan2TempIndex1Tension, interpolatedRulingSpan2TempIndex2Tension);
                    //Ruling span interpolation of the tensions
                    double interpolatedTension = LinearInterpolation(resultsForFirstRulingSpan[0].RulingSpan, rulingSpan, resultsForSecondRulingSpan[0].RulingSpan, interpolatedTemp1Tension, interpolatedTemp2Tension);
                    calcTension = interpolatedTension;
                }
            }
            else
                return Double.Epsilon;
            // Reached only through a branch that assigned calcTension, so this is a table value or
            // an interpolated one.
            return calcTension;
        }
        /// <summary>
        /// Maps the attachment flags written in SQL text to a label suffix. For example, text
        /// containing "BeforeAttachment = 1" and "AfterAttachment = 0" yields "-Before". Both flags
        /// at 0, both at 1, or neither present all yield an empty string.
        /// </summary>
        public string GetSagConditionStringforBeforeOrAfterSag(string sqlString)
        {
            if (sqlString.Contains("BeforeAttachment = 0") && sqlString.Contains("AfterAttachment = 0"))
                return "";
            else if (sqlString.Contains("BeforeAttachment = 1") && sqlString.Contains("AfterAttachment = 0"))
                return "-Before";
            else if (sqlString.Contains("BeforeAttachment = 0") && sqlString.Contains("AfterAttachment = 1"))
                return "-After";
            return "";
        }
        /// <summary>
        /// Lets the user tag dynamometer slot 0 with a conductor category, then restarts live
        /// reading.
        /// </summary>
        async void Device1LiveTensionLabel_Clicked() //Dynamometer selection for reading
        {
            // Cancel is passed as the cancel button text, and the check below rejects null, empty
            // and "Cancel", so dismissing the sheet changes nothing.
            string conductorCat = await DisplayActionSheet("Conductor Category", "Cancel", null, ConductorCategories);
            if (conductorCat != null && !String.IsNullOrEmpty(conductorCat) && !conductorCat.Equals("Cancel"))
            {
                // Label text must change on the UI thread, so the label update, nickname update
                // and ReadLiveData call are queued there together in this order.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device1LiveTensionLabel.Text = conductorCat; //Specify the device that was manually connected
                    // Assumes App.SavedDynos has at least one entry and that its btDevice is set.
                    App.SavedDynos[0].btDevice.Nickname = conductorCat;
                    ReadLiveData();
                });
            }
        }
        /// <summary>
        /// Same flow as the slot 0 handler, for slot 1 and the second label.
        /// </summary>
        async void Device2LiveTensionLabel_Clicked() //Dynamometer selection for reading
        {
            string conductorCat = await DisplayActionSheet("Conductor Category", "Cancel", null, ConductorCategories);
            if (conductorCat != null && !String.IsNullOrEmpty(conductorCat) && !conductorCat.Equals("Cancel"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device2LiveTensionLabel.Text = conductorCat; //Specify the device that was manually connected
                    // Requires at least two saved dynamometers.
                    App.SavedDynos[1].btDevice.Nickname = conductorCat;
                    ReadLiveData();
                });
            }
        }
        /// <summary>
        /// Same flow for slot 2 and the third label.
        /// </summary>
        async void Device3LiveTensionLabel_Clicked() //Dynamometer selection for reading
        {
            string conductorCat = await DisplayActionSheet("Conductor Category", "Cancel", null, ConductorCategories);
            if (conductorCat != null && !String.IsNullOrEmpty(conductorCat) && !conductorCat.Equals("Cancel"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device3LiveTensionLabel.Text = conductorCat; //Specify the device that was manually connected
                    // Requires at least three saved dynamometers.
                    App.SavedDynos[2].btDevice.Nickname = conductorCat;
                    ReadLiveData();
                });
            }
        }
        /// <summary>
        /// Same flow for slot 3 and the fourth label.
        /// </summary>
        async void Device4LiveTensionLabel_Clicked() //Dynamometer selection for reading
        {
            string conductorCat = await DisplayActionSheet("Conductor Category", "Cancel", null, ConductorCategories);
            if (conductorCat != null && !String.IsNullOrEmpty(conductorCat) && !conductorCat.Equals("Cancel"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device4LiveTensionLabel.Text = conductorCat; //Specify the device that was manually connected
                    // Requires at least four saved dynamometers.
                    App.SavedDynos[3].btDevice.Nickname = conductorCat;
                    ReadLiveData();
                });
            }
        }
        /// <summary>
        /// The null check lets this run even when no disconnector was ever assigned.
        /// </summary>
        private void ClearSubscriptions()
        {
            // Disposing releases every status subscription the constructor made.
            if (disconnector != null)
                disconnector.Dispose();
        }

        //Remove subscription when leaving page
        async void CalculatePage_Disappearing(Object sender, EventArgs e)
        {
            // Any exception here is caught so the page can still leave.
            try
            {
                // If the last open page setting still names "Sag & Tension", live reading and
                // subscriptions are left running. A null setting throws here and is handled by the
                // catch.
                if (!Settings.LastOpenPageSettings.Equals("Sag & Tension"))
                {
                    //Stop reading tension
                    Settings.ReadingLiveDataSettings = false;
                    // The reading flag is cleared before unsubscribing, and every saved
                    // dynamometer is unsubscribed, not only the four shown as labels.
                    for (int i = 0; i < App.SavedDynos.Count; i++)
                    {
                        App.SavedDynos[i].UnsubscribeFromUpdates(); //Remove subscription when done
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported only when a connection is available; otherwise the exception
                // is dropped.
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion,
                        "CalculatePage CalculatePage_Disappearing", CurrentLineNumberHelper.LineNumber()); //Error Reporting
            }
        }
    }
}
