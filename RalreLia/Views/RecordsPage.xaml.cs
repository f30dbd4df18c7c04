/*
 * Shows saved sag-and-tension records one at a time, lets the user page through, delete or redo
 * them, and exports them by email or as a KML map file. The list in records is loaded from the
 * database whenever RecordsPage_Appearing runs, and every handler reads that list.
 * CurrentRecordNumberEntry holds the 1-based number of the shown record, and DisplayRecord writes
 * that number back after filling the labels. Deleting and redoing remove the record from the list,
 * save it, then reload it before choosing a neighbour to show. Each handler catches its own
 * exceptions and reports them through client, with the handler's name as context, when
 * NetworkTools finds a connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreLia.Helpers;
using RalreLia.Models;
using System.Linq;
using Newtonsoft.Json;
using System.Xml.Linq;

namespace RalreLia.Views
{
    public partial class RecordsPage : ContentPage
    {
        /// <summary>
        /// Records as last loaded from the database; list indexes are 0-based, while the entry
        /// shows index + 1.
        /// </summary>
        private List<SagTensionRecord> records = new List<SagTensionRecord>();
        /// <summary>
        /// Used only to send details of caught exceptions, and only after NetworkTools reports an
        /// internet connection.
        /// </summary>
        private DotNetQuickStart client = new DotNetQuickStart();
        /// <summary>
        /// Passed to SagTensionRecord.GetSagTenRecordList each time the list is reloaded.
        /// </summary>
        private DatabaseCommands databaseConnection = new DatabaseCommands();

        public RecordsPage()
        {
            // InitializeComponent builds the XAML-named controls that every other method touches;
            // an exception here is reported rather than rethrown, so construction still completes.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage Constructor");
            }
        }

        /// <summary>
        /// Scales padding, spacing and font sizes to App.DisplayScreenHeight, and does nothing
        /// while that height is zero or negative.
        /// </summary>
        private void RecordsPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (App.DisplayScreenHeight > 0)
                {
                    // Padding and spacing are one thirtieth of the height, clamped to 15..40; for
                    // example, a height of 900 gives 30, while 300 gives 10, which is raised to
                    // 15.
                    double paddingSize = App.DisplayScreenHeight / 30;
                    if (paddingSize < 15)
                        paddingSize = 15;
                    if (paddingSize > 40)
                        paddingSize = 40;
                    ParentStack.Padding = new Thickness(paddingSize);
                    ParentStack.Spacing = paddingSize;

                    // Fonts use one fortieth of the height, clamped to 15..30; a height of 900
                    // gives 22.5, and 1600 gives 40, which is lowered to 30.
                    double fontSize = App.DisplayScreenHeight / 40;
                    if (fontSize < 15)
                        fontSize = 15;
                    else if (fontSize > 30)
                        fontSize = 30;
                    // The same size goes to each tag/value label pair, the record-number entry,
                    // the count label and both buttons. A control not listed here keeps its XAML
                    // font size.
                    TimeTagLabel.FontSize = fontSize;
                    TimeLabel.FontSize = fontSize;
                    DateTagLabel.FontSize = fontSize;
                    DateLabel.FontSize = fontSize;
                    ConductorTagLabel.FontSize = fontSize;
                    ConductorLabel.FontSize = fontSize;
                    RulingSpanTagLabel.FontSize = fontSize;
                    RulingSpanLabel.FontSize = fontSize;
                    TargetSpanTagLabel.FontSize = fontSize;
                    TargetSpanLabel.FontSize = fontSize;
                    NESCLoadingDistrictTagLabel.FontSize = fontSize;
                    NESCLoadingDistrictLabel.FontSize = fontSize;
                    SagConditionTagLabel.FontSize = fontSize;
                    SagConditionLabel.FontSize = fontSize;
                    DesignTempTagLabel.FontSize = fontSize;
                    DesignTempLabel.FontSize = fontSize;
                    WorkPointTagLabel.FontSize = fontSize;
                    WorkPointLabel.FontSize = fontSize;
                    TensionTagLabel.FontSize = fontSize;
                    TargetInstalledTensionLabel.FontSize = fontSize;
                    SagTagLabel.FontSize = fontSize;
                    TargetInstalledSagLabel.FontSize = fontSize;
                    WaveTimeTagLabel.FontSize = fontSize;
                    TargetInstalledWaveTimeLabel.FontSize = fontSize;
                    InstalledValueTagLabel.FontSize = fontSize;
                    InstalledValueLabel.FontSize = fontSize;
                    CurrentRecordNumberEntry.FontSize = fontSize;
                    OfLabel.FontSize = fontSize;
                    RecordCountLabel.FontSize = fontSize;
                    SendButton.FontSize = fontSize;
                    RedoButton.FontSize = fontSize;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage SizeChanged");
            }
        }

        private void RecordsPage_Appearing(object sender, EventArgs e)
        {
            try
            {
                // The list is reloaded on every call rather than once in the constructor, so the
                // page reflects the stored records each time it runs.
                records = SagTensionRecord.GetSagTenRecordList(databaseConnection).ToList<SagTensionRecord>();
                // DisplayRecord returns without touching any label when the list is empty.
                DisplayRecord(0);
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage RecordsPage_Appearing");
            }
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            try
            {
                // Only a shown record (number 1 to Count in the entry) can be deleted.
                if (records.Count < 1 || !int.TryParse(CurrentRecordNumberEntry.Text, out int shownRecordNumber) || shownRecordNumber < 1 || shownRecordNumber > records.Count)
                    return;
                // DisplayAlert yields a task of the user's Yes/No choice. ContinueWith may run off
                // the UI thread, so the removal and relabelling are posted back with
                // BeginInvokeOnMainThread.
                DisplayAlert("Delete Record", "Are you sure you want to delete this record?", "Yes", "No").ContinueWith(t =>
                 {
                     if (t.Result)
                     {
                         Device.BeginInvokeOnMainThread(() =>
                         {
                             // The entry is read again inside the posted action, after the user
                             // has answered, and turned into a 0-based index; for example, entry
                             // "3" gives index 2.
                             int currentRecordIndex = Convert.ToInt16(CurrentRecordNumberEntry.Text) - 1;
                             // Removing the record from the in-memory list and saving that list is
                             // what deletes it; the list is then reloaded so records matches what
                             // was stored.
                             records.RemoveAt(currentRecordIndex);
                             SagTensionRecord.SaveSagTensionList(records);
                             records = SagTensionRecord.GetSagTenRecordList(databaseConnection).ToList<SagTensionRecord>();
                             // Chooses what to show after removal. With 5 records and record 3
                             // deleted, index 2 is below the new count 4, so the record that moved
                             // into that slot is shown. Deleting the last of 5 (index 4) leaves
                             // count 4, so index 3 is shown. When the deleted index is 0 or 1 and
                             // nothing sits there any more, record 0 is shown if any remain;
                             // otherwise the labels are cleared.
                             if (currentRecordIndex < records.Count)
                                 DisplayRecord(currentRecordIndex);
                             else if (currentRecordIndex - 1 > 0)
                             {
                                 DisplayRecord(currentRecordIndex - 1);
                             }
                             else if (records.Count > 0)
                             {
                                 DisplayRecord(0);
                             }
                             else
                             {
                                 ClearDisplay();
                             }
                         });
                     }
                 });
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage OnDeleteClick");
            }
        }

        /// <summary>
        /// Jumps to the first record; the empty check keeps DisplayRecord from being called with
        /// nothing to show.
        /// </summary>
        private void OnSkipBackClick(object sender, EventArgs e)
        {
            try
            {
                if (records.Count < 1)
                    return;
                DisplayRecord(0);
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage OnSkipBackClick");
            }
        }

        /// <summary>
        /// Steps back one record. An empty entry counts as record 1, and a number outside 1..Count
        /// does nothing.
        /// </summary>
        private void OnBackArrowClick(object sender, EventArgs e)
        {
            try
            {
                if (records.Count < 1)
                    return;
                int currentRecordNumber = 1;
                if (!string.IsNullOrEmpty(CurrentRecordNumberEntry.Text))
                    currentRecordNumber = Convert.ToInt32(CurrentRecordNumberEntry.Text);
                if (currentRecordNumber < 1 || currentRecordNumber > records.Count)
                    return;
                // The entry is 1-based and DisplayRecord takes a 0-based index, so record n moves
                // to index n-2, which is record n-1; record 1 has no predecessor and is simply
                // shown again.
                if (currentRecordNumber == 1)
                    DisplayRecord(0);
                else
                    DisplayRecord(currentRecordNumber - 2);
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage OnBackArrowClick");
            }
        }

        /// <summary>
        /// Steps forward one record. Unlike the back arrow, an empty entry counts as 0, so it fails
        /// the range check and nothing happens.
        /// </summary>
        private void OnForwardArrowClick(object sender, EventArgs e)
        {
            try
            {
                if (records.Count < 1)
                    return;
                int currentRecordNumber = 0;
                if (!string.IsNullOrEmpty(CurrentRecordNumberEntry.Text))
                    currentRecordNumber = Convert.ToInt32(CurrentRecordNumberEntry.Text);
                if (currentRecordNumber < 1 || currentRecordNumber > records.Count)
                    return;
                // Record n's successor sits at index n because indexes are 0-based; on the last
                // record the view stays at Count-1. For example, entry 2 of 5 shows index 2, which
                // the entry then displays as 3.
                if (currentRecordNumber == records.Count)
                    DisplayRecord(records.Count - 1);
                else
                    DisplayRecord(currentRecordNumber);
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage OnForwardArrowClick");
            }
        }

        private void OnSkipForwardClick(object sender, EventArgs e)
        {
            try
            {
                if (records.Count < 1)
                    return;
                // The last record is at index Count-1.
                DisplayRecord(records.Count - 1);
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage OnSkipForwardClick");
            }
        }

        /// <summary>
        /// Checks what is typed into the record number and shows the matching record, or clears the
        /// labels when the text names none.
        /// </summary>
        private void CurrentRecordNumberEntryTextChanged(object sender, EventArgs e)
        {
            try
            {
                // With no records, any text is wiped, and the empty-text branch below then clears
                // the labels.
                if (records.Count == 0)
                    CurrentRecordNumberEntry.Text = "";
                if (string.IsNullOrEmpty(CurrentRecordNumberEntry.Text))
                {
                    ClearDisplay();
                    return;
                }
                // Non-numeric text loses its last character, for example "12a" becomes "12", and
                // the method returns without showing a record.
                if (!int.TryParse(CurrentRecordNumberEntry.Text, out int result))
                {
                    CurrentRecordNumberEntry.Text = CurrentRecordNumberEntry.Text.Substring(0, CurrentRecordNumberEntry.Text.Length - 1);
                    return;
                }
                // More than three digits are cut to three, so typing reaches at most record 999;
                // for example, "1234" becomes "123".
                if (CurrentRecordNumberEntry.Text.Length > 3)
                    CurrentRecordNumberEntry.Text = CurrentRecordNumberEntry.Text.Substring(0, 3);
                // A number outside 1..Count, including 0, clears the labels but keeps the entry
                // text, because ClearDisplay resets the entry only when there are no records.
                int currentRecordIndex = Convert.ToInt32(CurrentRecordNumberEntry.Text) - 1;
                if (currentRecordIndex > -1 && currentRecordIndex < records.Count)
                    DisplayRecord(currentRecordIndex);
                else
                    ClearDisplay();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage CurrentRecordNumberEntryTextChanged");
            }
        }

        /// <summary>
        /// Writes all records to a text file and a JSON file, then opens an email with both
        /// attached. It first checks that records exist and that storage permission is held or has
        /// just been granted.
        /// </summary>
        private async void SendButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (records.Count < 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "No records to send!", "OK");
                    });
                    return;
                }

                // Permission is requested only when the check does not return Granted. If the
                // request result lacks a Storage entry, status keeps the checked value and the
                // send is refused below.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }

                if (status != PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Please enable storage services for RalreLia in order to send local records via email.", "OK");
                    });
                    return;
                }

                // On Android the files get no directory prefix; elsewhere they go under
                // FilePath.Path. The same bare file names are later passed to GetFilePath for the
                // attachment paths, so the saved names and the looked-up names must stay the same.
                string basePath = FilePath.Path;
                if (Device.RuntimePlatform.Equals("Android"))
                    basePath = "";
                string textfilePath = Path.Combine(basePath, "RalreLiaDataLog.txt");
                // The text file is a semicolon-separated table built by GenerateTextFileString,
                // and the JSON file is the whole list serialized by Json.NET.
                DependencyService.Get<ISaveAndLoad>().SaveText(textfilePath, GenerateTextFileString(records));
                string jsonPath = Path.Combine(basePath, "RalreLiaDataLog.json");
                DependencyService.Get<ISaveAndLoad>().SaveText(jsonPath, JsonConvert.SerializeObject(records));
                string subject = "RalreLia Records";
                // Attachment paths come from GetFilePath, not from the paths just used for saving.
                var txtattach = DependencyService.Get<ISaveAndLoad>().GetFilePath("RalreLiaDataLog.txt");
                var jsonattach = DependencyService.Get<ISaveAndLoad>().GetFilePath("RalreLiaDataLog.json");
                var email = new EmailMessageBuilder()
                .Subject("RalreLia Records")
                .WithAttachment(txtattach, "Text File")
                .WithAttachment(jsonattach, "JSON File");
                // The subject text is reused as the body.
                email.Body(subject);
                var emailMessenger = CrossMessaging.Current.EmailMessenger;
                var emailMessage = email.Build();
                // When the messenger reports that it cannot send, the user is told to set up a
                // mail account instead.
                if (emailMessenger.CanSendEmail)
                {
                    emailMessenger.SendEmail(emailMessage);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Your default mail account is not set up on your device! Please set it up before attempting to email saved records!", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception whose message contains "denied" is treated as a storage refusal and
                // shown to the user instead of being reported.
                if (ex.Message.Contains("denied"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Please make sure RalreLia has access to your device's storage in order to send local records via email!", "OK");
                    });
                    return;
                }
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage SendButton_Clicked");
            }
        }

        /// <summary>
        /// Fills every label from the record at the 0-based index and writes index + 1 into the
        /// entry. An empty list or an index at or beyond Count leaves everything as it was.
        /// </summary>
        private void DisplayRecord(int index)
        {
            if (records.Count < 1 || index + 1 > records.Count)
                return;
            TimeLabel.Text = records[index].Time;
            DateLabel.Text = records[index].Date;
            // Conductor and category are shown together, separated by " / ".
            ConductorLabel.Text = records[index].Conductor + " / " + records[index].ConductorCategory;
            RulingSpanLabel.Text = records[index].RulingSpan.ToString();
            TargetSpanLabel.Text = records[index].TargetSpan.ToString();
            NESCLoadingDistrictLabel.Text = records[index].LoadingDistrictStandard + " " + records[index].NESCLoadingDistrict;
            // The stored sag condition is reduced to a fixed label by substring search. A value
            // containing "Final" and "After" becomes "Final-After Attachment"; a value with none
            // of the four keywords gives an empty label.
            string sagCondition = "";
            if (records[index].SagCondition.Contains("Initial"))
                sagCondition = "Initial";
            else if (records[index].SagCondition.Contains("Final"))
                sagCondition = "Final";
            if (records[index].SagCondition.Contains("Before"))
                sagCondition += "-Before Attachment";
            else if (records[index].SagCondition.Contains("After"))
                sagCondition += "-After Attachment";
            SagConditionLabel.Text = sagCondition;
            DesignTempLabel.Text = records[index].DesignTemp.ToString();
            WorkPointLabel.Text = records[index].WorkPoint;
            TargetInstalledTensionLabel.Text = CalculatePage.DisplayTensionResult(records[index].TargetTension);
            TargetInstalledSagLabel.Text = CalculatePage.DisplaySagResult(records[index].TargetSag);
            // A wave time that is NaN, zero or negative hides the return-wave tag and blanks its
            // value.
            if (!double.IsNaN(records[index].TargetWaveTime) && records[index].TargetWaveTime > 0)
            {
                WaveTimeTagLabel.IsVisible = true;
                // The return-wave count is truncated to int before being formatted with a
                // subscript.
                WaveTimeTagLabel.Text = CalculatePage.DisplayNumberWithSubscript((int)records[index].ReturnWaveCount) + " Return Wave:";
                TargetInstalledWaveTimeLabel.Text = CalculatePage.DisplayReturnWaveTime(records[index].TargetWaveTime);
                // The installed-value rows are placed relative to the wave-time label's grid row.
                // With the wave row shown, the box and labels sit one and two rows below it; with
                // it hidden, the box takes the wave row itself and the labels sit one row below.
                // For example, if the wave label is in row 8, they go to 9 and 10, or to 8 and 9.
                InstalledValueBoxBoxViewStack.SetValue(Grid.RowProperty, (int)TargetInstalledWaveTimeLabel.GetValue(Grid.RowProperty) + 1);
                InstalledValueTagLabel.SetValue(Grid.RowProperty, (int)TargetInstalledWaveTimeLabel.GetValue(Grid.RowProperty) + 2);
                InstalledValueLabel.SetValue(Grid.RowProperty, (int)TargetInstalledWaveTimeLabel.GetValue(Grid.RowProperty) + 2);
            }
            else
            {
                WaveTimeTagLabel.IsVisible = false;
                TargetInstalledWaveTimeLabel.Text = "";
                InstalledValueBoxBoxViewStack.SetValue(Grid.RowProperty, (int)TargetInstalledWaveTimeLabel.GetValue(Grid.RowProperty));
                InstalledValueTagLabel.SetValue(Grid.RowProperty, (int)TargetInstalledWaveTimeLabel.GetValue(Grid.RowProperty) + 1);
                InstalledValueLabel.SetValue(Grid.RowProperty, (int)TargetInstalledWaveTimeLabel.GetValue(Grid.RowProperty) + 1);
            }
            // An empty or null installed value hides its tag and blanks its label.
            if (!string.IsNullOrEmpty(records[index].InstalledValue))
            {
                InstalledValueTagLabel.IsVisible = true;
                // A value containing a feet mark is treated as a sag string, converted to feet and
                // reformatted by DisplaySagResult; any other value is shown as stored.
                if (records[index].InstalledValue.Contains("\'"))
                {
                    double sagInFeet = CalculatePage.ConvertSagStringToFeet(records[index].InstalledValue);
                    InstalledValueLabel.Text = CalculatePage.DisplaySagResult(sagInFeet);
                }
                else
                {
                    InstalledValueLabel.Text = records[index].InstalledValue;
                }
            }
            else
            {
                InstalledValueTagLabel.IsVisible = false;
                InstalledValueLabel.Text = "";
            }

            // Writing the entry here keeps the shown number in step with the record, and the count
            // label is refreshed alongside it.
            CurrentRecordNumberEntry.Text = (index + 1).ToString();
            RecordCountLabel.Text = records.Count.ToString();
        }

        /// <summary>
        /// Blanks the value labels but not the tag labels or the visibility set by DisplayRecord.
        /// </summary>
        private void ClearDisplay()
        {
            TimeLabel.Text = "";
            DateLabel.Text = "";
            ConductorLabel.Text = "";
            RulingSpanLabel.Text = "";
            TargetSpanLabel.Text = "";
            NESCLoadingDistrictLabel.Text = "";
            SagConditionLabel.Text = "";
            DesignTempLabel.Text = "";
            WorkPointLabel.Text = "";
            TargetInstalledTensionLabel.Text = "";
            TargetInstalledSagLabel.Text = "";
            TargetInstalledWaveTimeLabel.Text = "";
            InstalledValueLabel.Text = "";
            // The entry and count are blanked only when the list is empty, so an out-of-range
            // number the user typed stays visible.
            if (records.Count == 0)
            {
                CurrentRecordNumberEntry.Text = "";
                RecordCountLabel.Text = "";
            }
        }

        /// <summary>
        /// Builds the export text as a header line, then one line per record from ToTextFileString,
        /// each ended by "\n"; an empty list yields the header alone.
        /// </summary>
        private string GenerateTextFileString(List<SagTensionRecord> list)
        {
            string fileString = GetTextFileHeader() + "\n";
            for (int i = 0; i < list.Count; i++)
            {
                fileString += list[i].ToTextFileString();
                fileString += "\n";
            }
            return fileString;
        }

        /// <summary>
        /// Column names joined by "; ". This method writes only the header, so adding or reordering
        /// a column here changes nothing in the record lines.
        /// </summary>
        public string GetTextFileHeader()
        {
            string delimiter = "; ";
            return "IDNumber" + delimiter + "ID" + delimiter + "Conductor" + delimiter + "Conductor Category" + delimiter + "Time" + delimiter + "Date" + delimiter + "Ruling Span" + delimiter + "Target Span" + delimiter +
                "Span Units" + delimiter + "NESC Loading District" + delimiter + "Loading District Standard" + delimiter + "Sag Condition" + delimiter + "Design Temp" + delimiter +
                "Installed Temp" + delimiter + "Temp Units" + delimiter + "Notes" + delimiter + "Target Tension" + delimiter + "Installed Tension" + delimiter +
                "Tension Units" + delimiter + "Target Sag" + delimiter + "Installed Sag" + delimiter + "Sag Units" + delimiter + "Target Wave Time" + delimiter +
                "Return Wave Count" + delimiter + "Installed Wave Time" + delimiter + "Return Wave Time Units" + delimiter + "Installed Value" + delimiter + "Installed Value Source" + delimiter +"Latitude" + delimiter +
                "Longitude" + delimiter + "User Email" + delimiter + "Device Id" + delimiter + "Device Name" + delimiter + "Dynamometer Serial Number" + delimiter +
                "Dynamometer Firmware Version" + delimiter + "Dynamometer Load Limit" + delimiter + "Dynamometer Calibration Due Date" + delimiter + "RalreLia Version" + delimiter + "Record Version";
        }

        /// <summary>
        /// Sends the shown record's inputs back to the calculator. It copies them into Settings,
        /// removes the record the same way OnDeleteClick does, then replaces the detail page with a
        /// new CalculatePage.
        /// </summary>
        public void RedoButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (records.Count < 1)
                    return;
                // int.Parse throws on an empty or non-numeric entry, and a number out of range
                // makes the list index throw; both are caught and reported.
                SagTensionRecord selectedRecord = records[int.Parse(CurrentRecordNumberEntry.Text)-1];
                // The zone index depends on the standards setting. With setting 0, Heavy, Medium
                // and anything else map to 0, 1 and 2; with any other setting, only Heavy maps to
                // 0 and everything else maps to 1.
                if (Settings.StandardsCodeSettings == 0)
                {
                    if (selectedRecord.NESCLoadingDistrict.Equals("Heavy"))
                        Settings.ZoneIndexSettings = 0;
                    else if (selectedRecord.NESCLoadingDistrict.Equals("Medium"))
                        Settings.ZoneIndexSettings = 1;
                    else
                        Settings.ZoneIndexSettings = 2;
                }
                else
                {
                    if (selectedRecord.NESCLoadingDistrict.Equals("Heavy"))
                        Settings.ZoneIndexSettings = 0;
                    else
                        Settings.ZoneIndexSettings = 1;
                }
                // Any condition containing "Initial" selects 0; every other condition selects 1.
                if (selectedRecord.SagCondition.Contains("Initial"))
                    Settings.SagConditionSettings = 0;
                else
                    Settings.SagConditionSettings = 1;
                Settings.LastConductorSettings = selectedRecord.Conductor;
                Settings.LastRulingSpanSettings = selectedRecord.RulingSpan.ToString();
                // A target span equal to the ruling span is stored as an empty string.
                if (selectedRecord.TargetSpan == selectedRecord.RulingSpan)
                    Settings.LastTargetSpanSettings = "";
                else
                    Settings.LastTargetSpanSettings = selectedRecord.TargetSpan.ToString();
                Settings.LastTemperatureSettings = selectedRecord.DesignTemp.ToString();
                Settings.LastWorkPointSettings = selectedRecord.WorkPoint;
                // From here the record is removed, the list saved and reloaded, and a neighbour
                // shown, using the same index choice as OnDeleteClick but with no confirmation
                // prompt.
                int currentRecordIndex = Convert.ToInt16(CurrentRecordNumberEntry.Text) - 1;
                records.RemoveAt(currentRecordIndex);
                SagTensionRecord.SaveSagTensionList(records);
                records = SagTensionRecord.GetSagTenRecordList(databaseConnection).ToList<SagTensionRecord>();
                if (currentRecordIndex < records.Count)
                    DisplayRecord(currentRecordIndex);
                else if (currentRecordIndex - 1 > 0)
                {
                    DisplayRecord(currentRecordIndex - 1);
                }
                else if (records.Count > 0)
                {
                    DisplayRecord(0);
                }
                else
                {
                    ClearDisplay();
                }
                // The grandparent is cast to MainPage; when it is null, the test fails and no
                // navigation happens.
                var newPage = new MasterPageItem { Title = "Sag & Tension", IconSource = "", TargetType = typeof(CalculatePage) };
                if ((MainPage)this.Parent.Parent is MainPage)
                {
                    MainPage mainDetailPage = (MainPage)this.Parent.Parent;
                    // LastOpenPageSettings gets the title before a CalculatePage, created by
                    // reflection from TargetType, becomes the Detail inside a new NavigationPage.
                    Settings.LastOpenPageSettings = newPage.Title;
                    mainDetailPage.Detail = new NavigationPage((Page)Activator.CreateInstance(newPage.TargetType));
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage RedoButton_Clicked");
            }
        }

        /// <summary>
        /// Opens external maps at the shown record's coordinates. An entry that does not parse, or
        /// a NaN latitude, does nothing.
        /// </summary>
        public void LocationButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!int.TryParse(CurrentRecordNumberEntry.Text, out int recordNumber))
                    return;
                var selectedRecord = records[recordNumber - 1];
                if (double.IsNaN(selectedRecord.Latitude))
                    return;

                // The string form of a Location built from the coordinates is passed as the place
                // name.
                Location recordLocation = new Location((decimal)selectedRecord.Latitude, (decimal)selectedRecord.Longitude);
                CrossExternalMaps.Current.NavigateTo(recordLocation.ToString(), selectedRecord.Latitude, selectedRecord.Longitude, NavigationType.Default);
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage LocationButton_Clicked");
            }
        }

        /// <summary>
        /// Writes every record into a KML file, using the same Android empty-prefix rule as the
        /// email export, then asks IAppHandler to launch the map app with the path returned by
        /// GetFilePath.
        /// </summary>
        public void GoogleMapsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                string basePath = FilePath.Path;
                if (Device.RuntimePlatform.Equals("Android"))
                    basePath = "";
                // An empty list still yields a KML document whose folder has no placemarks.
                string kml = GenerateKMLFile(records);
                string kmlPath = Path.Combine(basePath, "RalreLiaRecords.kml");
                DependencyService.Get<ISaveAndLoad>().SaveText(kmlPath, kml);
                kmlPath = DependencyService.Get<ISaveAndLoad>().GetFilePath("RalreLiaRecords.kml");
                DependencyService.Get<IAppHandler>().LaunchApp("googleEarth://", kmlPath);
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage GoogleMapsButton_Clicked");
            }
        }

        /// <summary>
        /// Builds a KML document with one Placemark per record. Each placemark carries the record's
        /// fields as ExtendedData and a Point at its coordinates; on failure the error is reported
        /// and an empty string is returned.
        /// </summary>
        public string GenerateKMLFile(List<SagTensionRecord> list)
        {
            try
            {
                XNamespace kmlns = "http://www.opengis.net/kml/2.2";
                // The shared styles come first, and the query inside the Folder adds the
                // placemarks. Temperatures and tensions are rounded, and sags are converted from
                // feet to inches and formatted by ConvertInchesAutoThreshold with 15 as its second
                // argument. Coordinates are written longitude first, as KML requires, and with the
                // invariant culture so the decimal separator stays "." in every locale.
                XDocument kmlDocument = new XDocument(
                    new XDeclaration("1.0", "utf-8", ""),
                    new XElement(kmlns + "kml",
                        new XElement(kmlns + "Document",
                            new XElement(kmlns + "StyleMap",
                                        new XAttribute("id", "pointStyleMap"),
                                        new XElement(kmlns + "Pair",
                                            new XElement(kmlns + "key", "highlight"),
                                            new XElement(kmlns + "styleUrl", "#hlightPointStyle"))),
                            new XElement(kmlns + "Style",
                                        new XAttribute("id", "hlightPointStyle"),
                                        new XElement(kmlns + "IconStyle",
                                            new XElement(kmlns + "Icon",
                                                new XElement(kmlns + "href", "http://maps.google.com/mapfiles/kml/shapes/placemark_circle.png")))),
                            new XElement(kmlns + "Folder",
                                    new XAttribute("id", "layer 0"),
                                    new XElement(kmlns + "name", "RalreLiaRecords"),
                                    new XElement(kmlns + "open", 1),
                                    new XElement(kmlns + "Style",
                                        new XElement(kmlns + "ListStyle",
                                            new XElement(kmlns + "listItemType", "check"),
                                            new XElement(kmlns + "ItemIcon",
                                                    new XElement(kmlns + "state", "open")),
                                                    new XElement(kmlns + "maxSnippetLines", 2))),
                                   (from x in list
                                    select
                                        new XElement(kmlns + "Placemark",
                                               new XElement(kmlns + "name", ""),
                                               new XElement(kmlns + "styleUrl", "#hlightPointStyle"),
                                               new XElement(kmlns + "ExtendedData",
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Conductor"),
                                                       new XElement(kmlns + "value", x.Conductor)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Conductor Category"),
                                                       new XElement(kmlns + "value", x.ConductorCategory)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Installed Date"),
                                                       new XElement(kmlns + "value", x.Date)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Installed Time"),
                                                       new XElement(kmlns + "value", x.Time)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Ruling Span"),
                                                       new XElement(kmlns + "value", x.RulingSpan)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Target Span"),
                                                       new XElement(kmlns + "value", x.TargetSpan)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "NESC District"),
                                                       new XElement(kmlns + "value", x.NESCLoadingDistrict)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Sag Condition"),
                                                       new XElement(kmlns + "value", x.SagCondition)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Work Point"),
                                                       new XElement(kmlns + "value", x.WorkPoint)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Target Temp"),
                                                       new XElement(kmlns + "value", x.DesignTemp)),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Installed Temp"),
                                                       new XElement(kmlns + "value", Math.Round(x.InstalledTemp))),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Target Tension"),
                                                       new XElement(kmlns + "value", Math.Round(x.TargetTension))),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Installed Tension"),
                                                       new XElement(kmlns + "value", Math.Round(x.InstalledTension))),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Target Sag"),
                                                       new XElement(kmlns + "value", CalculatePage.ConvertInchesAutoThreshold(x.TargetSag * CalculatePage.FromFeetToInchesFactor, 15))),
                                                   new XElement(kmlns + "Data", new XAttribute("name", "Installed Sag"),
                                                       new XElement(kmlns + "value", CalculatePage.ConvertInchesAutoThreshold(x.InstalledSag * CalculatePage.FromFeetToInchesFactor, 15)))
                                               ), 
                                               new XElement(kmlns + "Point",
                                                   new XElement(kmlns + "coordinates", x.Longitude.ToString(CultureInfo.InvariantCulture) + "," + x.Latitude.ToString(CultureInfo.InvariantCulture)))))))));
                // XDocument.ToString leaves out the declaration, so the XML declaration line is
                // prepended by hand.
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + Environment.NewLine + kmlDocument.ToString();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RecordsPage GenerateKMLFile");
                // On failure GoogleMapsButton_Clicked receives this empty string and passes it to
                // SaveText unchanged.
                return "";
            }
        }
    }
}
