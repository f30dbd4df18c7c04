/*
 * Lets the user pick a loading district, sag condition, conductor, ruling span and search case,
 * and for the Custom case the temperature, wind, ice and K values. It then looks up a matching
 * Sag_Tension row in the local database and shows tension and sag, with a slider that traces sag
 * along the span. The pickers cascade: the district handler rewrites entries of searchCases and
 * refills conductors; the conductor handler sets conductorReference, edits the maximum-temperature
 * case and refills ruling spans; the search-case handler fills the four condition pickers. Each
 * picker handler that gets past its early return ends with CheckInputs and then ClearPastResults,
 * so the search button tracks input validity and stale results are wiped. SearchButton_Clicked
 * stores midpoint sags in fields that PointSlider_ValueChanged and GetSagAtPointInSpan later read.
 * The event handlers wrap their work in try/catch blocks that send the exception through client
 * when a connection is present.
 */
using Plugin.Connectivity;
using RalreLia.Helpers;
using RalreLia.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QueryPage : ContentPage
    {
        /// <summary>
        /// Midpoint sag of the ruling span from the last successful search. ClearPastResults resets
        /// it to 0, and PointSlider_ValueChanged treats 0 as "no result", leaving the ruling span
        /// out of its span length and blanking the ruling span sag entry.
        /// </summary>
        double rulingSpanMidpointSag;
        /// <summary>
        /// Midpoint sag used for the target span curve. A successful search always sets it, from
        /// the target span when one is entered and from the ruling span length otherwise.
        /// ClearPastResults zeroes it.
        /// </summary>
        double targetSpanMidpointSag;
        /// <summary>
        /// Horizontal blow-out at the midpoint. SearchButton_Clicked sets it only when the selected
        /// search case text contains "Blow Out Sag". The slider handler draws the blow-out curve
        /// only while this is above 0.
        /// </summary>
        double blowOutMidpointSag;
        /// <summary>
        /// Hold flags for the arrow buttons. LeftPressed and RightPressed loop on a background task
        /// while their flag is true, so clearing a flag stops its loop at the next check. Releases,
        /// unfocus events, clicks, a tap on SearchScroll, and the loops themselves at the slider
        /// ends all clear them.
        /// </summary>
        bool leftPressed;
        bool rightPressed;
        /// <summary>
        /// Tap counter and timer guard used by DoubleTapGesture. The two-second timer resets both,
        /// so a count of 2 means two taps inside one timer window.
        /// </summary>
        int tapCount;
        bool isTimerSet;

        /// <summary>
        /// Used by every catch block in the page to send the exception message, stack trace, app
        /// version and a handler tag.
        /// </summary>
        DotNetQuickStart client = new DotNetQuickStart();
        /// <summary>
        /// Parallel arrays indexed by LoadingDistrictPicker.SelectedIndex. For example, Medium
        /// (index 1) gives loaded temperature 15, ice 0.25, wind 4 and K 0.2. QueryPage_Appearing
        /// replaces all five arrays with two-element versions when StandardsCodeSettings is 1, and
        /// the arrays must stay the same length as the district list.
        /// </summary>
        string[] loadingDistricts = { "Heavy", "Medium", "Light" };
        /// <summary>
        /// SearchButton_Clicked only tests whether the selected item contains "Final"; anything
        /// else, including no selection, gives initial values.
        /// </summary>
        string[] sagConditions = { "Initial", "Final" };
        int[] loadingDistrictsLoadedTemps = { 0, 15, 30 };
        double[] loadingDistrictsIce = { 0.5, 0.25, 0 };
        int[] loadingDistrictsWind = { 4, 4, 9 };
        double[] loadingDistrictsK = { 0.3, 0.2, 0.05 };
        /// <summary>
        /// Order matters: the handlers overwrite entries 0, 1, 3 and 5 (or 6 under GO-95) with text
        /// built from the district and conductor, and SearchCasePicker_SelectedIndexChanged
        /// branches on these positions. When entry 3 is selected, the number between "at " and "°"
        /// is parsed back out of its text.
        /// </summary>
        string[] searchCases = { "NESC Design Tension", "Sag at 32°F with 0.25'' Ice", "Blow Out Sag", "Sag at 185°F", "Sag at 120°F", "Sag at 15°F", "Custom" };
        /// <summary>
        /// Stays -1 until a conductor lookup succeeds. It is concatenated into every Sag_Tension
        /// query, so with -1 those queries match whatever rows carry that reference.
        /// </summary>
        float conductorReference = -1;
        DatabaseCommands databaseConnection = new DatabaseCommands();

        /// <summary>
        /// Registers the gestures and platform styling. Control events wired in XAML can fire
        /// during InitializeComponent, and any exception here is reported and swallowed, leaving
        /// the page partly set up.
        /// </summary>
        public QueryPage()
        {
            try
            {
                InitializeComponent();

                //Add double tap event to center the point slider
                ConductorLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // A double tap on the conductor label centres the slider through
                        // PointSlider_DoubleClick.
                        PointSlider_DoubleClick();

                    }),
                    NumberOfTapsRequired = 2
                });

                // The same double-tap centring applies anywhere on the parent stack that does not
                // consume the tap itself.
                ParentStack.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        PointSlider_DoubleClick();

                    }),
                    NumberOfTapsRequired = 2
                });

                // A single tap on the scroll view clears both hold flags, so a tap elsewhere stops
                // an arrow loop whose release event did not arrive.
                SearchScroll.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        leftPressed = false;
                        rightPressed = false;

                    }),
                    NumberOfTapsRequired = 1
                });

                // On Android both track colours are set black. On UWP the maximum track is light
                // grey and the distance label is centred horizontally.
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    PointSlider.MinimumTrackColor = Color.Black;
                    PointSlider.MaximumTrackColor = Color.Black;
                }
                if (Device.RuntimePlatform.Equals("UWP"))
                {
                    PointSlider.MaximumTrackColor = Color.LightGray;
                    DistanceLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                }
            }
            catch (Exception ex)
            {
                // The report is sent only when NetworkTools says a connection exists; otherwise
                // the exception is dropped silently and the page carries on.
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage InitializeComponent");
            }
        }

        /// <summary>
        /// Changes components response to change in screen size. Also called when orientation changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Before the screen height is known (0 or less), no sizing is applied; a later
                // size change will run this again.
                if (App.DisplayScreenHeight <= 0)
                    return;

                // The spacing base is one thirtieth of the screen height, clamped to 15 through
                // 40. For example, a height of 900 gives 30, a height of 300 gives 10 which rises
                // to 15, and 1500 gives 50 which falls to 40.
                double UISpacingBase = App.DisplayScreenHeight / 30;
                if (UISpacingBase < 15)
                    UISpacingBase = 15;
                else if (UISpacingBase > 40)
                    UISpacingBase = 40;
                // Rows get half the base and columns get the base divided by 1.5. With a base of
                // 30 that is 15 between rows and 20 between columns.
                double rowSpacingDivisor = 2;
                double columnSpacingDivisor = 1.5;

                ParentStack.Padding = new Thickness(UISpacingBase);
                ParentStack.Spacing = UISpacingBase / rowSpacingDivisor;

                DistrictGrid.ColumnSpacing = UISpacingBase / columnSpacingDivisor;
                DistrictGrid.RowSpacing = UISpacingBase / rowSpacingDivisor;

                // The font size is the height divided by 40, clamped to 15 through 30. A height of
                // 900 gives 22.5, and 2000 gives 50 which falls to 30.
                double UIFontSize = App.DisplayScreenHeight / 40;
                if (UIFontSize < 15)
                    UIFontSize = 15;
                else if (UIFontSize > 30)
                    UIFontSize = 30;
                TargetSpanEntry.FontSize = UIFontSize;
                LoadingDistrictLabel.FontSize = UIFontSize;
                // Picker heights copy the target span entry's current rendered Height, so they
                // follow the size that entry had from the previous layout pass rather than the new
                // font size.
                LoadingDistrictPicker.HeightRequest = TargetSpanEntry.Height;
                SagConditionLabel.FontSize = UIFontSize;
                SagConditionPicker.HeightRequest = TargetSpanEntry.Height;

                ConductorGrid.ColumnSpacing = UISpacingBase / columnSpacingDivisor;
                ConductorGrid.RowSpacing = 0;
                ConductorLabel.FontSize = UIFontSize;
                ConductorPicker.HeightRequest = TargetSpanEntry.Height;

                SpansGrid.ColumnSpacing = UISpacingBase / columnSpacingDivisor;
                SpansGrid.RowSpacing = 0;
                RulingSpanLabel.FontSize = UIFontSize;
                RulingSpanPicker.HeightRequest = TargetSpanEntry.Height;
                TargetSpanLabel.FontSize = UIFontSize;

                SearchCaseGrid.ColumnSpacing = UISpacingBase / columnSpacingDivisor;
                // Fixed padding of 25 here. SearchCasePicker_SelectedIndexChanged sets 0 when the
                // Custom columns are shown and 25 otherwise.
                SearchCaseGrid.Padding = 25;
                SearchCaseGrid.RowSpacing = 0;
                SearchCaseLabel.FontSize = UIFontSize;
                SearchCasePicker.HeightRequest = TargetSpanEntry.Height;

                ColumnsGrid.ColumnSpacing = UISpacingBase / columnSpacingDivisor;
                ColumnsGrid.RowSpacing = UISpacingBase / rowSpacingDivisor;
                TemperatureLabel.FontSize = UIFontSize;
                TemperaturePicker.HeightRequest = TargetSpanEntry.Height;
                WindLabel.FontSize = UIFontSize;
                WindPicker.HeightRequest = TargetSpanEntry.Height;
                IceLabel.FontSize = UIFontSize;
                IcePicker.HeightRequest = TargetSpanEntry.Height;
                KLabel.FontSize = UIFontSize;
                KPicker.HeightRequest = TargetSpanEntry.Height;

                SearchButton.FontSize = UIFontSize;

                ResultsGrid.ColumnSpacing = UISpacingBase / columnSpacingDivisor;
                ResultsGrid.RowSpacing = UISpacingBase / rowSpacingDivisor;
                RulingSpanTensionLabel.FontSize = UIFontSize;
                TensionEntry.FontSize = UIFontSize;
                RulingSpanSagLabel.FontSize = UIFontSize;
                RulingSpanSagEntry.FontSize = UIFontSize;
                TargetSpanSagLabel.FontSize = UIFontSize;
                TargetSpanSagEntry.FontSize = UIFontSize;
                BlowOutSagHorizontalLabel.FontSize = UIFontSize;
                BlowOutSagHorizontalEntry.FontSize = UIFontSize;

                ZeroLabel.FontSize = UIFontSize;
                DistanceLabel.FontSize = UIFontSize;
                SliderValueLabel.FontSize = UIFontSize;
                LeftArrow.FontSize = UIFontSize;
                RightArrow.FontSize = UIFontSize;

                // Runs the slider handler again so the value label's TranslationX is recomputed
                // against the slider's new width after a resize or rotation.
                PointSlider_ValueChanged(new object(), new ValueChangedEventArgs(0, PointSlider.Value));
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage SizeChanged");
            }
        }

        /// <summary>
        /// Checks if all pickers and entries are filled in. Enables and disables search button accordingly
        /// </summary>
        /// <returns></returns>
        bool CheckInputs()
        {
            // Only the ruling span, temperature, wind, ice and K pickers are checked; the target
            // span entry, conductor and search case are not. The SelectedIndex test comes first so
            // that ToString is never called on a null SelectedItem. The ruling span must parse as
            // an int, while the others may be any double, so "0.25" passes for ice but "300.5"
            // fails for the ruling span.
            bool inputsCorrect = true;

            if (RulingSpanPicker.SelectedIndex < 0 || !int.TryParse((RulingSpanPicker.SelectedItem).ToString(), out int i))
                inputsCorrect = false;
            if (TemperaturePicker.SelectedIndex < 0 || !double.TryParse((TemperaturePicker.SelectedItem).ToString(), out double d))
                inputsCorrect = false;
            if (WindPicker.SelectedIndex < 0 || !double.TryParse((WindPicker.SelectedItem).ToString(), out double d2))
                inputsCorrect = false;
            if (IcePicker.SelectedIndex < 0 || !double.TryParse((IcePicker.SelectedItem).ToString(), out double d3))
                inputsCorrect = false;
            if (KPicker.SelectedIndex < 0 || !double.TryParse((KPicker.SelectedItem).ToString(), out double d4))
                inputsCorrect = false;

            //If any inputs not correct, disable search button
            SearchButton.IsEnabled = inputsCorrect;

            // SearchButton_Clicked and PointSlider_ValueChanged both rely on the return value as a
            // guard before parsing the selected items again.
            return inputsCorrect;
        }

        /// <summary>
        /// Hides sliders and other output components when new settings are selected for the search
        /// </summary>
        void ClearPastResults()
        {
            // Empties every result entry and zeroes the stored midpoint sags, which tells
            // PointSlider_ValueChanged that no result is loaded.
            TensionEntry.Text = "";
            TensionEntry.Text = "";
            RulingSpanSagEntry.Text = "";
            TargetSpanSagEntry.Text = "";
            BlowOutSagHorizontalEntry.Text = "";

            rulingSpanMidpointSag = 0;
            targetSpanMidpointSag = 0;
            blowOutMidpointSag = 0;

            // The slider and arrows stay disabled and the labels hidden until the next successful
            // search enables them.
            PointSlider.IsEnabled = false;
            DistanceLabel.IsVisible = false;
            SliderValueLabel.IsVisible = false;
            LeftArrow.IsEnabled = false;
            RightArrow.IsEnabled = false;
        }

        /// <summary>
        /// Hides sliders and other output components when new target span is entered
        /// </summary>
        void ClearTargetSpanResults()
        {
            // The slider range is first set to the ruling span and then overridden by a parseable
            // target span; Maximum is set before Value because the slider keeps Value inside its
            // range. For example, ruling span 300 with target "250" ends with Maximum 250, label
            // "250'" and Value 125. Unlike ClearPastResults, the tension and ruling span sag
            // entries and the stored midpoint sags are left as they are.
            if (RulingSpanPicker.SelectedItem != null && double.TryParse((RulingSpanPicker.SelectedItem).ToString(), out double rs))
            {
                PointSlider.Maximum = rs;
                DistanceLabel.Text = rs.ToString() + "'";
                PointSlider.Value = rs / 2;
            }
            if (double.TryParse(TargetSpanEntry.Text, out double t))
            {
                PointSlider.Maximum = t;
                DistanceLabel.Text = t.ToString() + "'";
                PointSlider.Value = t / 2;
            }
            // Output controls are disabled as in ClearPastResults, so a new search is needed
            // before the slider is used again.
            PointSlider.IsEnabled = false;
            DistanceLabel.IsVisible = false;
            SliderValueLabel.IsVisible = false;
            LeftArrow.IsEnabled = false;
            RightArrow.IsEnabled = false;

            TargetSpanSagEntry.Text = "";
            BlowOutSagHorizontalEntry.Text = "";
        }

        /// <summary>
        /// Fills in search case picker with search cases
        /// </summary>
        void FillSearchCasePicker()
        {
            //Clear search case items and fill in Picker
            int prevSelectedIndex = SearchCasePicker.SelectedIndex;
            // The old index is remembered, the selection is dropped, the items are rebuilt from
            // searchCases so edited texts appear, and the same index is restored. This is valid
            // because the array length does not change. Going through -1 raises
            // SearchCasePicker_SelectedIndexChanged twice: once hiding the columns and returning,
            // then reapplying the restored case's conditions.
            SearchCasePicker.SelectedIndex = -1;
            SearchCasePicker.SelectedItem = ("");
            SearchCasePicker.Items.Clear();
            foreach (string searchCase in searchCases)
                SearchCasePicker.Items.Add(searchCase);
            SearchCasePicker.SelectedIndex = prevSelectedIndex;
        }

        /// <summary>
        /// Fills conductor picker with list of conductors from database
        /// </summary>
        void FillConductorPicker()
        {
            //Get previous selected conductor
            string prevSelectedItem = "";
            // The previous selection is kept by its description text, so it can be found again
            // after the list is rebuilt from a new query.
            if (ConductorPicker.SelectedIndex > -1)
                prevSelectedItem = (ConductorPicker.SelectedItem).ToString();

            //Clear conductor items and fill in Picker
            ConductorPicker.SelectedIndex = -1;
            ConductorPicker.Items.Clear();

            //Create new list of conductors used for filtering
            List<float> conductorReferences = databaseConnection.GetConductorRefsUsingStandard(Settings.StandardsCodeSettings);
            // Builds an OR filter from the conductor references allowed for the current standard.
            // For example, references 3 and 7 give "Select * From Conductor Where Reference = 3 or
            // Reference = 7 Order By Sort". An empty list adds no Where clause, so every conductor
            // is listed.
            string conductorQuery = "Select * From Conductor";
            string filterStatemnet = "";
            for (int i = 0; i < conductorReferences.Count; i++)
            {
                if (i == 0)
                    filterStatemnet += " Where Reference = " + conductorReferences[i];
                else
                    filterStatemnet += " or Reference = " + conductorReferences[i];
            }
            if (!string.IsNullOrEmpty(filterStatemnet))
                conductorQuery += filterStatemnet;
            conductorQuery += " Order By Sort";

            var conductors = databaseConnection.ExecuteSqlStatementOnConductor(conductorQuery);

            //Test if any conductors found and line filter settings are on
            if (conductors.Count < 1 || !Settings.LineFilterPrimarySettings && !Settings.LineFilterNeutralSettings && !Settings.LineFilterSecondarySettings && !Settings.LineFilterServiceSettings
                && !Settings.LineFilterShieldSettings && !Settings.LineFilterSpacerPhaseSettings && !Settings.LineFilterSpacerMessengerSettings && !Settings.LineFilterAerialCableSettings)
            {
                // Reached when the query returns nothing, or when every line filter setting is off
                // even though rows were found, because || binds looser than the chain of &&. The
                // picker is left disabled and empty, and the alert is not awaited.
                ConductorPicker.IsEnabled = false;
                DisplayAlert("Error", "No conductors found! Check conductor filter settings!", "OK");
                return;
            }

            //If conductors found, fill conductor picker
            ConductorPicker.IsEnabled = true;
            // Items keep the query's Sort order. Matching the previous description reselects it,
            // which raises ConductorPicker_SelectedIndexChanged and re-runs the conductor lookup
            // and ruling span fill.
            for (int i = 0; i < conductors.Count; i++)
            {
                ConductorPicker.Items.Add(conductors[i].Description);
                if (conductors[i].Description.Equals(prevSelectedItem))
                    ConductorPicker.SelectedIndex = i;
            }
        }

        /// <summary>
        /// Fills ruling span picker with list of ruling spans from database
        /// </summary>
        void FillRulingSpanPicker()
        {
            //Get previous selected ruling span
            int prevSelectedItem = 0;
            // The previous span is read back as an integer; the items are written from RulingSpan
            // values, so they parse as long as those values are whole numbers.
            if (RulingSpanPicker.SelectedIndex > -1)
                prevSelectedItem = Convert.ToInt32((RulingSpanPicker.SelectedItem).ToString());

            //Clear ruling span items and fill in Picker
            ResetPicker(RulingSpanPicker);

            //Create new list of ruling spans
            string rulingSpanQuery = "Select Distinct RulingSpan From Sag_Tension Where ConductorReference = " + conductorReference + " And LoadingZone = '" + GetLoadingDistrictZone() + "' And Standard = " + Settings.StandardsCodeSettings + " Order By RulingSpan Asc";
            // Ruling spans are distinct values for the current conductorReference, district zone
            // and standard, in ascending order. GetLoadingDistrictZone throws if no district is
            // selected, which the calling handler's catch absorbs.
            var rulingSpans = databaseConnection.ExecuteSqlStatementOnSagTension(rulingSpanQuery);

            //Test if any ruling spans found
            if (rulingSpans.Count < 1)
            {
                // The alert names the district and conductor when they can be read, and falls back
                // to "selected" and "selected conductor" otherwise. The picker stays disabled and
                // empty until a later fill finds rows.
                string loadingDistrict = "selected";
                if (LoadingDistrictPicker.SelectedIndex > -1 && LoadingDistrictPicker.SelectedItem != null)
                    loadingDistrict = (LoadingDistrictPicker.SelectedItem).ToString();

                string conductor = ("selected conductor");
                if (ConductorPicker.IsEnabled && ConductorPicker.SelectedIndex > -1 && ConductorPicker.SelectedItem != null)
                    conductor = (ConductorPicker.SelectedItem).ToString();
                RulingSpanPicker.IsEnabled = false;
                DisplayAlert("Error", "No ruling spans found for " + conductor + " in NESC " + loadingDistrict + " Loading District!", "OK");
                return;
            }

            //If ruling spans found, fill in picker
            RulingSpanPicker.IsEnabled = true;
            // Items are the span values as text, which CheckInputs, SearchButton_Clicked and
            // PointSlider_ValueChanged later parse back into numbers.
            for (int i = 0; i < rulingSpans.Count; i++)
            {
                RulingSpanPicker.Items.Add(rulingSpans[i].RulingSpan.ToString());
                if (rulingSpans[i].RulingSpan == prevSelectedItem)
                    RulingSpanPicker.SelectedIndex = i + 1;
            }
        }

        /// <summary>
        /// Returns string for loading district zone selected
        /// </summary>
        /// <returns></returns>
        public string GetLoadingDistrictZone()
        {
            // Maps the selected district text to the LoadingZone value used in queries by
            // substring, testing Heavy, then Medium, then Light; any other text gives an empty
            // string. With no selection, SelectedItem is null and the ToString call throws.
            if ((LoadingDistrictPicker.SelectedItem).ToString().Contains("Heavy"))
                return "Heavy";
            else if ((LoadingDistrictPicker.SelectedItem).ToString().Contains("Medium"))
                return "Medium";
            else if ((LoadingDistrictPicker.SelectedItem).ToString().Contains("Light"))
                return "Light";
            else
                return "";
        }

        /// <summary>
        /// Fill in picker with list of items from database. Also preserves selected item if possible.
        /// </summary>
        /// <param name="picker"></param>
        /// <param name="values"></param>
        void FillPicker(Picker picker, List<string> values)
        {
            //Determine currently selected item for preservation
            string prevSelectedItem = "";
            // The prior selection is compared by text against the new values, so a value that is
            // still offered after a refill can stay selected.
            if (picker.SelectedIndex > -1)
                prevSelectedItem = picker.SelectedItem.ToString();

            //Clear picker before filling
            ResetPicker(picker);

            //Fill picker with filtered items from database
            for (int i = 0; i < values.Count; i++)
            {
                // Values are added in the order received; the custom queries supply them already
                // sorted by their column.
                picker.Items.Add(values[i]);
                if (values[i].Equals(prevSelectedItem))
                    picker.SelectedIndex = i + 1;
            }

            //Select index 0 if only one item
            if (values.Count == 1)
                picker.SelectedIndex = 0;
        }

        /// <summary>
        /// Fill in picker with single item
        /// </summary>
        /// <param name="picker"></param>
        /// <param name="value"></param>
        void FillPicker(Picker picker, string value)
        {
            // The picker is cleared, given one item and set to index 0. Setting the selection
            // raises that picker's SelectedIndexChanged handler, which runs CheckInputs and
            // ClearPastResults.
            ResetPicker(picker);
            picker.Items.Add(value);
            picker.SelectedIndex = 0;
        }

        /// <summary>
        ///resets picker values, selects none
        /// </summary>
        /// <param name="picker"></param>
        void ResetPicker(Picker picker)
        {
            // The selection is cleared before the items are removed, so that no selected index
            // points past the end of an emptied list. The handlers' SelectedIndex guards then see
            // -1.
            picker.SelectedIndex = -1;
            picker.SelectedItem = (""); ;
            picker.Items.Clear();
        }

        /// <summary>
        /// When page appears, fill and select pickers based on settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryPage_Appearing(object sender, EventArgs e)
        {
            // Runs each time the page is shown, so the lists are rebuilt from the current settings
            // and arrays.
            try
            {
                //Set loading districts based on standards setting
                if (Settings.StandardsCodeSettings == 1)
                {
                    // For GO-95 there are two districts: Heavy gives loaded temperature 0, ice
                    // 0.5, wind 6 and K 0; Light gives 25, 0, 8 and 0. The search cases grow to
                    // eight entries, which moves the loaded-temperature case to index 6 and Custom
                    // to index 7.
                    LoadingDistrictLabel.Text = "GO-95 Loading District";
                    loadingDistricts = new string[] { "Heavy", "Light" };
                    loadingDistrictsLoadedTemps = new int[] { 0, 25 };
                    loadingDistrictsIce = new double[] { 0.5, 0 };
                    loadingDistrictsWind = new int[] { 6, 8 };
                    loadingDistrictsK = new double[] { 0, 0 };
                    searchCases = new string[] { "GO-95 Design Tension", "Sag at 32°F with 0.5'' Ice", "Blow Out Sag", "Sag at 185°F", "Sag at 130°F", "Sag at 60°F", "Sag at 15°F", "Custom" };
                }

                //Fill stored pickers
                LoadingDistrictPicker.Items.Clear();
                // Clearing the items resets the district selection, so the SelectedIndex < 0 test
                // below then seeds it from Settings.ZoneIndexSettings.
                foreach (string district in loadingDistricts)
                    LoadingDistrictPicker.Items.Add(district);

                SearchCasePicker.Items.Clear();
                foreach (string searchCase in searchCases)
                    SearchCasePicker.Items.Add(searchCase);

                // The custom condition columns stay hidden until the Custom case is chosen.
                ColumnsGrid.IsVisible = false;

                SagConditionPicker.Items.Clear();
                foreach (string sagCondition in sagConditions)
                    SagConditionPicker.Items.Add(sagCondition);

                // Setting the district index raises LoadingDistrictPicker_SelectedIndexChanged,
                // which edits searchCases, fills conductors and rebuilds the search case list
                // before the rest of this method runs.
                if (LoadingDistrictPicker.SelectedIndex < 0)
                    LoadingDistrictPicker.SelectedIndex = Settings.ZoneIndexSettings;
                if (SagConditionPicker.SelectedIndex < 0)
                    SagConditionPicker.SelectedIndex = Settings.SagConditionSettings;
                // The conductor list is filled again, then overridden by an exact text match on
                // LastConductorSettings. Starting from -1 means no conductor is selected if the
                // saved one is absent. With no saved conductor, the first item is chosen.
                FillConductorPicker();
                if (!string.IsNullOrEmpty(Settings.LastConductorSettings))
                {
                    ConductorPicker.SelectedIndex = -1;
                    for (int i = 0; i < ConductorPicker.Items.Count; i++)
                    {
                        if (ConductorPicker.Items[i].Equals(Settings.LastConductorSettings))
                            ConductorPicker.SelectedIndex = i;
                    }
                }
                else
                    ConductorPicker.SelectedIndex = 0;
                // By this point the conductor selection has triggered FillRulingSpanPicker through
                // its handler, so the saved ruling span text is looked up in that freshly filled
                // list.
                if (!string.IsNullOrEmpty(Settings.LastRulingSpanSettings))
                {
                    RulingSpanPicker.SelectedIndex = -1;
                    for (int i = 0; i < RulingSpanPicker.Items.Count; i++)
                    {
                        if (RulingSpanPicker.Items[i].Equals(Settings.LastRulingSpanSettings))
                            RulingSpanPicker.SelectedIndex = i;
                    }
                }
                // Assigning the text raises TargetSpanEntry_TextChanged, which applies the
                // four-character limit and resets the slider range.
                if (!string.IsNullOrEmpty(Settings.LastTargetSpanSettings))
                    TargetSpanEntry.Text = Settings.LastTargetSpanSettings;

                // Validation and clearing run last, so the search button and output state reflect
                // everything restored above.
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage QueryPage_Appearing");
            }
        }

        /// <summary>
        /// When loading district is selected, check inputs, fill conductor picker, refill search case picker, and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadingDistrictPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A cleared district, for example while its items are rebuilt in
                // QueryPage_Appearing, is ignored.
                if (LoadingDistrictPicker.SelectedIndex < 0)
                    return;

                //Update search cases based on district selected
                if (Settings.StandardsCodeSettings == 1)
                {
                    // The loaded-temperature case's text tracks the district: index 6 under GO-95,
                    // index 5 under NESC.
                    searchCases[0] = "GO-95 " + LoadingDistrictPicker.Items[LoadingDistrictPicker.SelectedIndex] + " Design Tension";
                    searchCases[6] = "Sag at " + loadingDistrictsLoadedTemps[LoadingDistrictPicker.SelectedIndex].ToString() + "°F";
                }
                else
                {
                    // For NESC, index 0 becomes, for example, "NESC Heavy Design Tension" and
                    // index 5 "Sag at 0°F" for Heavy. The "Design" substring in entry 0 is what
                    // SearchCasePicker_SelectedIndexChanged matches on.
                    searchCases[0] = "NESC " + LoadingDistrictPicker.Items[LoadingDistrictPicker.SelectedIndex] + " Design Tension";
                    searchCases[5] = "Sag at " + loadingDistrictsLoadedTemps[LoadingDistrictPicker.SelectedIndex].ToString() + "°F";
                }
                // Medium gives "Sag at 32°F with 0.25'' Ice"; Light under either standard gives a
                // 0 ice value.
                searchCases[1] = "Sag at 32°F with " + loadingDistrictsIce[LoadingDistrictPicker.SelectedIndex].ToString() + "'' Ice";

                // Conductors are refilled first, which may re-run the conductor handler and update
                // entry 3. The search case list is rebuilt afterwards, so it shows all the edited
                // texts together.
                FillConductorPicker();
                FillSearchCasePicker();

                //Clear stuff
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage LoadingDistrictPicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When initial or final sag is selected, check inputs, and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SagConditionPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A cleared selection is ignored; otherwise only validation and clearing run,
                // since the sag condition is read only at search time.
                if (SagConditionPicker.SelectedIndex < 0)
                    return;

                //Clear stuff
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "CalculatePage SagConditionPicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When conductor is selected, update conductor reference number, update search cases loaded from temp,  fill ruling span picker, check inputs, and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConductorPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ConductorPicker.SelectedIndex < 0)
                    return;

                //Get selected conductor reference and maxot temperature
                string conductorQuery = "Select * From Conductor Where Description = '" + (ConductorPicker.SelectedItem).ToString().Replace("'", "''") + "'";
                // Single quotes in the description are doubled to fit inside the quoted SQL
                // literal, so a description containing ' becomes '' in the query.
                var conductors = databaseConnection.ExecuteSqlStatementOnConductor(conductorQuery);
                // With no matching row the alert is shown and the handler returns, leaving
                // conductorReference, the search cases and the ruling span list from the previous
                // conductor.
                if (conductors.Count < 1)
                {
                    DisplayAlert("Error", "Please update your local database in the settings!", "OK");
                    return;
                }
                conductorReference = conductors[0].Reference;

                //Update search case based on conductor maxot
                double maxOTTemperature = conductors[0].PRIMAXOT;
                // The first non-zero of PRIMAXOT, NEUMAXOT, SECMAXOT and SERMAXOT is used. For
                // example, PRIMAXOT 0 and NEUMAXOT 212 gives entry 3 "Sag at 212°F"; if all are 0
                // the text reads "Sag at 0°F".
                if (maxOTTemperature == 0)
                    maxOTTemperature = conductors[0].NEUMAXOT;
                if (maxOTTemperature == 0)
                    maxOTTemperature = conductors[0].SECMAXOT;
                if (maxOTTemperature == 0)
                    maxOTTemperature = conductors[0].SERMAXOT;
                searchCases[3] = "Sag at " + maxOTTemperature.ToString() + "°F";

                // The search case list is rebuilt so entry 3's new text shows, and ruling spans
                // are refilled because they depend on the new conductorReference.
                FillSearchCasePicker();
                FillRulingSpanPicker();

                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage ConductorPicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When search case selected, fill condition pickers, check inputs and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchCasePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Visibility and padding are reset before the early return, so clearing the
                // selection also hides the custom columns.
                ColumnsGrid.IsVisible = false;
                SearchCaseGrid.Padding = 25;

                if (SearchCasePicker.SelectedIndex < 0)
                    return;

                string columnsQuery = "from Sag_Tension Where ConductorReference = " + conductorReference + " AND LoadingZone = '" + GetLoadingDistrictZone() + "' AND Temperature = 1000";

                // The default layout hides the blow-out row and places the slider box and slider
                // grid in rows 3 and 4; the blow-out case moves them down one row.
                BlowOutSagHorizontalLabel.IsVisible = false;
                BlowOutSagHorizontalEntry.IsVisible = false;
                SliderBoxView.SetValue(Grid.RowProperty, 3);
                SliderGrid.SetValue(Grid.RowProperty, 4);

                //Set columns for design tension conditions
                if ((SearchCasePicker.SelectedItem).ToString().Contains("Design"))
                {
                    // Matched by the "Design" text rather than by index, so it catches entry 0
                    // under either standard. For example, GO-95 Heavy gives temperature 0, wind 6,
                    // ice 0.5 and K 0.
                    FillPicker(TemperaturePicker, loadingDistrictsLoadedTemps[LoadingDistrictPicker.SelectedIndex].ToString());
                    FillPicker(WindPicker, loadingDistrictsWind[LoadingDistrictPicker.SelectedIndex].ToString());
                    FillPicker(IcePicker, loadingDistrictsIce[LoadingDistrictPicker.SelectedIndex].ToString());
                    FillPicker(KPicker, loadingDistrictsK[LoadingDistrictPicker.SelectedIndex].ToString());
                }

                //Set columns for 32° with ice search case
                else if (SearchCasePicker.SelectedIndex == 1)
                {
                    // Index 1 uses 32 degrees, no wind and no K, with the district's ice from
                    // loadingDistrictsIce.
                    FillPicker(TemperaturePicker, "32");
                    FillPicker(WindPicker, "0");
                    FillPicker(IcePicker, loadingDistrictsIce[LoadingDistrictPicker.SelectedIndex].ToString());
                    FillPicker(KPicker, "0");
                }

                //Set columns for blow out sag
                else if (SearchCasePicker.SelectedIndex == 2)
                {
                    // Blow-out uses the fixed condition values 60, 6, 0 and 0, and reveals the
                    // horizontal blow-out output row.
                    FillPicker(TemperaturePicker, "60");
                    FillPicker(WindPicker, "6");
                    FillPicker(IcePicker, "0");
                    FillPicker(KPicker, "0");

                    BlowOutSagHorizontalLabel.IsVisible = true;
                    BlowOutSagHorizontalEntry.IsVisible = true;
                    SliderBoxView.SetValue(Grid.RowProperty, 4);
                    SliderGrid.SetValue(Grid.RowProperty, 5);
                }

                //Set columns for max operating temperature search case
                else if (SearchCasePicker.SelectedIndex == 3)
                {
                    // The temperature is cut out of entry 3's text. For "Sag at 212°F", "at "
                    // starts at 4, so startIndex is 7 and '°' is at 10, giving Substring(7, 3) =
                    // "212".
                    int startIndex = searchCases[SearchCasePicker.SelectedIndex].IndexOf("at ") + "at ".Length;
                    string temp = searchCases[SearchCasePicker.SelectedIndex].Substring(startIndex, searchCases[SearchCasePicker.SelectedIndex].IndexOf('°') - startIndex);
                    FillPicker(TemperaturePicker, temp);
                    FillPicker(WindPicker, "0");
                    FillPicker(IcePicker, "0");
                    FillPicker(KPicker, "0");
                }

                //Set columns for 120° search case
                else if (SearchCasePicker.SelectedIndex == 4)
                {
                    // Index 4 holds 120 for NESC and 130 for GO-95, matching the texts placed in
                    // searchCases.
                    string temp = "120";
                    if (Settings.StandardsCodeSettings == 1)
                        temp = "130";
                    FillPicker(TemperaturePicker, temp);
                    FillPicker(WindPicker, "0");
                    FillPicker(IcePicker, "0");
                    FillPicker(KPicker, "0");
                }

                //Set columns for 60° (go-95 only) search case
                else if (Settings.StandardsCodeSettings == 1 && SearchCasePicker.SelectedIndex == 5)
                {
                    // Under GO-95 only, index 5 is the 60-degree case. Under NESC, index 5 falls
                    // through to the loaded-temperature branch below.
                    FillPicker(TemperaturePicker, "60");
                    FillPicker(WindPicker, "0");
                    FillPicker(IcePicker, "0");
                    FillPicker(KPicker, "0");
                }

                //Set columns for sag at loaded district temperature search case
                else if ((Settings.StandardsCodeSettings == 0 && SearchCasePicker.SelectedIndex == 5) || (Settings.StandardsCodeSettings == 1 && SearchCasePicker.SelectedIndex == 6))
                {
                    // Uses the district's loaded temperature, for example 15 for NESC Medium, with
                    // no wind, ice or K.
                    FillPicker(TemperaturePicker, loadingDistrictsLoadedTemps[LoadingDistrictPicker.SelectedIndex].ToString());
                    FillPicker(WindPicker, "0");
                    FillPicker(IcePicker, "0");
                    FillPicker(KPicker, "0");
                }
                //Set columns for custom search case
                else if ((Settings.StandardsCodeSettings == 0 && SearchCasePicker.SelectedIndex == 6) || (Settings.StandardsCodeSettings == 1 && SearchCasePicker.SelectedIndex == 7))
                {
                    // Custom shows the four condition pickers, removes the grid padding and
                    // queries the distinct values present for the current conductor, zone and
                    // standard.
                    ColumnsGrid.IsVisible = true;
                    SearchCaseGrid.Padding = 0;

                    columnsQuery = "from Sag_Tension Where ConductorReference = " + conductorReference + " AND LoadingZone = '" + GetLoadingDistrictZone() + "' AND Standard = " + Settings.StandardsCodeSettings;

                    // For example: "Select Distinct Temperature from Sag_Tension Where
                    // ConductorReference = 12 AND LoadingZone = 'Heavy' AND Standard = 0 Order By
                    // Temperature". An empty result resets the picker, which leaves CheckInputs
                    // false and the search button disabled.
                    string temperatureQuery = "Select Distinct Temperature " + columnsQuery + " Order By Temperature";
                    var temperatures = databaseConnection.ExecuteSqlStatementOnSagTension(temperatureQuery);
                    List<string> temperatureList = new List<string>();
                    foreach (var temperature in temperatures)
                        temperatureList.Add(temperature.Temperature.ToString());
                    if (temperatures.Count > 0)
                        FillPicker(TemperaturePicker, temperatureList);
                    else
                        ResetPicker(TemperaturePicker);

                    // Wind values come from the same filter. A single distinct value gets
                    // auto-selected by FillPicker.
                    string windQuery = "Select Distinct Wind " + columnsQuery + " Order By Wind";
                    var winds = databaseConnection.ExecuteSqlStatementOnSagTension(windQuery);
                    List<string> windList = new List<string>();
                    foreach (var wind in winds)
                        windList.Add(wind.Wind.ToString());
                    if (winds.Count > 0)
                        FillPicker(WindPicker, windList);
                    else
                        ResetPicker(WindPicker);

                    // Ice values come from the same filter and follow the same fill-or-reset rule.
                    string iceQuery = "Select Distinct Ice " + columnsQuery + " Order By Ice";
                    var ices = databaseConnection.ExecuteSqlStatementOnSagTension(iceQuery);
                    List<string> iceList = new List<string>();
                    foreach (var ice in ices)
                        iceList.Add(ice.Ice.ToString());
                    if (ices.Count > 0)
                        FillPicker(IcePicker, iceList);
                    else
                        ResetPicker(IcePicker);

                    // K values come from the same filter. Their text is later compared against
                    // each record's K.ToString() in SearchButton_Clicked.
                    string kQuery = "Select Distinct K " + columnsQuery + " Order By K";
                    var ks = databaseConnection.ExecuteSqlStatementOnSagTension(kQuery);
                    List<string> kList = new List<string>();
                    foreach (var k in ks)
                        kList.Add(k.K.ToString());
                    if (ks.Count > 0)
                        FillPicker(KPicker, kList);
                    else
                        ResetPicker(KPicker);
                }

                // Runs after the condition pickers are filled, so the search button reflects the
                // new conditions.
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage SearchCasePicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When ruling span selected, check inputs and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RulingSpanPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Runs even when the selection is cleared during a refill; CheckInputs then
                // disables the search button.
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage RulingSpanPicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When temperature selected, check inputs and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TemperaturePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Temperature only changes through the custom column or FillPicker, and either way
                // the previous results are discarded.
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage TemperaturePicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When wind selected, check inputs and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Same validate-and-clear step as the other condition pickers.
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage WindPicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When ice selected, check inputs and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IcePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Same validate-and-clear step as the other condition pickers.
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage IcePicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// When K selected, check inputs and clear past results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // K is matched in memory rather than in SQL, but changing it still invalidates
                // earlier results.
                CheckInputs();
                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage KPicker_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// Limits target span field to four characters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetSpanEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text over four characters is replaced by the previous text, which raises this
                // handler again with the shorter value. For example, typing "12345" reverts to
                // "1234".
                if (e.NewTextValue != null && e.NewTextValue.Length > 4)
                    TargetSpanEntry.Text = e.OldTextValue;

                CheckInputs();
                // Only target-span outputs are cleared, so the tension and ruling span sag from
                // the last search remain visible.
                ClearTargetSpanResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage TargetSpanEntry_TextChanged");
            }
        }

        /// <summary>
        /// Clears entry when not focused unless data is correct
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetSpanEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Text that is not a whole number, or is below 1, is wiped; for example, "0", "-5"
                // and "12a" are all cleared. Clearing raises TextChanged, which resets the slider
                // range to the ruling span.
                if (!int.TryParse(TargetSpanEntry.Text, out int j) || int.Parse(TargetSpanEntry.Text) < 1)
                {
                    TargetSpanEntry.Text = "";
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage TargetSpanEntry_Unfocused");
            }
        }

        /// <summary>
        /// Searches based on chosen conditions and displays result as well as creates a slider to display sag over span.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SearchButton_Clicked(object sender, EventArgs e)
        {


            try
            {
                // CheckInputs is run again here so the parses below can assume the five pickers
                // hold numeric text.
                if (!CheckInputs())
                    return;

                //Get query parameters
                string sql = "Select * from Sag_Tension Where ConductorReference = " + conductorReference + " AND LoadingZone = '" + GetLoadingDistrictZone()
                    + "' AND RulingSpan = " + (RulingSpanPicker.SelectedItem)?.ToString() + " AND Temperatu"
                + "re = " + (TemperaturePicker.SelectedItem)?.ToString() + " AND Wind = " + (WindPicker.SelectedItem).ToString() + " AND Ice = " + (IcePicker.SelectedItem)?.ToString() + " AND Standard = " + Settings.StandardsCodeSettings;
                // Rows are matched on conductor, zone, ruling span, temperature, wind, ice and
                // standard. K is left out of the SQL and matched by text afterwards.
                var stRecs = databaseConnection.ExecuteSqlStatementOnSagTension(sql);
                int index = -1;

                // The conductor row is read again for BeforeAndAfter, Diameter and Weight.
                string conductorQuery = "Select * From Conductor Where Reference = " + conductorReference;
                var conductors = databaseConnection.ExecuteSqlStatementOnConductor(conductorQuery);

                // When several rows match and the conductor has BeforeAndAfter set, the user
                // chooses. DisplayAlert returns true for the accept button "After", and "Before"
                // selects BeforeAttachment = 1. The await pauses this handler until the user
                // answers, and the query is then re-run with that filter.
                if (stRecs.Count > 1)
                {
                    bool doubleAttached = conductors[0].BeforeAndAfter;
                    string differentiator = "";

                    if (doubleAttached)
                    {
                        if (!(await DisplayAlert("Before or After Attachment", "Display sag and tension for messenger before or after the 'Spacer Cable' conductors are attached to messenger?", "After", "Before")))
                            differentiator = " And BeforeAttachment = 1 And AfterAttachment = 0";
                        else
                            differentiator = " And BeforeAttachment = 0 And AfterAttachment = 1";


                        sql += differentiator;
                        stRecs = databaseConnection.ExecuteSqlStatementOnSagTension(sql);
                    }
                }
                // The first row whose K text equals the selected K item is used;
                // string.Equals(object) is true only for a string with the same characters. For
                // example, a K of 0.2 matches the item "0.2".
                for (int i = 0; i < stRecs.Count; i++)
                {
                    if (stRecs[i].K.ToString().Equals(KPicker.SelectedItem))
                    {
                        index = i;
                        break;
                    }
                }

                //if no reults, display prompt and clear results
                if (stRecs.Count < 1 || index < 0)
                {
                    // With no row or no K match, only an alert is shown and the handler returns,
                    // leaving the stored sags and entries as they were.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "No sag tension record found!", "OK");
                    });
                    return;
                }
                else
                {
                    // The span length starts as the ruling span and is replaced below by the
                    // target span when one is entered; it ends up as the slider's Maximum.
                    double spanLength = double.Parse((RulingSpanPicker.SelectedItem).ToString());
                    double selectedSag = 0;

                    // Initial values are used unless the sag condition text contains "Final".
                    bool initialCase = true;
                    if ((SagConditionPicker.SelectedItem) != null && (SagConditionPicker.SelectedItem).ToString().Contains("Final"))
                        initialCase = false;

                    if (initialCase)
                    {
                        // Entry text goes through BeginInvokeOnMainThread, while the fields are
                        // assigned directly so they are set before this method continues.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TensionEntry.Text = CalculatePage.DisplayTensionResult(stRecs[index].InitialTension);
                            RulingSpanSagEntry.Text = CalculatePage.DisplaySagResult(stRecs[index].InitialSag);
                        });
                        selectedSag = stRecs[index].InitialSag;
                        rulingSpanMidpointSag = stRecs[index].InitialSag;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TensionEntry.Text = CalculatePage.DisplayTensionResult(stRecs[index].FinalTension);
                            RulingSpanSagEntry.Text = CalculatePage.DisplaySagResult(stRecs[index].FinalSag);
                        });
                        selectedSag = stRecs[index].FinalSag;
                        rulingSpanMidpointSag = stRecs[index].FinalSag;
                    }
                    
                    //Test if target span sag can be calculated 
                    if (int.TryParse(TargetSpanEntry.Text, out int targetSpan))
                    {
                        // With a valid target span, both initial and final sags are scaled from
                        // the ruling span record by CalculatePage.FindSagWithinRulingSpan, and the
                        // one matching the condition is shown. selectedSag then holds the
                        // target-span value used for blow-out.
                        int intTargetSpan = int.Parse(TargetSpanEntry.Text);
                        spanLength = intTargetSpan;
                        double initialSag = CalculatePage.FindSagWithinRulingSpan(stRecs[index].InitialSag, stRecs[index].RulingSpan, intTargetSpan);
                        double finalSag = CalculatePage.FindSagWithinRulingSpan(stRecs[index].FinalSag, stRecs[index].RulingSpan, intTargetSpan);
                        if (initialCase)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                TargetSpanSagEntry.Text = CalculatePage.DisplaySagResult(initialSag);
                            });
                            selectedSag = initialSag;
                            targetSpanMidpointSag = initialSag;
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                TargetSpanSagEntry.Text = CalculatePage.DisplaySagResult(finalSag);
                            });
                            selectedSag = finalSag;
                            targetSpanMidpointSag = finalSag;
                        }
                    }
                    else
                    {
                        // Without a target span, the same scaling is called with the ruling span
                        // length as the target, so targetSpanMidpointSag and the target sag entry
                        // are still filled.
                        int intTargetSpan = (int)spanLength;
                        double initialSag = CalculatePage.FindSagWithinRulingSpan(stRecs[index].InitialSag, stRecs[index].RulingSpan, intTargetSpan);
                        double finalSag = CalculatePage.FindSagWithinRulingSpan(stRecs[index].FinalSag, stRecs[index].RulingSpan, intTargetSpan);
                        if (initialCase)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                TargetSpanSagEntry.Text = CalculatePage.DisplaySagResult(initialSag);
                            });
                            selectedSag = initialSag;
                            targetSpanMidpointSag = initialSag;
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                TargetSpanSagEntry.Text = CalculatePage.DisplaySagResult(finalSag);
                            });
                            selectedSag = finalSag;
                            targetSpanMidpointSag = finalSag;
                        }
                    }

                    //If query case is for blow out sag, calculate horizontal distance of conductor in warmer condition to mid point of span
                    if ((SearchCasePicker.SelectedItem).ToString().Contains("Blow Out Sag"))
                    {
                        // Blow-out: horzWind = 6 × Diameter / 12, the angle is atan(horzWind /
                        // Weight), and the horizontal offset is sin(angle) × selectedSag. For
                        // example, Diameter 1.2 and Weight 0.6 give horzWind 0.6, an angle of 45°,
                        // and 10 × 0.7071 ≈ 7.07 for a sag of 10.
                        double horzWind = 6 * conductors[0].Diameter / 12;
                        double weight = conductors[0].Weight;

                        double windAngle = Math.Atan(horzWind / weight);
                        double horzBlowOut = Math.Sin(windAngle) * selectedSag;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BlowOutSagHorizontalEntry.Text = CalculatePage.DisplaySagResult(horzBlowOut);
                        });
                        blowOutMidpointSag = horzBlowOut;
                    }

                    // The slider is enabled and sized to the span. Value is set to 0 and then to
                    // the middle so that a ValueChanged is raised even if the slider already sat
                    // at the middle. For example, a span of 250 gives the label "250'" and a value
                    // of 125.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PointSlider.IsEnabled = true;
                        DistanceLabel.IsVisible = true;
                        SliderValueLabel.IsVisible = true;
                        LeftArrow.IsEnabled = true;
                        RightArrow.IsEnabled = true;

                        PointSlider.Maximum = spanLength;
                        DistanceLabel.Text = spanLength.ToString() + "'";
                        PointSlider.Value = 0;
                        PointSlider.Value = spanLength / 2;
                    });
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage SearchButton_Clicked");
            }
        }

        /// <summary>
        /// Ruling span tension label clicked
        /// </summary>
        void RulingSpanTensionLabel_Clicked()
        {
            try
            {
                // A short alert explaining the abbreviation. It is not awaited, so the method
                // returns while the alert is still open.
                DisplayAlert("RS Tension", "Ruling Span Tension", "OK");
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage RulingSpanTensionLabel_Clicked");
            }
        }

        /// <summary>
        /// Ruling span sag label clicked
        /// </summary>
        void RulingSpanSagLabel_Clicked()
        {
            try
            {
                // Same pattern as the tension label: a non-awaited explanatory alert.
                DisplayAlert("RS Sag", "Ruling Span Sag", "OK");
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage RulingSpanSagLabel_Clicked");
            }
        }

        /// <summary>
        /// Target span sag label clicked
        /// </summary>
        void TargetSpanSagLabel_Clicked()
        {
            try
            {
                // Same pattern: a non-awaited alert with the full name.
                DisplayAlert("TS Sag", "Target Span Sag", "OK");
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage TargetSpanSagLabel_Clicked");
            }
        }

        /// <summary>
        /// Updates slider and calculates sag at selected point int span
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PointSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // The value label is centred over the thumb: slider width × (Value / Maximum)
                // minus half the label width. For example, width 400 with value 125 of 250 places
                // it at 200 minus half the label's width.
                SliderValueLabel.TranslationX = Math.Abs(PointSlider.Width) * (PointSlider.Value / PointSlider.Maximum) - SliderValueLabel.Width / 2;
                SliderValueLabel.Text = ((int)PointSlider.Value).ToString() + "'";

                // The label updates even when inputs are invalid. This call also toggles the
                // search button, and the sag outputs are only recomputed once inputs pass.
                if (!CheckInputs())
                    return;

                //get point in span and span length
                int pointInSpan = (int)PointSlider.Value;
                // The ruling span supplies the span length only while a ruling span result is
                // stored (rulingSpanMidpointSag > 0); otherwise the ruling sag entry is blanked.
                // The ruling sag entry itself keeps its midpoint text and is not recomputed per
                // point.
                double spanLength = 0;

                //get span length from ruling span
                if (double.TryParse((RulingSpanPicker.SelectedItem).ToString(), out double rulingSpanLength) && rulingSpanMidpointSag > 0)
                    spanLength = rulingSpanLength;
                else
                    RulingSpanSagEntry.Text = "";

                //get sag of point in span from target span
                if (double.TryParse(TargetSpanEntry.Text, out double targetSpanLength) && targetSpanMidpointSag > 0)
                {
                    // A parseable target span with a stored sag replaces the span length, so both
                    // the target and blow-out curves use the target span.
                    spanLength = targetSpanLength;
                    double targetSag = GetSagAtPointInSpan(pointInSpan, targetSpanLength, targetSpanMidpointSag);
                    TargetSpanSagEntry.Text = CalculatePage.DisplaySagResult(targetSag, true);
                }
                else
                {
                    // Otherwise the curve uses the ruling span length, or 0 when no result is
                    // stored, with whatever targetSpanMidpointSag holds.
                    double targetSag = GetSagAtPointInSpan(pointInSpan, spanLength, targetSpanMidpointSag);
                    TargetSpanSagEntry.Text = CalculatePage.DisplaySagResult(targetSag, true);
                }

                //get blow out sag if applicable and span is loaded
                if ((SearchCasePicker.SelectedItem).ToString().Contains("Blow Out Sag") && blowOutMidpointSag > 0 && spanLength > 0)
                {
                    // The blow-out curve uses the same span length and is blanked for other cases
                    // or when no blow-out result exists.
                    double blowOutSag = GetSagAtPointInSpan(pointInSpan, spanLength, blowOutMidpointSag);
                    BlowOutSagHorizontalEntry.Text = CalculatePage.DisplaySagResult(blowOutSag, true);
                }
                else
                    BlowOutSagHorizontalEntry.Text = "";
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage PointSlider_ValueChanged");
            }
        }

        /// <summary>
        /// When slider double clicked, move slider to middle
        /// </summary>
        void PointSlider_DoubleClick()
        {
            try
            {
                // Maximum is truncated before halving, so 250.7 gives 125 and 251 gives 125.5.
                PointSlider.Value = (int)(PointSlider.Maximum) / 2.0;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage PointSlider_DoubleClick");
            }
        }

        /// <summary>
        /// When slider double tapped within 2 seconds, move slider to middle
        /// </summary>
        void DoubleTapGesture()
        {
            // Counts taps. The second tap inside the window centres the slider the same way
            // PointSlider_DoubleClick does. The first tap starts a one-shot two-second timer that
            // clears the count, and returning false stops the timer. For example, taps at 0 s and
            // 1 s centre the slider, while taps at 0 s and 2.5 s count as two separate first taps.
            tapCount++;
            if (tapCount >= 2)
            {
                tapCount = 0;
                PointSlider.Value = (int)(PointSlider.Maximum) / 2.0;
            }
            if (!isTimerSet)
            {
                isTimerSet = true;
                Device.StartTimer(new TimeSpan(0, 0, 0, 2, 0), () =>
                {
                    isTimerSet = false;
                    tapCount = 0;
                    return false;//false to stop timer
                });
            }
        }

        /// <summary>
        /// Calculates curve based on formula y=|(k/(s/2)^2)(x-s/2)^2-k|. k is mid span sag, s is span length, x is a set point in the span length.
        /// </summary>
        /// <param name="pointInSpan"></param>
        /// <returns></returns>
        double GetSagAtPointInSpan(double pointInSpan, double spanLength, double midpointSag)
        {
            // Gives 0 at both ends and midpointSag at the middle. For example, s = 300, k = 10 and
            // x = 75 give 10 / 22500 × 5625 = 2.5, and |2.5 − 10| = 7.5.
            double sagAtPointInSpan = (midpointSag / Math.Pow(spanLength / 2, 2)) * Math.Pow(pointInSpan - (spanLength / 2), 2);
            return Math.Abs(sagAtPointInSpan - midpointSag);
        }

        /// <summary>
        /// Starts moving slider left while left arrow is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftArrow_Pressed(object sender, EventArgs e)
        {
            try
            {
                // The opposite flag is cleared first so only one loop keeps moving. The loop runs
                // through Task.Run, so its 100 ms waits do not block the UI thread.
                rightPressed = false;
                leftPressed = true;
                Task.Run(() => LeftPressed());
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage LeftArrow_Pressed");
            }
        }

        /// <summary>
        /// Starts moving slider right while right arrow is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightArrow_Pressed(object sender, EventArgs e)
        {
            try
            {
                // Mirror of LeftArrow_Pressed for the right direction.
                leftPressed = false;
                rightPressed = true;
                Task.Run(() => RightPressed());
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage RightArrow_Pressed");
            }
        }

        /// <summary>
        /// Stops moving slider when left arrow released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftArrow_Released(object sender, EventArgs e)
        {
            try
            {
                // Both flags are cleared, so releasing either arrow stops any running loop.
                leftPressed = false;
                rightPressed = false;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage LeftArrow_Released");
            }
        }

        /// <summary>
        /// Stops moving slider when right arrow released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightArrow_Released(object sender, EventArgs e)
        {
            try
            {
                // Same as the left release: both directions stop.
                rightPressed = false;
                leftPressed = false;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage RightArrow_Released");
            }
        }

        /// <summary>
        /// Moves slider left after 100 millisecond delay until left arrow released
        /// </summary>
        async void LeftPressed()
        {
            // Each pass posts one step to the main thread and then waits 100 ms, so holding moves
            // about 10 units per second. The value is truncated before stepping, so 125.5 becomes
            // 124. Reaching 0 clears the flags inside the posted action, and the loop exits at its
            // next check.
            while (leftPressed)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (PointSlider.Value > 0)
                        PointSlider.Value = (int)(PointSlider.Value) - 1;
                    else if (PointSlider.Value <= 0)
                    {
                        PointSlider.Value = 0;
                        leftPressed = false;
                        rightPressed = false;
                    }
                });
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Moves slider right after 100 millisecond delay until right arrow released
        /// </summary>
        async void RightPressed()
        {
            // Mirror of LeftPressed: it steps up by one until Value reaches Maximum, then pins it
            // there and clears both flags.
            while (rightPressed)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (PointSlider.Value < PointSlider.Maximum)
                        PointSlider.Value = (int)(PointSlider.Value) + 1;
                    else if (PointSlider.Value >= PointSlider.Maximum)
                    {
                        PointSlider.Value = PointSlider.Maximum;
                        rightPressed = false;
                        leftPressed = false;
                    }
                });
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Stops moving slider left
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftArrow_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Losing focus stops any hold loop, covering a release event that never arrives.
                leftPressed = false;
                rightPressed = false;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage LeftArrow_Unfocused");
            }
        }

        /// <summary>
        /// Stops moving slider right
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightArrow_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Same as the left unfocus: both flags are cleared.
                leftPressed = false;
                rightPressed = false;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage RightArrow_Unfocused");
            }
        }

        /// <summary>
        /// Moves slider left when arrow pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftArrow_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Both flags are cleared first, so a click also ends any hold loop, and then a
                // single truncating step of one is made toward 0.
                leftPressed = false;
                rightPressed = false;

                if (PointSlider.Value > 0)
                    PointSlider.Value = (int)(PointSlider.Value) - 1;
                else if (PointSlider.Value <= 0)
                    PointSlider.Value = 0;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage LeftArrow_Clicked");
            }
        }

        /// <summary>
        /// Moves slider right when arrow pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightArrow_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Same as the left click, stepping by one toward Maximum and clamping there.
                leftPressed = false;
                rightPressed = false;

                if (PointSlider.Value < PointSlider.Maximum)
                    PointSlider.Value = (int)(PointSlider.Value) + 1;
                else if (PointSlider.Value >= PointSlider.Maximum)
                    PointSlider.Value = PointSlider.Maximum;
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one checks CrossConnectivity.Current.IsConnected
                // directly before sending the error report.
                if (CrossConnectivity.Current.IsConnected)
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "QueryPage RightArrow_Clicked");
            }
        }
    }
}
