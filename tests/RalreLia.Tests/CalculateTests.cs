using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalreLia.Helpers;
using RalreLia.Models;
using Xunit;
using static RalreLia.Views.CalculatePage;

namespace RalreLia.Tests
{
    public class CalculateTests
    {
        // Hand checks use the shipped rows of 1/0 ACSR Raven (weight 0.1452), Heavy, NESC:
        // span 200 at 0/60/120 F: initial sag 0.75/0.98/1.28 ft, tension 964/745/569 lbs;
        // span 300 at 0/60: sag 1.78/2.13 ft, tension 920/766 lbs.

        static Phone SignedIn(Backend backend) => new Phone(backend, Behind.SignedIn(backend));

        // Raven, a ruling span ("200" from the picker, "type RulingSpanEntry 250" with custom spans
        // on), target span and temperature, then Calculate.
        static string Pick(Phone phone, string span, string targetSpan, string temperature)
        {
            phone.Do("pick ConductorPicker 1/0 ACSR Raven");
            phone.Do(span.StartsWith("type") ? span : "pick RulingSpanPicker " + span);
            phone.Do("type TargetSpanEntry " + targetSpan);
            phone.Do("type TemperatureEntry " + temperature);
            return phone.Do("tap CalculateButton");
        }

        // Changes made on the Settings page, back to Sag & Tension.
        static void InSettings(Phone phone, params string[] lines)
        {
            phone.Do("tap Settings");
            foreach (var line in lines)
                phone.Do(line);
            phone.Do("tap Back");
        }

        static void Shows(string screen, string sag, string tension)
        {
            Assert.Contains("Entry TargetSagResult \"" + sag + "\"", screen);
            Assert.Contains("Entry TargetTensionResult \"" + tension + "\"", screen);
        }

        // An exact row, a temperature between rows (30 F: sag 0.865 ft = 10.4 in, tension
        // 854.5), a shorter target span (0.865 x (150/200)^2 = 0.487 ft = 5.8 in) and a
        // temperature below the table.
        [Fact]
        public void CalculateInterpolatesTemperatureScalesTheTargetSpanAndRefusesOutOfRange()
        {
            using var backend = new Backend();
            using var phone = SignedIn(backend);
            Shows(Pick(phone, "200", "200", "60"), "12''", "745 lbs");
            phone.Do("type TemperatureEntry 30");
            Shows(phone.Do("tap CalculateButton"), "10''", "854 lbs");
            phone.Do("type TargetSpanEntry 150");
            Shows(phone.Do("tap CalculateButton"), "6''", "854 lbs");
            phone.Do("type TemperatureEntry -10");
            Assert.Contains("alert: Error: Temperature is out of valid range!", phone.Do("tap CalculateButton"));
        }

        // Custom ruling span 250 at 60 F: sag (0.98 + 2.13) / 2 = 1.555 ft = 18.66 in, tension
        // 755.5, 3 return waves sqrt(1.555 x 12 / 48.3) x 6 = 3.73 s; at 30 F each span is first
        // interpolated in temperature: sag (0.865 + 1.955) / 2 = 1.41 ft, tension 848.75. Shown
        // with a 6 in threshold and 2 decimal places. Span 300 lacks its 120 F row here, which
        // fails the lookup at 90 F: the app's error message.
        [Fact]
        public void CustomRulingSpanInterpolatesBetweenSpansAndShowsReturnWaves()
        {
            using var backend = new Backend(d =>
            {
                d["companies"][0]["databaseUnits"] = "Feet|Pounds|Fahrenheit|Custom";
                d["companies"][0]["sagTension"].First(r => (int)r["Id"] == 6).Remove();
            });
            using var phone = SignedIn(backend);
            InSettings(phone, "toggle AllowCustomRulingSpansSwitch", "type ReturnWavesEntry 3", "type AutoConversionThresholdEntry 6", "type SagTensionDecimalPlacesEntry 2");
            var screen = Pick(phone, "type RulingSpanEntry 250", "250", "60");
            Shows(screen, "1' - 6.66''", "756 lbs");
            Assert.Contains("Entry ReturnWavesResult \"3.73 s\"", screen);
            phone.Do("type TemperatureEntry 30");
            Shows(phone.Do("tap CalculateButton"), "1' - 4.92''", "849 lbs");
            phone.Do("type TemperatureEntry 90");
            Assert.Contains("alert: Error: An error occurred! Please try again!", phone.Do("tap CalculateButton"));
            phone.Do("OK");
            phone.Do("type RulingSpanEntry 350");
            Assert.Contains("alert: Error: Ruling Span is out of valid range!", phone.Do("tap CalculateButton"));
        }

        static JObject Row(int id, int conductor, double sag, double tension, bool before = false, bool after = false, int standard = 0, int span = 200, int temperature = 60) =>
            JObject.FromObject(new { Id = id, ConductorReference = conductor, LoadingZone = "Heavy", RulingSpan = span, Temperature = temperature, InitialSag = sag, InitialTension = tension,
                FinalSag = sag, FinalTension = tension, Ice = 0, Wind = 0, K = 0, BeforeAttachment = before, AfterAttachment = after, Standard = standard });

        // Tables holding GO-95 rows (Standard 1) ask for the standard; a messenger conductor with
        // before and after attachment rows asks which to show.
        [Fact]
        public void StandardChoiceAndAttachmentQuestionPickTheirRows()
        {
            using var backend = new Backend(d =>
            {
                var company = d["companies"][0];
                var messenger = (JObject)company["conductors"][0].DeepClone();
                messenger["Reference"] = 5;
                messenger["Description"] = "052 AWA Messenger";
                messenger["BeforeAndAfter"] = true;
                ((JArray)company["conductors"]).Add(messenger);
                foreach (var row in new[] { Row(101, 5, 1.5, 1000, before: true), Row(102, 5, 2.5, 1600, after: true), Row(103, 1, 1.2, 700, standard: 1) })
                    ((JArray)company["sagTension"]).Add(row);
            });
            using var phone = SignedIn(backend);
            Assert.Contains("alert: Sag Tables: Would you like to use NESC or GO-95 sag tables? [GO-95/NESC]", phone.Screen);
            Assert.Contains("Picker LoadingDistrictPicker \"Heavy\" of [Heavy | Light]", phone.Do("GO-95"));
            Shows(Pick(phone, "200", "200", "60"), "14''", "700 lbs");

            InSettings(phone, "toggle NESCSwitch");
            phone.Do("pick ConductorPicker 052 AWA Messenger");
            phone.Do("pick RulingSpanPicker 200");
            Assert.Contains("alert: Before or After Attachment:", phone.Do("tap CalculateButton"));
            Shows(phone.Do("Before"), "18''", "1000 lbs");
            phone.Do("tap CalculateButton");
            Shows(phone.Do("After"), "30''", "1600 lbs");
        }

        // Tables in metres, newtons and Celsius: the typed span (250 ft = 76.2 m) and temperature
        // (59 F = 15 C) are converted to the tables' units, the tension back to pounds. Sag
        // 0.3 + 16.2 x 0.012 = 0.4944 m = 19.5 in, 1.62 ft with a threshold of 0; tension
        // 3354 N = 754 lbs.
        [Fact]
        public void MetricTablesConvertTheTemperatureAndShowTheTensionInPounds()
        {
            using var backend = new Backend(d =>
            {
                d["companies"][0]["databaseUnits"] = "Meters|Newtons|Celsius|Custom";
                d["companies"][0]["sagTension"] = new JArray(Row(1, 1, 0.3, 3300, span: 60, temperature: 15), Row(2, 1, 0.66, 3400, span: 90, temperature: 15));
            });
            using var phone = SignedIn(backend);
            InSettings(phone, "toggle AllowCustomRulingSpansSwitch");
            Shows(Pick(phone, "type RulingSpanEntry 250", "250", "59"), "19''", "754 lbs");
            InSettings(phone, "type AutoConversionThresholdEntry 0");
            Shows(phone.Do("tap CalculateButton"), "1.62'", "754 lbs");
        }

        // The line filter page narrows the conductor list; it keeps at least one type on.
        [Fact]
        public void ConductorFilterNarrowsTheListAndKeepsOneTypeOn()
        {
            using var backend = new Backend();
            using var phone = SignedIn(backend);
            Assert.Contains("=== Line Filter", phone.Do("tap ConductorLabel"));
            phone.Do("toggle PrimaryConductorSwitch");
            phone.Do("toggle NeutralConductorSwitch");
            Assert.Contains("Picker ConductorPicker none of [#2 AL Triplex Service | 3/8 EHS Steel Shield]", phone.Do("tap ApplyButton"));
            phone.Do("tap ConductorLabel");
            foreach (var type in new[] { "Secondary", "Service", "Shield", "SpacerPhase", "SpacerMessenger", "AerialCable" })
                phone.Do("toggle " + type + "ConductorSwitch");
            Assert.Contains("alert: Error: Please select at least one type of conductor!", phone.Do("tap ApplyButton"));
        }

        // The nearest weather station to the phone's position gives the temperature, cut to
        // whole degrees.
        [Fact]
        public void LocationButtonFillsTheNearestStationsTemperature()
        {
            using var backend = new Backend(d => ((JArray)d["weatherStations"]).Add(JObject.FromObject(new { name = "Mesa", latitude = 35.1, longitude = -106.6, temperatureF = 71.6 })));
            using var phone = SignedIn(backend);
            Assert.Contains("Entry TemperatureEntry \"71\"", phone.Do("tap Location"));
        }

        // Each prompt shows the logged value in its unit; the dedicated prompts cap it, and a
        // negative or non-numeric answer is asked again.
        [Fact]
        public void LoggedValuesShowInTheirUnitsCappedAndReasked()
        {
            using var backend = new Backend();
            using var phone = SignedIn(backend);
            InSettings(phone, "type ReturnWavesEntry 3");
            Pick(phone, "200", "200", "60");
            Assert.Contains("ask: Logged Sag (in)", phone.Do("tap Edit Sag"));
            Assert.Contains("Entry InstalledValueEntry \"13''\"", phone.Do("13"));
            phone.Do("tap Edit Sag");
            Assert.Contains("Entry InstalledValueEntry \"500' - 0''\"", phone.Do("7200"));
            phone.Do("tap Edit Tension");
            Assert.Contains("Entry InstalledValueEntry \"100000 lbs\"", phone.Do("200000"));
            phone.Do("tap Edit Wave Time");
            Assert.Contains("Entry InstalledValueEntry \"2500.00 s\"", phone.Do("3000"));
            phone.Do("tap Edit Value");
            Assert.Contains("ask: Logged Return Wave Time (s) [-5]", phone.Do("-5"));
            var screen = phone.Do("3.1");
            Assert.Contains("Label InstalledValueLabel \"Logged Return Wave Time\"", screen);
            Assert.Contains("Entry InstalledValueEntry \"3.10 s\"", screen);
            Assert.Contains("Button SaveButton \"Save\"\n", screen);
        }

        // 800 lbs is outside 745 +/- 5%; 760 is inside it but outside the tension at the
        // weather station's 68 F (745 - 176 x 8/60 = 721.5 +/- 5%). The record keeps the
        // position, that temperature, the targets and the quantities derived from 760 lbs
        // (sag 0.1452 x 200^2 / (8 x 760) = 0.955 ft, 3 return waves 2.923 s).
        [Fact]
        public void SaveAsksAboutToleranceAndStoresTheRecord()
        {
            using var backend = new Backend();
            using var phone = SignedIn(backend);
            InSettings(phone, "type ReturnWavesEntry 3");
            phone.Do("type WorkPointEntry Pole 7 to 8");
            Pick(phone, "200", "200", "60");
            phone.Do("tap Edit Tension");
            phone.Do("800");
            Assert.Contains("sheet: Conductor Category", phone.Do("tap SaveButton"));
            Assert.Contains("alert: Warning: Logged Tension is outside of tolerance limits.", phone.Do("Neutral"));
            phone.Do("No");
            phone.Do("tap Edit Tension");
            phone.Do("760");
            phone.Do("tap SaveButton");
            Assert.Contains("the location's temperature (68°F) has caused the Logged Tension to be outside of tolerance limits", phone.Do("Neutral"));
            Assert.Contains("alert: Saved: Record has been saved!", phone.Do("Yes"));
            phone.Do("OK");
            var screen = phone.Do("menu Records");
            Assert.Contains("Label ConductorLabel \"1/0 ACSR Raven / Neutral\"", screen);
            Assert.Contains("Label InstalledValueLabel \"760 lbs\"", screen);
            Assert.Contains("Label RecordCountLabel \"1\"", screen);
            phone.Do("quit");

            Stubs.Host.Program.Setup(phone.DataFolder, null, null, null);
            var record = SagTensionRecord.GetSagTenRecordList(new DatabaseCommands()).Single();
            Assert.Equal(App.UUID + "-" + DateTime.Today.ToString("MM-dd-yyyy") + "-2", record.ID);
            Assert.Equal((35.08, -106.65, 68.0, "Pole 7 to 8"), (record.Latitude, record.Longitude, record.InstalledTemp, record.WorkPoint));
            Assert.Equal((745.0, 0.98, 2.961), (record.TargetTension, Math.Round(record.TargetSag, 3), Math.Round(record.TargetWaveTime, 3)));
            Assert.Equal((760.0, 0.955, 2.923), (record.InstalledTension, Math.Round(record.InstalledSag, 3), Math.Round(record.InstalledWaveTime, 3)));
        }

        // Offline on a new day (no check-in): each time the page appears again, its saves
        // keep record ids of their own.
        [Fact]
        public void OfflineSavesOnANewDayKeepTheirOwnRecordIds()
        {
            string folder;
            using (var backend = new Backend())
                folder = Behind.SignedIn(backend);
            Settings.DateOfCheckInSettings = DateTime.Now.Date.AddDays(-1).ToString("MM/dd/yyyy");
            using var phone = new Phone(null, folder);
            foreach (var count in new[] { "1", "2" })
            {
                phone.Do("menu Sag & Tension");
                Pick(phone, "200", "200", "60");
                phone.Do("tap Edit Tension");
                phone.Do("745");
                phone.Do("tap SaveButton");
                phone.Do("Neutral");
                phone.Do("OK");
                Assert.Contains("Label RecordCountLabel \"" + count + "\"", phone.Do("menu Records"));
            }
        }

        static void FreshSettings() => Stubs.Host.Program.Setup(Repo.NewFolder(), null, null, null);

        static Sag_Tension[] Rows(params float[] temperatures) => temperatures.Select(t => new Sag_Tension { Temperature = t, RulingSpan = t }).ToArray();

        // The bracketing rows of a value: [nearest at or below, nearest above]; a value outside
        // the table leaves the first above it or the second below it, which the page refuses.
        [Theory]
        [InlineData(30, 0, 60)]
        [InlineData(60, 60, 120)]
        [InlineData(120, 120, 120)]
        [InlineData(-10, 0, 0)]
        [InlineData(130, 120, 120)]
        public void TwoClosestRowsBracketTheValue(double value, float below, float above)
        {
            FreshSettings();
            var rows = Rows(120, 0, 60);
            Assert.Equal(new[] { below, above }, FindTwoClosestTemperatures(rows, value).Select(r => r.Temperature));
            Assert.Equal(new[] { below, above }, FindTwoClosestRulingSpans(rows, value).Select(r => r.RulingSpan));
        }

        // Sag is shown in whole inches up to the threshold, feet and inches above it, in inches
        // with the set decimals, in feet alone with a threshold of 0, never under 1 inch; tension
        // never under 1 lbs.
        [Fact]
        public void SagAndTensionDisplayRules()
        {
            FreshSettings();
            Assert.Equal("12' - 0''", DisplaySagResult(12.0));
            Assert.Equal("1''", DisplaySagResult(0.01));
            Assert.Equal("1 lbs", DisplayTensionResult(0));
            Settings.AutoConversionInchesSettings = 6;
            Settings.SagTensionDecimalPlacesSettings = 2;
            Assert.Equal("4.80''", DisplaySagResult(0.4));
            Settings.AutoConversionInchesSettings = 0;
            Assert.Equal("12.50'", DisplaySagResult(12.5));
        }

        // The band is the target plus or minus the larger of 5% and 10 lbs, its edges inside.
        [Theory]
        [InlineData(745, 782.2, true)]
        [InlineData(745, 707.8, true)]
        [InlineData(745, 782.3, false)]
        [InlineData(100, 110, true)]
        [InlineData(100, 89.5, false)]
        public void ToleranceBand(double target, double installed, bool inside)
        {
            FreshSettings();
            Assert.Equal(inside, CheckIfTensionInsideTolerance(target, installed));
        }

        [Fact]
        public void UnitConversionsAndLoggedValueFormulas()
        {
            FreshSettings();
            Assert.Equal((15, 16, 59), (ConvertFahrenheitToCelsius(59), ConvertFahrenheitToCelsius(60), ConvertCelsiusToFahrenheit(15)));
            Assert.Equal((7620.0, 102.5), (RoundToNearestNESCCentimeter(250 * FromFeetToCentimetersFactor), RoundToNearestNESCCentimeter(101.3)));
            Assert.Equal((1.5, 18.0, 13 / 12.0), (ConvertSagStringToFeet("1' - 6''"), ConvertStringSagToInches("1' - 6''"), ConvertSagStringToFeet("13''")));
            Assert.Equal(740.816, CalculateTension(0.98, 0.1452, 200), 3);
            Settings.ReturnWavesSettings = 3;
            Assert.Equal(4.025, CalculateSagFromReturnWaveTime(6), 9);
        }
    }
}
