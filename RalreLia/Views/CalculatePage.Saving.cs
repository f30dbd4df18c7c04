/*
 * Builds and stores sag and tension field records for the calculate page, and keeps its conductor
 * and ruling span pickers and its buttons in line with the settings. SaveRecord looks up the
 * selected conductor's row and picks a conductor category, either from the user or from the
 * dynamometer's nickname. It then numbers the record, copies the page inputs and displayed
 * results, and derives installed sag, tension and return wave time from whichever one was logged.
 * After asking about any tolerance breach, it appends the record to the stored list.
 * FillConductorPicker builds its query from the line filter settings and the standard's conductor
 * references. FillRulingSpanPicker needs a conductor already selected, and CheckInputs and
 * ClearPastResults gate the calculate and save buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreLia.Helpers;
using Xamarin.Essentials;
using Plugin.BluetoothLE;
using RalreLia.Models;

namespace RalreLia.Views
{
    /// <summary>
    /// Page to hold the fields needed to perform sag and ten calculations
    /// </summary>
    public partial class CalculatePage : ContentPage
    {
        /// <summary>
        /// Builds a sag and tension record from the current inputs and saves it
        /// </summary>
        /// <returns>boolean</returns>
        private async Task<bool> SaveRecord(string liveTension, bool dynoTension, double latitude, double longitude, double installedTemp, Dynamometer dynamometer)
        {
            //get conductor reference
            string sqlStatement = "Select * From Conductor Where Description = '" + ConductorPicker.SelectedItem.ToString().Replace("'", "''") + "'";
            // Single quotes in the description are doubled so the name stays inside the SQL string
            // literal; the first matching row supplies the type flags below and, later, the weight
            // used to derive installed values.
            IList<Conductor> list = databaseConnection.ExecuteSqlStatementOnConductor(sqlStatement);

            string conductorCategory = "";

            // Each flag on the conductor row adds its categories, so one conductor can offer
            // several, for example a row with PrimaryLine and Neutral set yields the three primary
            // phases plus Neutral.
            List<string> conductorCategories = new List<string>();

            if (list[0].PrimaryLine)
            {
                conductorCategories.Add("Primary Phase A");
                conductorCategories.Add("Primary Phase B");
                conductorCategories.Add("Primary Phase C");
            }
            if (list[0].Neutral)
            {
                conductorCategories.Add("Neutral");
            }
            // Multiplex chooses between one combined entry and three phase entries for secondary
            // and service lines.
            if (list[0].SecondaryLine && list[0].Multiplex)
            {
                conductorCategories.Add("Secondary Multiplex");
            }
            if (list[0].SecondaryLine && !list[0].Multiplex)
            {
                conductorCategories.Add("Secondary Phase A");
                conductorCategories.Add("Secondary Phase B");
                conductorCategories.Add("Secondary Phase C");
            }
            if (list[0].Service && list[0].Multiplex)
            {
                conductorCategories.Add("Service Multiplex");
            }
            if (list[0].Service && !list[0].Multiplex)
            {
                conductorCategories.Add("Service Phase A");
                conductorCategories.Add("Service Phase B");
                conductorCategories.Add("Service Phase C");
            }
            if (list[0].Shield)
            {
                conductorCategories.Add("Shield");
            }
            if (list[0].SpacerCable)
            {
                conductorCategories.Add("Spacer Primary Phase A");
                conductorCategories.Add("Spacer Primary Phase B");
                conductorCategories.Add("Spacer Primary Phase C");
            }
            if (list[0].SpacerMessenger)
            {
                conductorCategories.Add("Messenger");
            }
            if (list[0].AerialCable)
            {
                conductorCategories.Add("Aerial Cable");
            }

            // A dynamometer save never prompts; a manual save prompts only when there is a real
            // choice.
            if (!dynoTension)
            {
                if (conductorCategories.Count > 1)
                {
                    // DisplayActionSheet returns the tapped button text, so pressing Cancel comes
                    // back as the string "Cancel", and dismissing the sheet can give null.
                    conductorCategory = await DisplayActionSheet("Conductor Category", "Cancel", null, conductorCategories.ToArray());

                    if (conductorCategory == null || string.IsNullOrEmpty(conductorCategory) || conductorCategory.Equals("Cancel"))
                    {
                        Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", "Record was not saved!", "OK"); });
                        return false;
                    }
                }
                else if (conductorCategories.Count > 0)
                {
                    conductorCategory = conductorCategories[0];
                }
            }
            else
            {
                // For dynamometer saves the device nickname is recorded as the category, telling
                // records from several dynamometers apart.
                conductorCategory = dynamometer.btDevice.Nickname;
            }

            // The full stored list is loaded here because the new record is appended to it and the
            // whole list is written back at the end.
            IList<SagTensionRecord> recordList = SagTensionRecord.GetSagTenRecordList(databaseConnection);

            double rulingSpan;

            if (Settings.CustomRulingSpansSettings)
            {
                rulingSpan = Convert.ToDouble(RulingSpanEntry.Text);
            }
            else
            {
                rulingSpan = Convert.ToDouble(RulingSpanPicker.SelectedItem.ToString());
            }

            //save record
            SagTensionRecord sagTenRecord = new SagTensionRecord();
            // The counter is stored before any later check can abandon the save, so a cancelled or
            // failed save still uses up its number and saved IDs can have gaps. It also passes
            // today's stored records, as the new-day reset repeats while the check-in cannot run.
            sagTenRecord.IDNumber = Math.Max(Settings.HighestRecordIdSettings + 1, GetNextAvailableIdForSagTenRecord(recordList.Where(r => r.Date == String.Format("{0:MM-dd-yyyy}", DateTime.Today.Date)).ToList()));
            Settings.HighestRecordIdSettings = sagTenRecord.IDNumber;
            sagTenRecord.Time = String.Format("{0:HH:mm:ss}", DateTime.Now);
            sagTenRecord.Date = String.Format("{0:MM-dd-yyyy}", DateTime.Today.Date);
            // The ID joins the device UUID, the date and the day's number, for example
            // UUID-03-14-2024-11.
            sagTenRecord.ID = App.UUID + "-" + sagTenRecord.Date + "-" + sagTenRecord.IDNumber;
            sagTenRecord.Conductor = ConductorPicker.SelectedItem.ToString();
            sagTenRecord.ConductorCategory = conductorCategory;
            if (!Settings.CustomRulingSpansSettings)
            {
                sagTenRecord.RulingSpan = double.Parse(RulingSpanPicker.SelectedItem.ToString());
            }
            else
            {
                sagTenRecord.RulingSpan = double.Parse(RulingSpanEntry.Text);
            }
            double doubleReturn;
            // An empty or unparseable target span falls back to the ruling span, so a 250 ft
            // ruling span with a blank target span gives a target span of 250.
            if (!string.IsNullOrEmpty(TargetSpanEntry.Text) && Double.TryParse(TargetSpanEntry.Text, out doubleReturn))
            {
                sagTenRecord.TargetSpan = double.Parse(TargetSpanEntry.Text);
            }
            else
            {
                sagTenRecord.TargetSpan = sagTenRecord.RulingSpan;
            }
            sagTenRecord.NESCLoadingDistrict = LoadingDistrictPicker.SelectedItem.ToString();
            sagTenRecord.LoadingDistrictStandard = "NESC";
            // Standards code 1 records GO-95; every other code value is recorded as NESC.
            if (Settings.StandardsCodeSettings == 1)
            {
                sagTenRecord.LoadingDistrictStandard = "GO-95";
            }
            // The before or after attachment suffix from the helper is appended to the picker
            // text, so the stored condition carries both parts.
            sagTenRecord.SagCondition = SagConditionPicker.SelectedItem.ToString() + GetSagConditionStringforBeforeOrAfterSag(beforeOrAfterAttachmentStr);
            sagTenRecord.DesignTemp = double.Parse(TemperatureEntry.Text);
            sagTenRecord.InstalledTemp = installedTemp;
            sagTenRecord.Latitude = latitude;
            sagTenRecord.Longitude = longitude;

            // A work point ending in %, *, ! or _ gets a trailing space, for example "WP12%" is
            // stored as "WP12% "; any other ending and empty text are stored as typed.
            if (WorkPointEntry.Text.Length > 0)
            {
                string lastCharWP = WorkPointEntry.Text.Substring(WorkPointEntry.Text.Length - 1);

                if (lastCharWP.Equals("%") || lastCharWP.Equals("*") || lastCharWP.Equals("!") || lastCharWP.Equals("_"))
                {
                    sagTenRecord.WorkPoint = WorkPointEntry.Text + " ";
                }
                else
                {
                    sagTenRecord.WorkPoint = WorkPointEntry.Text;
                }
            }
            else
            {
                sagTenRecord.WorkPoint = WorkPointEntry.Text;
            }

            // The displayed result text is parsed back to pounds; a NaN result means the result
            // cannot be read and the save is abandoned.
            double targetTension = ConvertTensionStringToPounds(TargetTensionResult.Text);

            if (double.IsNaN(targetTension))
            {
                if (!dynoTension)
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", "Record could not be saved!", "OK"); });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", dynamometer.btDevice.Nickname + " Record could not be saved!", "OK"); });
                }
                return false;
            }
            else if (lastCalculatedTension > 0)
            {
                sagTenRecord.TargetTension = lastCalculatedTension;
            }
            else
            {
                sagTenRecord.TargetTension = targetTension;
            }

            // Sag follows the same rule as tension: NaN from the display aborts, and a positive
            // lastCalculatedSag is preferred over the parsed text.
            double targetSag = ConvertSagStringToFeet(TargetSagResult.Text);

            if (double.IsNaN(targetSag))
            {
                if (!dynoTension)
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", "Record could not be saved!", "OK"); });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", dynamometer.btDevice.Nickname + " Record could not be saved!", "OK"); });
                }
                return false;
            }
            else if (lastCalculatedSag > 0)
            {
                sagTenRecord.TargetSag = lastCalculatedSag;
            }
            else
            {
                sagTenRecord.TargetSag = targetSag;
            }

            // Return wave time is only read when a wave count is set; otherwise it is stored as
            // NaN while the count is still recorded.
            if (Settings.ReturnWavesSettings > 0)
            {
                double targetWaveTime = ConvertReturnWaveTimeStringToTime(ReturnWavesResult.Text);

                if (double.IsNaN(targetWaveTime))
                {
                    if (!dynoTension)
                    {
                        Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", "Record could not be saved!", "OK"); });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", dynamometer.btDevice.Nickname + " Record could not be saved!", "OK"); });
                    }
                    return false;
                }
                else if (lastCalculatedWaveTime > 0)
                {
                    sagTenRecord.TargetWaveTime = lastCalculatedWaveTime;
                }
                else
                {
                    sagTenRecord.TargetWaveTime = targetWaveTime;
                }
                sagTenRecord.ReturnWaveCount = Settings.ReturnWavesSettings;
            }
            else
            {
                sagTenRecord.TargetWaveTime = double.NaN;
                sagTenRecord.ReturnWaveCount = Settings.ReturnWavesSettings;
            }

            // The installed value comes from the visible entry (source "User"), or else from the
            // live dynamometer reading (source "Dynamometer"), or else is empty.
            if (InstalledValueEntry.IsVisible)
            {
                sagTenRecord.InstalledValue = InstalledValueEntry.Text;
                sagTenRecord.InstalledValueSource = "User";
            }
            else if (dynoTension)
            {
                sagTenRecord.InstalledValue = liveTension;
                sagTenRecord.InstalledValueSource = "Dynamometer";
                // A missing live reading does not stop the save by itself; the user decides, and a
                // Yes keeps going with an empty installed value.
                if (string.IsNullOrEmpty(liveTension))
                {
                    bool save = await DisplayAlert("Error", "Unable to get Live Tension reading for " + dynamometer.btDevice.Nickname + ". Would you still like to save the record?", "Yes", "No");
                    if (!save)
                    {
                        return false;
                    }
                }
            }
            else
            {
                sagTenRecord.InstalledValue = "";
            }

            // All three conversions run on the same text; the chain below uses the first that is
            // not NaN, checking sag, then tension, then return wave time, and derives the other
            // two from it.
            sagTenRecord.InstalledSag = ConvertSagStringToFeet(sagTenRecord.InstalledValue);
            sagTenRecord.InstalledTension = ConvertTensionStringToPounds(sagTenRecord.InstalledValue);
            sagTenRecord.InstalledWaveTime = ConvertReturnWaveTimeStringToTime(sagTenRecord.InstalledValue);

            if (!string.IsNullOrEmpty(sagTenRecord.InstalledValue))
            {
                // The conductor row is needed here for its weight in the sag and tension formulas,
                // so an empty lookup ends the save.
                if (list.Count < 1)
                {
                    if (!dynoTension)
                    {
                        Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", "Record could not be saved!", "OK"); });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => { DisplayAlert("Not Saved", dynamometer.btDevice.Nickname + " Record could not be saved!", "OK"); });
                    }
                    return false;
                }

                string inputType = "Logged Tension";

                if (!double.IsNaN(sagTenRecord.InstalledSag))
                {
                    // Tension is computed from the logged sag with the conductor weight over the
                    // target span, not the ruling span.
                    sagTenRecord.InstalledTension = CalculateTension(sagTenRecord.InstalledSag, list[0].Weight, sagTenRecord.TargetSpan);
                    sagTenRecord.InstalledWaveTime = CalculateReturnWaveTime(sagTenRecord.InstalledSag);
                    inputType = "Logged Sag";
                }
                else if (!double.IsNaN(sagTenRecord.InstalledTension))
                {
                    sagTenRecord.InstalledSag = CalculateSagFromTension(sagTenRecord.InstalledTension, list[0].Weight, sagTenRecord.TargetSpan);
                    sagTenRecord.InstalledWaveTime = CalculateReturnWaveTime(sagTenRecord.InstalledSag);
                    inputType = "Logged Tension";
                }
                else if (!double.IsNaN(sagTenRecord.InstalledWaveTime))
                {
                    sagTenRecord.InstalledSag = CalculateSagFromReturnWaveTime(sagTenRecord.InstalledWaveTime);
                    sagTenRecord.InstalledTension = CalculateTension(sagTenRecord.InstalledSag, list[0].Weight, sagTenRecord.TargetSpan);
                    inputType = "Logged Return Wave Time";
                }

                // When the user entered exactly the displayed target sag, the displayed target
                // tension is recorded rather than a tension recomputed from that sag.
                if(inputType.Contains("Sag") && TargetSagResult.Text.Equals(InstalledValueEntry.Text))
                {
                    sagTenRecord.InstalledTension = ConvertTensionStringToPounds(TargetTensionResult.Text);
                }

                // The first check compares installed tension with the target tension; only when
                // that passes and an installed temperature is known does the temperature check
                // run.
                if (!CheckIfTensionInsideTolerance(sagTenRecord.TargetTension, sagTenRecord.InstalledTension))
                {
                    if (!dynoTension)
                    {
                        bool save = await DisplayAlert("Warning", inputType + " is outside of tolerance limits. Would you still like to save the record?", "Yes", "No");
                        if (!save)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        bool save = await DisplayAlert("Warning", inputType + " is outside of tolerance limits. Would you still like to save the " + dynamometer.btDevice.Nickname + " Record?", "Yes", "No");
                        if (!save)
                        {
                            return false;
                        }
                    }
                }
                else if(!double.NaN.Equals(sagTenRecord.InstalledTemp))
                {
                    // Tension is recalculated for the installed temperature truncated to whole
                    // degrees, so 72.9°F is looked up as 72°F.
                    double tempCalculatedTension = CalculateTension(sagTenRecord.Conductor, sagTenRecord.SagCondition, sagTenRecord.RulingSpan, sagTenRecord.TargetSpan, (int)sagTenRecord.InstalledTemp);
                    // A result equal to double.Epsilon skips the temperature comparison entirely.
                    if (!double.Epsilon.Equals(tempCalculatedTension))
                    {
                        // This warns when the installed tension fits the design temperature but
                        // not the temperature at the location.
                        if (!CheckIfTensionInsideTolerance(tempCalculatedTension, sagTenRecord.InstalledTension))
                        {
                            if (!dynoTension)
                            {
                                bool save = await DisplayAlert("Warning", "A difference in target temperature (" + sagTenRecord.DesignTemp + "°F) versus the location's temperature (" + ((int)sagTenRecord.InstalledTemp) + "°F) has caused the " + inputType + " to be outside of tolerance limits. It is recommended that the conductor temperature be verified and if the conductor temperature is different from the original target temperature, update the target temperature and re-calculate the sag and tension. Would you still like to save the record?", "Yes", "No");
                                if (!save)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                bool save = await DisplayAlert("Warning", "A difference in target temperature (" + sagTenRecord.DesignTemp + "°F) versus the location's temperature (" + ((int)sagTenRecord.InstalledTemp) + "°F) has caused the " + inputType + " to be outside of tolerance limits. It is recommended that the conductor temperature be verified and if the conductor temperature is different from the original target temperature, update the target temperature and re-calculate the sag and tension. Would you still like to save the " + dynamometer.btDevice.Nickname + " Record?", "Yes", "No");
                                if (!save)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                }
            }


            // Infinite derived values are stored as NaN, so only finite numbers or NaN reach the
            // saved record.
            if (double.IsInfinity(sagTenRecord.InstalledTension))
            {
                sagTenRecord.InstalledTension = Double.NaN;
            }
            if (double.IsInfinity(sagTenRecord.InstalledSag))
            {
                sagTenRecord.InstalledSag = Double.NaN;
            }
            if (double.IsInfinity(sagTenRecord.InstalledWaveTime))
            {
                sagTenRecord.InstalledWaveTime = Double.NaN;
            }

            sagTenRecord.UserEmail = Settings.EmailSettings;
            sagTenRecord.UIDeviceId = App.UUID;
            sagTenRecord.DeviceName = DeviceInfo.Name;

            // Device details are only filled for dynamometer saves and stay unset for manual ones.
            if (dynoTension)
            {
                if (!string.IsNullOrEmpty(dynamometer.btDevice.SerialNumber))
                {
                    sagTenRecord.DynoSerialNumber = dynamometer.btDevice.SerialNumber;
                }
                else
                {
                    // A device without a serial number is recorded with serial "1".
                    sagTenRecord.DynoSerialNumber = "1";
                }
                sagTenRecord.FirmwareVersion = dynamometer.btDevice.Firmware;
                // A load limit of 0 is stored as NaN instead of zero.
                if (dynamometer.btDevice.LoadLimit != 0)
                {
                    sagTenRecord.DynoLoadLimit = dynamometer.btDevice.LoadLimit;
                }
                else
                {
                    sagTenRecord.DynoLoadLimit = Double.NaN;
                }
                sagTenRecord.CalibrationDueDate = dynamometer.btDevice.CalibrationDate;
            }

            sagTenRecord.AppVersion = Settings.VersionSettings;

            // The new record is appended to the list read at the start and the whole list is saved
            // in one call.
            recordList.Add(sagTenRecord);
            SagTensionRecord.SaveSagTensionList(recordList);
            return true;
        }

        /// <summary>
        /// Gets next available ID for Sag_Tension record
        /// </summary>
        /// <param name="list">list of sag and tension records</param>
        /// <returns>long</returns>
        public static long GetNextAvailableIdForSagTenRecord(List<SagTensionRecord> list)
        {
            // Returns one more than the highest IDNumber in the list, or 0 for an empty list; for
            // IDs 3, 7 and 5 the loop ends with 8, whatever the order.
            long result = 0;
            foreach (SagTensionRecord sagTenRecord in list)
            {
                if (sagTenRecord.IDNumber >= result)
                {
                    result = sagTenRecord.IDNumber + 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Fills Conductor picker box
        /// </summary>
        private void FillConductorPicker()
        {
            // The selection is reset before the items are cleared so no stale index points into
            // the emptied list.
            ConductorPicker.SelectedIndex = -1;
            ConductorPicker.Items.Clear();
            //get conductor info
            List<float> refList = databaseConnection.GetConductorRefsUsingStandard(Settings.StandardsCodeSettings);

            string sqlStatement = "Select * From Conductor";

            // Each enabled line filter adds one ORed condition, so a row matching any enabled type
            // passes.
            string all = "";

            if (Settings.LineFilterPrimarySettings)
            {
                all += "PrimaryLine = 1";
            }
            if (Settings.LineFilterNeutralSettings)
            {
                if (!String.IsNullOrEmpty(all))
                {
                    all += " OR ";
                }
                all += "Neutral = 1";
            }
            if (Settings.LineFilterSecondarySettings)
            {
                if (!String.IsNullOrEmpty(all))
                {
                    all += " OR ";
                }
                all += "SecondaryLine = 1";
            }
            if (Settings.LineFilterServiceSettings)
            {
                if (!String.IsNullOrEmpty(all))
                {
                    all += " OR ";
                }
                all += "Service = 1";
            }
            if (Settings.LineFilterShieldSettings)
            {
                if (!String.IsNullOrEmpty(all))
                {
                    all += " OR ";
                }
                all += "Shield = 1";
            }
            if (Settings.LineFilterSpacerPhaseSettings)
            {
                if (!String.IsNullOrEmpty(all))
                {
                    all += " OR ";
                }
                all += "SpacerCable = 1";
            }
            if (Settings.LineFilterSpacerMessengerSettings)
            {
                if (!String.IsNullOrEmpty(all))
                {
                    all += " OR ";
                }
                all += "SpacerMessenger = 1";
            }
            if (Settings.LineFilterAerialCableSettings)
            {
                if (!String.IsNullOrEmpty(all))
                {
                    all += " OR ";
                }
                all += "AerialCable = 1";
            }

            if (!String.IsNullOrEmpty(all))
            {
                // Example with primary and neutral on and references 1 and 2: Select * From
                // Conductor Where (PrimaryLine = 1 OR Neutral = 1) AND (Reference = 1 or Reference
                // = 2) Order By Sort.
                sqlStatement = sqlStatement + " Where (" + all + ")";
            }

            // The reference list is added as an AND group of ORed references, or as the Where
            // clause when no filter is on. An empty list adds no reference limit.
            string refstr = "";
            for (int i = 0; i < refList.Count; i++)
            {
                if (i == 0)
                {
                    refstr = refstr + (String.IsNullOrEmpty(all) ? " Where" : " AND") + " (Reference = " + refList[i].ToString();
                }
                else
                {
                    refstr = refstr + " or Reference = " + refList[i].ToString();
                }
            }
            if (!string.IsNullOrEmpty(refstr))
            {
                refstr = refstr + ")";
                sqlStatement = sqlStatement + refstr;
            }

            // Ordering by Sort sets the order the conductors appear in the picker.
            sqlStatement = sqlStatement + " Order By Sort";

            IList<Conductor> conductorDesc = databaseConnection.ExecuteSqlStatementOnConductor(sqlStatement);

            // With every filter off, the query has no type condition and can return rows, so this
            // second test still disables the pickers in that case.
            if (conductorDesc.Count < 1 || (!Settings.LineFilterPrimarySettings &&
                !Settings.LineFilterNeutralSettings && !Settings.LineFilterSecondarySettings &&
                !Settings.LineFilterServiceSettings && !Settings.LineFilterShieldSettings &&
                !Settings.LineFilterSpacerPhaseSettings && !Settings.LineFilterSpacerMessengerSettings &&
                !Settings.LineFilterAerialCableSettings))
            {
                // Disabling the ruling span picker too keeps the user from choosing spans with no
                // conductor available.
                ConductorPicker.IsEnabled = false;
                RulingSpanPicker.IsEnabled = false;
                DisplayAlert("Error", "No conductors found! Check conductor filter settings!", "OK");
                return;
            }
            else
            {
                ConductorPicker.IsEnabled = true;
                RulingSpanPicker.IsEnabled = true;
            }

            //we're going to add all of the conductors in the resultset to the picker
            foreach (Conductor conductor in conductorDesc)
            {
                ConductorPicker.Items.Add(conductor.Description);
            }
        }

        /// <summary>
        /// Fills Ruling Span picker box
        /// </summary>
        private void FillRulingSpanPicker()
        {
            // The previously chosen span is kept as a whole number so it can be reselected after
            // the list is rebuilt.
            int previousRulingSpan = 0;

            if (RulingSpanPicker.SelectedIndex > -1)
            {
                previousRulingSpan = Convert.ToInt32(RulingSpanPicker.SelectedItem.ToString());
            }

            // Clearing the items and selection first means an early return below leaves the picker
            // empty and unselected.
            RulingSpanPicker.Items.Clear();
            RulingSpanPicker.SelectedIndex = -1;
            RulingSpanPicker.SelectedItem = "";


            //get currently selected conductor reference
            //query for all ruling spans in the selected conductor
            string sqlStatement = "Select Reference From Conductor Where Description = '" + ConductorPicker.SelectedItem.ToString().Replace("'", "''") + "'";

            IList<Conductor> list = databaseConnection.ExecuteSqlStatementOnConductor(sqlStatement);

            if (list.Count < 1)
            {
                return;
            }

            // Spans are listed once each, ascending, for the conductor's reference, the current
            // loading zone and the current standard; a null zone yields an empty zone value in the
            // query.
            sqlStatement = "Select Distinct RulingSpan From Sag_Tension Where ConductorReference = " + list[0].Reference.ToString() + " And LoadingZone = '" + GetLoadingDistrictZone()?.Replace("'", "''") + "' And Standard = " + Settings.StandardsCodeSettings.ToString() + " Order By RulingSpan Asc";

            IList<Sag_Tension> sagTenList = databaseConnection.ExecuteSqlStatementOnSagTension(sqlStatement);

            if (sagTenList.Count < 1)
            {
                // Fallback wording is used when no district or enabled conductor is selected, so
                // the alert still reads as a sentence.
                string loadingDistrict = "selected";
                if(LoadingDistrictPicker.SelectedIndex > -1 && LoadingDistrictPicker.SelectedItem != null)
                {
                    loadingDistrict = LoadingDistrictPicker.SelectedItem.ToString();
                }

                string conductor = "selected conductor";
                if(ConductorPicker.IsEnabled && ConductorPicker.SelectedIndex > -1 && ConductorPicker.SelectedItem != null)
                {
                    conductor = ConductorPicker.SelectedItem.ToString();
                }

                RulingSpanPicker.IsEnabled = false;
                DisplayAlert("Error", "No ruling spans found for " + conductor + " in NESC " + loadingDistrict + " Loading District!", "OK");
                return;
            }
            else
            {
                RulingSpanPicker.IsEnabled = true;
            }

            //we're going to add all of the ruling spans in the resultset to the picker
            for (int i = 0; i < sagTenList.Count; i++)
            {

                RulingSpanPicker.Items.Add(sagTenList[i].RulingSpan.ToString());

                // A span equal to the previously chosen one restores the selection.
                if (sagTenList[i].RulingSpan == previousRulingSpan)
                {
                    RulingSpanPicker.SelectedIndex = i+1;
                }

            }
        }

        /// <summary>
        /// Check inputs are correct to make calculation
        /// </summary>
        /// <returns></returns>
        private bool CheckInputs()
        {
            int temp;

            // The two modes check different fields: fixed spans need a conductor, a chosen span
            // and an integer temperature; custom spans need a conductor and an integer span above
            // zero.
            if (!Settings.CustomRulingSpansSettings)
            {
                if (ConductorPicker.SelectedIndex > -1 && RulingSpanPicker.SelectedIndex > -1 && Int32.TryParse(TemperatureEntry.Text, out temp))
                {
                    CalculateButton.IsEnabled = true;
                    return true;
                }
                else
                {
                    // On failure the save button and installed value entry are hidden as well, so
                    // no record can be saved from inputs that cannot be calculated.
                    CalculateButton.IsEnabled = false;
                    SaveButton.IsEnabled = false;
                    SaveButton.IsVisible = false;
                    MakeInstalledValueInvisible();
                    return false;
                }
            }
            else
            {
                if (ConductorPicker.SelectedIndex > -1 && Int32.TryParse(RulingSpanEntry.Text, out temp) && Convert.ToDouble(RulingSpanEntry.Text) > 0)
                {
                    CalculateButton.IsEnabled = true;
                    return true;
                }
                else
                {
                    CalculateButton.IsEnabled = false;
                    SaveButton.IsEnabled = false;
                    SaveButton.IsVisible = false;
                    MakeInstalledValueInvisible();
                    return false;
                }
            }
        }


        /// <summary>
        /// Clears past result fields
        /// </summary>
        private void ClearPastResults()
        {
            // SaveRecord reads these result texts, so save stays hidden and disabled until a new
            // calculation fills them again.
            TargetSagResult.Text = "";
            TargetTensionResult.Text = "";
            ReturnWavesResult.Text = "";
            SaveButton.IsEnabled = false;
            SaveButton.IsVisible = false;
            InstalledValueEntry.Text = "";
            MakeInstalledValueInvisible();
        }
        
    }
}
