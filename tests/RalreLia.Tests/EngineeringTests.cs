/*
 * End-to-end tests of the Engineering and Ruling Span pages. Each test starts its own Backend and
 * a signed-in Phone, drives the app with text commands through phone.Do, and checks the screen
 * text each command returns. Alerts and action sheets are answered by passing the button's text to
 * Do. Picks and typed values stay on the page between commands, so each search uses everything set
 * before it. One test edits the backend's seed data through a callback before the phone starts.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalreLia.Tests
{
    public class EngineeringTests
    {
        // The blow-out case's stored row (1/0 ACSR Raven, Heavy, ruling span 200, 60°F, wind 6):
        // final tension 790, final sag 1.56' (18.7''), scaled to a 180' span 1.56 x 0.81 = 1.26'
        // (15.2''), blown out sideways by sin(atan(6 x 0.398 / 12 / 0.1452)) x 1.26' = 1.02' (12.2'').
        [Fact]
        public void SearchShowsTheStoredRowScaledToTheTargetSpanAndBlownOut()
        {
            // Each test gets a fresh backend and phone, both disposed by using when the test ends,
            // so no search or span entry carries over.
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("menu Engineering");
            // ConductorPicker is not picked here, so the search uses the conductor the page starts
            // with.
            phone.Do("pick SagConditionPicker Final");
            phone.Do("pick RulingSpanPicker 200");
            phone.Do("type TargetSpanEntry 180");
            phone.Do("pick SearchCasePicker Blow Out Sag");
            var screen = phone.Do("tap SearchButton");
            Assert.Contains("Entry TensionEntry \"790 lbs\"", screen);
            // Sags show rounded to whole inches: 18.7'' gives 19, 15.2'' gives 15 and 12.2'' gives
            // 12.
            Assert.Contains("Entry RulingSpanSagEntry \"19''\"", screen);
            Assert.Contains("Entry TargetSpanSagEntry \"15''\"", screen);
            Assert.Contains("Entry BlowOutSagHorizontalEntry \"12''\"", screen);
        }

        // 3 x (6.76' x (250/300)^2) = 4.69' at the middle of a 250' span, 4k x (s - x) / s^2
        // elsewhere, read at whatever point the slider and the arrows leave it.
        [Fact]
        public void SliderAndArrowsShowTheSagAtThatPointOfTheTargetSpan()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("menu Engineering");
            phone.Do("pick ConductorPicker #2 AL Triplex Service");
            phone.Do("pick SagConditionPicker Final");
            phone.Do("pick RulingSpanPicker 300");
            phone.Do("type TargetSpanEntry 250");
            phone.Do("pick SearchCasePicker Sag at 120°F");
            // The 120°F row's 6.76' sag scaled to the 250' span is 6.76 x (250/300)^2 = 4.694', or
            // 56.3'', which shows as 56.
            Assert.Contains("Entry TargetSpanSagEntry \"56''\"", phone.Do("tap SearchButton"));
            foreach (var move in new[] { "slide PointSlider 50", "tap RightArrow", "tap LeftArrow", "tap LeftArrow", "slide PointSlider 0" })
            {
                var screen = phone.Do(move);
                // InvariantCulture makes the decimal point parse the same on any machine culture.
                double x = double.Parse(Regex.Match(screen, "Slider PointSlider ([0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
                // The same parabola is recomputed for the point read back. At x = 50 it gives 4 x
                // 4.694 x 50 x 200 / 62500 = 3.004', or 36.05'', which rounds to 36.
                double inches = 4 * 6.76 * Math.Pow(250 / 300.0, 2) * x * (250 - x) / (250 * 250) * 12;
                // x is formatted by C#'s default double formatting, so the label must print the
                // position the same way, e.g. 50 with no decimals.
                Assert.Contains($"Label SliderValueLabel \"{x}'\"", screen);
                // Math.Round without a mode rounds midpoints to even, so the app's rounding has to
                // agree at exact halves.
                Assert.Contains($"Entry TargetSpanSagEntry \"{Math.Round(inches)}''\"", screen);
            }
            // Sliding to 0 puts the point on the span's end, where x(s - x) is zero and so is the
            // sag.
            Assert.Contains("Entry TargetSpanSagEntry \"0''\"", phone.Screen);
        }

        // Each search case takes its temperature, wind, ice and K from the district, the conductor's
        // maximum operating temperature or the custom pickers, and finds its stored row (initial,
        // no target span: the target span sag is the ruling span's).
        [Fact]
        public void SearchCasesFindTheirStoredRows()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("menu Engineering");
            phone.Do("pick RulingSpanPicker 200");
            // Each tuple is a case, its expected tension and its sag. No target span is typed, so
            // both sag entries must show the same value.
            foreach (var (searchCase, tension, sag) in new[] {
                ("NESC Heavy Design Tension", "2190 lbs", "31''"), ("Sag at 32°F with 0.5'' Ice", "1800 lbs", "24''"),
                ("Sag at 212°F", "500 lbs", "17''"), ("Sag at 120°F", "569 lbs", "15''"), ("Sag at 0°F", "964 lbs", "9''") })
            {
                phone.Do("pick SearchCasePicker " + searchCase);
                var screen = phone.Do("tap SearchButton");
                Assert.Contains($"Entry TensionEntry \"{tension}\"", screen);
                Assert.Contains($"Entry RulingSpanSagEntry \"{sag}\"", screen);
                Assert.Contains($"Entry TargetSpanSagEntry \"{sag}\"", screen);
            }
            // Custom shows the temperature picker starting at 0 with its five choices.
            Assert.Contains("Picker TemperaturePicker \"0\" of [0 | 32 | 60 | 120 | 212]", phone.Do("pick SearchCasePicker Custom"));
            phone.Do("pick TemperaturePicker 60");
            Assert.Contains("Entry TensionEntry \"745 lbs\"", phone.Do("tap SearchButton"));
            phone.Do("pick KPicker 0.3");
            // With K set to 0.3 on top of 60°F, no stored row matches and the search raises the
            // error alert.
            Assert.Contains("alert: Error: No sag tension record found!", phone.Do("tap SearchButton"));
            // Dismissing the alert lets the next command reach the page.
            phone.Do("OK");

            // The maximum operating temperature falls back to the service column; the district
            // sets the design and ice cases.
            Assert.Contains("Sag at 167°F", phone.Do("pick ConductorPicker #2 AL Triplex Service"));
            // The alert is the screen's last line. Trim drops the trailing newline so that [^1] is
            // that line and not an empty string.
            Assert.StartsWith("alert: Error: No ruling spans found for #2 AL Triplex Service in NESC Medium", phone.Do("pick LoadingDistrictPicker Medium").Trim().Split('\n')[^1]);
            // The screen after OK must already list the Medium district's ice case.
            var medium = phone.Do("OK");
            Assert.Contains("Sag at 32°F with 0.25'' Ice", medium);
            medium = phone.Do("pick SearchCasePicker NESC Medium Design Tension");
            // In the Medium design case each picker holds a single fixed value and is hidden, so
            // the user cannot change it.
            Assert.Contains("Picker TemperaturePicker \"15\" of [15] hidden", medium);
            Assert.Contains("Picker WindPicker \"4\" of [4] hidden", medium);
            Assert.Contains("Picker IcePicker \"0.25\" of [0.25] hidden", medium);
            Assert.Contains("Picker KPicker \"0.2\" of [0.2] hidden", medium);
            // The search is checked as disabled in this state, after the no-ruling-spans alert for
            // this conductor and district.
            Assert.Contains("Button SearchButton \"Search\" disabled", medium);
        }

        // A conductor with rows before and after the spacer cables are attached asks which to show.
        [Fact]
        public void BeforeOrAfterAttachmentPicksTheRow()
        {
            // The callback changes the seed data before the app reads it. It clones the first
            // conductor as reference 5 and marks it BeforeAndAfter.
            using var backend = new Backend(data =>
            {
                var company = data["companies"][0];
                var messenger = (JObject)company["conductors"][0].DeepClone();
                messenger["Reference"] = 5;
                messenger["Description"] = "Spacer Messenger";
                messenger["BeforeAndAfter"] = true;
                ((JArray)company["conductors"]).Add(messenger);
                // Two rows are cloned from the second stored row for conductor 5: before
                // attachment with 1.0' and 700 lbs, after with 2.0' and 1400 lbs.
                foreach (var (id, before, sag, tension) in new[] { (29, true, 1.0, 700), (30, false, 2.0, 1400) })
                {
                    var row = (JObject)company["sagTension"][1].DeepClone();
                    row["Id"] = id;
                    row["ConductorReference"] = 5;
                    row["BeforeAttachment"] = before;
                    row["AfterAttachment"] = !before;
                    row["InitialSag"] = sag;
                    row["InitialTension"] = tension;
                    ((JArray)company["sagTension"]).Add(row);
                }
            });
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("menu Engineering");
            phone.Do("pick ConductorPicker Spacer Messenger");
            phone.Do("pick RulingSpanPicker 200");
            phone.Do("pick SearchCasePicker Custom");
            phone.Do("pick TemperaturePicker 60");
            // The search stops at a Before/After alert instead of showing a row, and the answer
            // picks the row.
            Assert.Contains("alert: Before or After Attachment:", phone.Do("tap SearchButton"));
            Assert.Contains("Entry TensionEntry \"700 lbs\"", phone.Do("Before"));
            // The before row's 1.0' sag shows as 12''. The after row's 2.0' below shows as 24''.
            Assert.Contains("Entry RulingSpanSagEntry \"12''\"", phone.Screen);
            // A second search brings the alert back so the other answer can be checked.
            phone.Do("tap SearchButton");
            Assert.Contains("Entry TensionEntry \"1400 lbs\"", phone.Do("After"));
            Assert.Contains("Entry RulingSpanSagEntry \"24''\"", phone.Screen);
        }

        // The ruling span is sqrt((300^3 + 400^3 + 500^3) / 1200) = 424.3; without the last one typed, 360.6.
        [Fact]
        public void RulingSpanFollowsTheTypedSpansRemoveAndReset()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("menu Ruling Span");
            phone.Do("type Length@1 300");
            phone.Do("type Length@2 400");
            var screen = phone.Do("type Length@3 500");
            // 300 + 400 + 500 = 1200 over three spans, and the ruling span of 424.26 shows rounded
            // to 424.
            Assert.Contains("Entry TotalLengthEntry \"1200\"", screen);
            Assert.Contains("Entry NumberOfSpansEntry \"3\"", screen);
            Assert.Contains("Entry RulingSpanEntry \"424\"", screen);
            // Remove clears the last filled row, so the 500 span drops out. sqrt((300^3 + 400^3) /
            // 700) = sqrt(130000) = 360.56 shows as 361.
            screen = phone.Do("tap RemoveButton");
            Assert.Contains("  3: Length=\"\"", screen);
            Assert.Contains("Entry TotalLengthEntry \"700\"", screen);
            Assert.Contains("Entry NumberOfSpansEntry \"2\"", screen);
            Assert.Contains("Entry RulingSpanEntry \"361\"", screen);
            // Reset blanks every row and brings all three totals back to zero.
            screen = phone.Do("tap ResetButton");
            Assert.Contains("  1: Length=\"\"", screen);
            Assert.Contains("Entry TotalLengthEntry \"0\"", screen);
            Assert.Contains("Entry NumberOfSpansEntry \"0\"", screen);
            Assert.Contains("Entry RulingSpanEntry \"0\"", screen);
        }

        // Four digits at most and whole numbers only (else the text stays as it was); a zero span
        // counts but adds nothing; Add moves to the next blank row, so Remove takes that one; a
        // filled tenth row brings an eleventh.
        [Fact]
        public void RulingSpanRowsRefuseBadLengthsAndGrow()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("menu Ruling Span");
            phone.Do("type Length@1 9999");
            // 12345 has five digits, so it is refused and row 1 keeps 9999.
            Assert.Contains("  1: Length=\"9999\"", phone.Do("type Length@1 12345"));
            // 12a is not a whole number, so row 2 stays blank.
            Assert.Contains("  2: Length=\"\"", phone.Do("type Length@2 12a"));
            var screen = phone.Do("type Length@2 0");
            Assert.Contains("Entry TotalLengthEntry \"9999\"", screen);
            Assert.Contains("Entry NumberOfSpansEntry \"2\"", screen);
            // With spans 9999 and 0, sqrt((9999^3 + 0) / 9999) = 9999, while the zero span still
            // counts toward the number of spans.
            Assert.Contains("Entry RulingSpanEntry \"9999\"", screen);
            phone.Do("tap AddButton");
            // After Add the current row is the blank row 3, so Remove clears that row and row 2
            // keeps its 0.
            Assert.Contains("  2: Length=\"0\"", phone.Do("tap RemoveButton"));
            // Rows 3 to 10 get 300 to 1000. Filling row 10 adds an eleventh blank row, which is
            // not counted as a span.
            for (int row = 3; row <= 10; row++)
                screen = phone.Do($"type Length@{row} {row}00");
            Assert.Contains("ListView RulingSpanListView 11 rows", screen);
            Assert.Contains("  11: Length=\"\"", screen);
            Assert.Contains("Entry NumberOfSpansEntry \"10\"", screen);
        }
    }
}
