/*
 * Runs a ruling-span calculator page: the user types span lengths into a list of entry rows, and
 * the page shows the total length, the number of spans and the ruling span. Row data lives in one
 * static ObservableCollection bound to the list view. Static flags let the static methods
 * DeleteEntry, GoToNextEntry and CalculateEntries queue work, which the entry's Unfocused handler
 * or the Add button then carries out. After each edit or button press, RecalculateTotals refreshes
 * the three result fields. MakeSureBlankSpanAtEnd then drops unusable rows that sit above filled
 * ones and pads the list so a blank row is left to fill. Exceptions in handlers are caught and
 * reported through the error client only when a connection is available.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreLia.Helpers;
using RalreLia.Models;
using System.Reflection;

namespace RalreLia.Views
{
    public partial class RulingSpanCalculatorPage : ContentPage
    {

        /// <summary>
        /// Shared by every handler's catch block to send error reports; it is static, so it is
        /// created once for all page instances.
        /// </summary>
        static DotNetQuickStart client = new DotNetQuickStart();
        /// <summary>
        /// Static, so all instances of the page share one list; the constructor and Reset clear it.
        /// The list view binds to this collection, so adds and removes show up in the list
        /// directly.
        /// </summary>
        static ObservableCollection<Span> spans = new ObservableCollection<Span>();


        /// <summary>
        /// Set by DeleteEntry and acted on at the next Unfocused, which blanks the row in
        /// LastFocusedSpanId. RemoveButton_Clicked clears it as well.
        /// </summary>
        static bool DeleteSpan = false;
        /// <summary>
        /// Id of the row whose entry last gained focus; -1 means none. Unfocused resets it only
        /// when a delete was pending, so RemoveButton_Clicked can still use it after the entry
        /// loses focus.
        /// </summary>
        static int LastFocusedSpanId = -1;

        /// <summary>
        /// Set with NextSpanId by GoToNextEntry; AddButton_Clicked or Unfocused consume the pair
        /// and reset NextSpanId to 0.
        /// </summary>
        static bool GoToNextSpanFlag = false;
        static int NextSpanId = 0;

        /// <summary>
        /// Set by CalculateEntries; the next Unfocused runs one more RecalculateTotals after the
        /// rows are compacted and then clears it.
        /// </summary>
        static bool RecalculateAfterEntry = false;


        /// <summary>
        /// One list row. Length is kept as text so an empty string can mark an unfilled row. Id is
        /// unique within the list and is used to find rows again, and Tab is always set equal to
        /// Id.
        /// </summary>
        private class Span
        {
            public Span()
            {
                
            }

            public string Length { get; set; }
            public int Id { get; set; }
            public int Tab { get; set; }
        }

        /// <summary>
        /// Because spans is static, the constructor starts a fresh list with one blank row, then
        /// pads it to ten rows before the page shows.
        /// </summary>
        public RulingSpanCalculatorPage()
        {
            try
            {
                InitializeComponent();

                Span NewSpan = new Span();
                NewSpan.Length = "";
                // This runs before spans.Clear(), so if an earlier page left rows behind, the
                // first Id is one above their highest Id rather than 0.
                NewSpan.Id = GetAvailableSpanId();
                NewSpan.Tab = NewSpan.Id;
                spans.Clear();
                spans.Add(NewSpan);

                RulingSpanListView.ItemsSource = spans;

                RecalculateTotals();

                MakeSureBlankSpanAtEnd();

                // Takes the result fields and buttons out of the tab order, so tabbing moves only
                // between span entries.
                TotalLengthEntry.IsTabStop = false;
                NumberOfSpansEntry.IsTabStop = false;
                RulingSpanEntry.IsTabStop = false;
                CalculateButton.IsTabStop = false;
                AddButton.IsTabStop = false;
                RemoveButton.IsTabStop = false;
                ResetButton.IsTabStop = false;

                // On iOS the Add and Remove buttons are hidden, and Reset moves up two grid rows
                // to fill the gap they leave.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    AddButton.IsVisible = false;
                    RemoveButton.IsVisible = false;

                    ResetButton.SetValue(Grid.RowProperty, (int)ResetButton.GetValue(Grid.RowProperty) - 2);
                }

            }
            catch (Exception ex)
            {
                // A failure is reported only when online; otherwise the exception is dropped and
                // the page carries on.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage InitializeComponent", 102);
                }
            }
        }



        /// <summary>
        /// Scales padding, spacing and font sizes from the screen height. For example, with a
        /// height of 800 the spacing is 26.67, which is inside 15–40. Scaled by 0.85 it becomes
        /// 22.67, giving a column spacing of 7.56 and a row spacing of 16.19. The font size is
        /// 800/40 = 20, which is inside the 15–30 range.
        /// </summary>
        private void RulingSpanCalculatorPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Returns early until the app has a screen height; a zero or negative height would
                // give meaningless sizes.
                if (App.DisplayScreenHeight <= 0)
                {
                    return;
                }

                double SpacingModifier = App.DisplayScreenHeight / 30.0;
                double SizeModifier = App.DisplayScreenHeight / 40.0;

                if (SpacingModifier < 15.0)
                {
                    SpacingModifier = 15.0;
                }

                if (SpacingModifier > 40)
                {
                    SpacingModifier = 40.0;
                }


                double VertSpacer = 1.4;
                double HorzSpacer = 3;

                // The clamp happens before this scaling, so the final spacing always lies between
                // 12.75 and 34.
                SpacingModifier *= 0.85;

                ParentStack.Padding = new Thickness(SpacingModifier);

                ParentGrid.ColumnSpacing = SpacingModifier / HorzSpacer;

                if (Device.RuntimePlatform.Equals("Android"))
                {
                    // On Android the first grid row is fixed at three quarters of the screen
                    // height.
                    ParentGrid.RowDefinitions[0].SetValue(RowDefinition.HeightProperty, new GridLength(App.DisplayScreenHeight * .75));
                }

                ResultsGrid.RowSpacing = SpacingModifier / VertSpacer;

                if (SizeModifier < 15.0)
                {
                    SizeModifier = 15.0;
                }
                else if (SizeModifier > 30.0)
                {
                    SizeModifier = 30.0;
                }

                TotalLengthLabel.FontSize = SizeModifier;
                TotalLengthEntry.FontSize = SizeModifier;

                NumberOfSpansLabel.FontSize = SizeModifier;
                NumberOfSpansEntry.FontSize = SizeModifier;

                RulingSpanLabel.FontSize = SizeModifier;
                RulingSpanEntry.FontSize = SizeModifier;

                CalculateButton.FontSize = SizeModifier;
                // Buttons are four font-sizes wide, so with a font size of 20 they are 80 wide.
                CalculateButton.WidthRequest = SizeModifier * 4.0;

                ResetButton.FontSize = SizeModifier;
                ResetButton.WidthRequest = SizeModifier * 4.0;

                // Make sure both buttons are the same size.
                CalculateButton.HeightRequest = ResetButton.Height;
                // Each button copies the other's current rendered height, so the match takes
                // effect from the next layout pass.
                ResetButton.HeightRequest = CalculateButton.Height;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage SizeChanged", 183);
                }
            }
        }



        private void RulingSpanListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Remove the hightlight on the listview since we use it as a list,
                // not as a selection tool.
                RulingSpanListView.SelectedItem = null;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage RulingSpanListView_ItemTapped", 208);
                }
            }
        }


        /// <summary>
        /// Selecting a row moves keyboard focus into that row's entry. Clearing the selection is
        /// posted to the main thread so it runs after this event; that clear raises the event again
        /// with null, which the check below ignores.
        /// </summary>
        private async void RulingSpanListView_ItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem == null)
                {
                    return;
                }

                Span SelectedSpan = (Span)e.SelectedItem;

                FocusOnSpan(SelectedSpan.Id);

                Device.BeginInvokeOnMainThread(() => {
                    RulingSpanListView.SelectedItem = null;
                });

            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage RulingSpanListView_ItemsSelected", 268);
                }
            }
        }


        /// <summary>
        /// Filters typing in a span entry. An empty text is allowed through so the user can erase a
        /// value. Text that is not an integer, or is longer than four characters, is put back to
        /// the previous text; for example, typing a fifth digit on "1234" restores "1234". Setting
        /// Text raises this event again with the old value, which passes the checks.
        /// </summary>
        void RulingSpanListView_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            DoneEntryCellRenderer SpanEntry = (DoneEntryCellRenderer)sender;

            if (SpanEntry.Text != null && string.IsNullOrEmpty(SpanEntry.Text))
            {
                // Probably the user is deleting the entry, just return.
                return;
            }

            int ValueToCheck;

            if (e.NewTextValue != null && !int.TryParse(e.NewTextValue, out ValueToCheck))
            {
                SpanEntry.Text = e.OldTextValue;
            }

            if (e.NewTextValue != null && e.NewTextValue.Length > 4)
            {
                SpanEntry.Text = e.OldTextValue;
            }
        }



        /// <summary>
        /// While a span is being edited, the side menu of the parent MainPage is disabled;
        /// Unfocused enables it again.
        /// </summary>
        private void RulingSpanListView_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (base.Parent.Parent != null && ((MainPage)base.Parent.Parent).Master != null)
                {
                    ((MainPage)base.Parent.Parent).Master.IsEnabled = false;
                }

                string SpanLength = ((DoneEntryCellRenderer)sender).Text;

                Span FocusedSpan = (Span)((DoneEntryCellRenderer)sender).BindingContext;

                // A row is recorded as the last focused one only if its entry has text, and only
                // if its Id is still in the list; a null text resets it to -1.
                if (SpanLength != null)
                {
                    for (int i = 0; i < spans.Count; i++)
                    {
                        if (spans[i].Id == FocusedSpan.Id )
                        {
                            LastFocusedSpanId = FocusedSpan.Id;
                        }
                    }
                }
                else
                {
                    LastFocusedSpanId = -1;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage RulingSpanListView_Focused", 348);
                }
            }
        }



        /// <summary>
        /// Commits an edit when the entry loses focus and then runs any work that the static flags
        /// have queued. The order matters: totals and compaction come first, so the row Ids used
        /// for focusing refer to rows that are in the list.
        /// </summary>
        private void RulingSpanListView_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (base.Parent.Parent != null && ((MainPage)base.Parent.Parent).Master != null)
                {
                    ((MainPage)base.Parent.Parent).Master.IsEnabled = true;
                }

                string SpanLength = ((DoneEntryCellRenderer)sender).Text;

                Span EditedSpan = (Span)((DoneEntryCellRenderer)sender).BindingContext;

                int ValueToCheck;

                // A value counts as valid if it parses and is below 10000. A valid value of 0 or
                // less, such as "-5", is stored as "0", which still counts as a span in the
                // totals.
                if (SpanLength != null && int.TryParse(SpanLength, out ValueToCheck) && ValueToCheck < 10000)
                {
                    // Only attempt to set the new value for the existing span if it isn't a blank, and is 4 digits
                    // or less.  We don't want to store bogus entries.

                    for (int j = 0; j < spans.Count; j++)
                    {
                        if (spans[j].Id == EditedSpan.Id)
                        {
                            // Found the span the user just edited.

                            int safeNewIntValue;
                            if (int.TryParse(EditedSpan.Length, out safeNewIntValue) && safeNewIntValue > 0)
                            {
                                // Everything is great, we know this is a positive value.
                                spans[j].Length = EditedSpan.Length; 
                            }
                            else
                            {
                                // Hmm, probably entered something that is not a positive number.  If so, set it to zero.
                                Span NewSpan = new Span();
                                NewSpan.Id = EditedSpan.Id;
                                NewSpan.Tab = NewSpan.Id;
                                NewSpan.Length = "0";  
                                spans[j].Length = NewSpan.Length;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < spans.Count; i++)
                    {
                        if (spans[i].Id == EditedSpan.Id)
                        {
                            // A blank or invalid value is cleared only when the row is not the
                            // last one and the list has more than ten rows.
                            if ( i < (spans.Count - 1) && spans.Count > 10)
                            {
                                // We are not at the last span.  So clear the information since the user
                                // erased the span's length.
                                spans[i].Length = "";
                            }
                        }
                    }
                }


                // A pending delete blanks the row recorded on focus rather than removing it;
                // MakeSureBlankSpanAtEnd below then drops it if a filled row follows it.
                if (DeleteSpan)
                {
                    for (int j = 0; j < spans.Count; j++)
                    {
                        if (spans[j].Id == LastFocusedSpanId)
                        {
                            spans[j].Length = "";
                        }
                    }

                    DeleteSpan = false;
                    LastFocusedSpanId = -1;
                }

                RecalculateTotals();

                MakeSureBlankSpanAtEnd();

                // The row Ids were chosen before compaction, so the next row's cell may not exist;
                // in that case focus falls back to the row with the next lower Id.
                if (GoToNextSpanFlag)
                {
                    // Go to the next entry if the user pressed the plus button.
                    if (!FocusOnSpan(NextSpanId))
                    {
                        // If we didn't focus on the new span, then focus on the last one we knew about.
                        FocusOnSpan(NextSpanId - 1);
                    }

                    GoToNextSpanFlag = false;
                    NextSpanId = 0;
                }

                // CalculateEntries only queues this step; the flag is consumed here, after the
                // rows have been compacted.
                if (RecalculateAfterEntry)
                {
                    // We entered a value into the last line, and so everything needs to be calculated again,
                    // since there is a new input.
                    RecalculateTotals();
                    RecalculateAfterEntry = false;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage RulingSpanListView_Unfocused", 450);
                }
            }
        }



        private void CalculateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                RecalculateTotals();

                MakeSureBlankSpanAtEnd();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage CalculateButton_Clicked", 501);
                }
            }
        }



        /// <summary>
        /// Reset empties the list, so the totals read 0. The padding then rebuilds ten blank rows
        /// with Ids 0 to 9, because GetAvailableSpanId returns 0 on an empty list and counts up
        /// from there.
        /// </summary>
        public void ResetButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                spans.Clear();

                RecalculateTotals();

                MakeSureBlankSpanAtEnd();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage ResetButton_Clicked", 531);
                }
            }
        }



        /// <summary>
        /// Reads every row's Length. Rows that parse as integers add to the total and to the count,
        /// and blank rows are skipped. For example, with "100", "200" and "" the total is 300, the
        /// count is 2 and the ruling span is 173.
        /// </summary>
        void RecalculateTotals()
        {
            int RunningTotal = 0;

            for (int i = 0; i < spans.Count; i++)
            {
                int IntLength;
                if (int.TryParse(spans[i].Length, out IntLength))
                {
                    RunningTotal += IntLength;
                }
            }

            TotalLengthEntry.Text = RunningTotal.ToString();

            int NumberOfSpans = 0;

            for (int i = 0; i < spans.Count; i++)
            {
                int IntLength;
                if (int.TryParse(spans[i].Length, out IntLength))
                {
                    NumberOfSpans += 1;
                }
            }

            NumberOfSpansEntry.Text = NumberOfSpans.ToString();

            RulingSpanEntry.Text = CalculateRulingSpan(spans).ToString();
        }



        /// <summary>
        /// Computes the ruling span as the square root of the sum of the cubed lengths divided by
        /// the sum of the lengths, rounded to a whole number. For example, with 100 and 200 this is
        /// sqrt((1,000,000 + 8,000,000) / 300) = sqrt(30,000) = 173.2, which gives 173.
        /// </summary>
        int CalculateRulingSpan(ObservableCollection<Span> spanLengths)
        {
            double RunningSumOfLengthsCubed = 0;
            double RunningSum = 0;

            for (int i = 0; i < spanLengths.Count; i++)
            {
                int SpanLength;

                if (int.TryParse(spans[i].Length, out SpanLength))
                {
                  RunningSumOfLengthsCubed += Math.Pow(SpanLength, 3);
                  RunningSum += SpanLength;
                }
            }

            // Math.Round with no mode uses banker's rounding, so a result that is exactly halfway
            // goes to the even whole number.
            int RulingSpanLength = (int)Math.Round(Math.Sqrt(RunningSumOfLengthsCubed / RunningSum), 0);

            if (RulingSpanLength < 0)
            {
                RulingSpanLength = 0;
            }

            return RulingSpanLength;
        }


        /// <summary>
        /// Returns one more than the highest Id in the list, or 0 if the list is empty. For
        /// example, with Ids 3, 7 and 5: the start is 3, the 3 gives 4, the 7 gives 8, and the 5
        /// leaves 8. Ids freed by removed rows are not reused.
        /// </summary>
        static int GetAvailableSpanId()
        {
            int ReturnId = 0;

            if (spans.Count < 1)
            {
                return 0;
            }

            ReturnId = spans[0].Id;

            for (int i = 0; i < spans.Count; i++)
            {
                if (spans[i].Id >= ReturnId)
                {
                    ReturnId = spans[i].Id + 1;
                }
            }

            return ReturnId;
        }


        /// <summary>
        /// First compacts the list, then pads it. A list under ten rows is filled up to ten blank
        /// rows. A list of ten or more gets one new blank row only when no row is blank; for
        /// example, ten filled rows become eleven. A null Length does not count as blank here.
        /// </summary>
        static void MakeSureBlankSpanAtEnd()
        {
            MoveFilledSpansToTop();

            bool FoundBlank = false;

            for (int i = 0; i < spans.Count; i++)
            {
                if (spans[i].Length != null && string.IsNullOrEmpty(spans[i].Length))
                {
                    FoundBlank = true;
                    break;
                }
            }

            int NumberOfItems = spans.Count;

            if (NumberOfItems < 10)
            {
                // First try to make it so the minimum number of items in the listview are met.
                // Inserting blank entries for the user to fill in.

                for (int i = NumberOfItems; i < 10; i++)
                {
                    Span NewSpan = new Span();
                    NewSpan.Id = GetAvailableSpanId();
                    NewSpan.Tab = NewSpan.Id;
                    NewSpan.Length = "";
                    spans.Add(NewSpan);
                }
            }
            else
            {
                if (!FoundBlank)
                {
                    Span NewSpan = new Span();
                    NewSpan.Id = GetAvailableSpanId();
                    NewSpan.Tab = NewSpan.Id;
                    NewSpan.Length = "";
                    spans.Add(NewSpan);
                }
            }
        }



        public static void DeleteEntry()
        {
            try
            {
                DeleteSpan = true;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage DeleteEntry", 738);
                }
            }
        }



        /// <summary>
        /// Looks for the realized cell whose entry is bound to the given Id and focuses it. The
        /// cell list comes from the list view's TemplatedItems property, found by name at run time.
        /// Each cell is taken to be a ViewCell whose view is a StackLayout holding the entry. The
        /// method returns false when no realized cell matches. On success it also scrolls to the
        /// last row, whichever row got focus.
        /// </summary>
        bool FocusOnSpan(int focusID)
        {
            var templatedItems = RulingSpanListView.GetType().GetRuntimeProperties().FirstOrDefault(info => info.Name == "TemplatedItems");

            if (templatedItems != null)
            {
                foreach (var cell in (IEnumerable<Cell>)(templatedItems.GetValue(RulingSpanListView) as ITemplatedItemsList<Cell>))
                {

                    var viewCell = (ViewCell)cell;
                    if (viewCell.BindingContext != null && viewCell.BindingContext is Span)
                    {
                        if (viewCell.View != null)
                        {
                            var entry = ((viewCell.View as StackLayout).Children).OfType<DoneEntryCellRenderer>().FirstOrDefault();
                            if (entry != null && ((Span)entry.BindingContext).Id == focusID)
                            {
                                entry.Focus();

                                // Scroll To the bottom, so the user sees an empty entry.
                                RulingSpanListView.ScrollTo(spans[spans.Count - 1], ScrollToPosition.End, true);

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Removes blank, unparsable or over-9999 rows only when a valid row comes after them, so
        /// filled rows move up and trailing blank rows stay. For example, "100", "", "200", ""
        /// becomes "100", "200", "". The padding step then restores the row count.
        /// </summary>
        static void MoveFilledSpansToTop()
        {
            List<int> IdsForRemoval = new List<int>();

            for (int i = 0; i < spans.Count; i++)
            {
                string Length = spans[i].Length;

                int ValueToCheck;

                if ((Length == null) || !int.TryParse(Length, out ValueToCheck) || ValueToCheck > 9999)
                {
                    IdsForRemoval.Add(spans[i].Id);
                }
                else
                {
                    if (IdsForRemoval.Count > 0)
                    {
                        // The removals below change spans, so a snapshot keeps the indexes of the
                        // rows before i stable while it is scanned.
                        List<Span> SpansTempList = spans.ToList();
                        for (int j = 0; j < i; j++)
                        {
                            string LengthOfSpan = SpansTempList[j].Length;

                            int ValueCheck;

                            if ((LengthOfSpan == null) || !int.TryParse(LengthOfSpan, out ValueCheck) || ValueCheck > 9999)
                            {
                                if (IdsForRemoval.Contains(SpansTempList[j].Id))
                                {
                                    IdsForRemoval.Remove(SpansTempList[j].Id);
                                    spans.Remove(SpansTempList[j]);
                                }
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Pads the list, then picks the first blank row as the place to go next. It does not move
        /// focus itself; it sets NextSpanId and GoToNextSpanFlag for AddButton_Clicked or the next
        /// Unfocused to act on. For example, if rows 0 to 2 are filled and row 3 is blank,
        /// NextSpanId becomes 3.
        /// </summary>
        public static void GoToNextEntry()
        {
            try
            {
                MakeSureBlankSpanAtEnd();

                int HighestId = 0;

                if (spans.Count < 1)
                {
                    return;
                }
                else
                {
                    HighestId = spans[0].Id;
                }

                Span TempSpan = new Span();

                for (int i = 0; i < spans.Count; i++)
                {
                    if (spans[i].Length != null && string.IsNullOrEmpty(spans[i].Length))
                    {
                        HighestId = spans[i].Id;
                        NextSpanId = HighestId;
                        GoToNextSpanFlag = true;
                        return;
                    }

                    if (spans[i].Id > HighestId)
                    {
                        HighestId = spans[i].Id;
                        TempSpan.Length = spans[i].Length;
                    }
                }

                TempSpan.Id = HighestId;
                TempSpan.Tab = TempSpan.Id;

                GoToNextSpanFlag = true;
                NextSpanId = HighestId + 1;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage GoToNextEntry", 825);
                }
            }
        }



        /// <summary>
        /// This only sets a flag; the extra recalculation happens at the next Unfocused.
        /// </summary>
        public static void CalculateEntries()
        {
            try
            {
                RecalculateAfterEntry = true;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage CalculateEntries", 849);
                }
            }
        }



        /// <summary>
        /// Consumes the next-row request at once instead of waiting for an unfocus. It clears the
        /// flag so a later Unfocused does not move focus a second time.
        /// </summary>
        void AddButton_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                GoToNextEntry();

                if (GoToNextSpanFlag)
                {
                    // Go to the next entry if the user pressed the plus button.
                    if (!FocusOnSpan(NextSpanId))
                    {
                        // If we didn't focus on the new span, then focus on the last one we knew about.
                        FocusOnSpan(NextSpanId - 1);
                    }

                    GoToNextSpanFlag = false;
                    NextSpanId = 0;
                }

                RecalculateTotals();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage AddButton_Clicked", 879);
                }
            }
        }



        /// <summary>
        /// Removes the row that last had focus, then compacts, pads and recalculates. The
        /// pending-delete flag is cleared too, so a later Unfocused does not blank another row.
        /// With no recorded row, it only pads and recalculates.
        /// </summary>
        void RemoveButton_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (LastFocusedSpanId > -1)
                {
                    for (int i = 0; i < spans.Count; i++)
                    {
                        if (spans[i].Id == LastFocusedSpanId)
                        {
                            spans.Remove(spans[i]);
                        }
                    }

                    DeleteSpan = false;
                    LastFocusedSpanId = -1;
                }

                MakeSureBlankSpanAtEnd();

                RecalculateTotals();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "RulingSpanCalculatorPage RemoveButton_Clicked", 910);
                }
            }
        }
    }
}
