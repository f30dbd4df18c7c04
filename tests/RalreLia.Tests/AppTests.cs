using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalreLia.Helpers;
using RalreLia.Models;
using RalreLia.Views;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreLia.Tests
{
    public class AppTests
    {
        const string SignedOut = "alert: Notice: You have been signed out. Please try to sign back in. [OK]";

        static JObject Kept(Phone phone) => JObject.Parse(File.ReadAllText(Path.Combine(phone.DataFolder, "settings.json")));

        /// <summary>The company with GO-95 rows beside the NESC ones (for conductor 2) and custom database units.</summary>
        static void BothStandards(JObject data)
        {
            var company = data["companies"][0];
            company["databaseUnits"] = "Feet|Pounds|Fahrenheit|Custom";
            var rows = (JArray)company["sagTension"];
            foreach (var row in rows.Where(r => (int)r["ConductorReference"] == 2).ToList())
            {
                var go95 = (JObject)row.DeepClone();
                go95["Id"] = (int)row["Id"] + 1000;
                go95["Standard"] = 1;
                rows.Add(go95);
            }
        }

        // Each side-menu entry opens its page; Record Search is listed for managers only.
        [Fact]
        public void SideMenuOpensEachPageAndRecordSearchForManagersOnly()
        {
            using var backend = new Backend();
            using (var phone = new Phone(backend, Behind.SignedIn(backend)))
            {
                Assert.Contains("menu: Sag & Tension | Devices | Engineering | Ruling Span | Records | Settings | About\n", phone.Screen.Replace("\r", ""));
                foreach (var (entry, page) in new[] { ("Devices", "Devices (DevicesPage)"), ("Engineering", "Engineering (QueryPage)"),
                    ("Ruling Span", "Ruling Span (RulingSpanCalculatorPage)"), ("Records", "Records (RecordsPage)"), ("Settings", "Settings (SettingsPage)"),
                    ("About", "(AboutPage)"), ("Sag & Tension", "Sag & Tension (CalculatePage)") })
                    Assert.Contains("=== " + page + " ===", phone.Do("menu " + entry));
            }
            using var manager = new Phone(backend, Behind.SignedIn(backend, Behind.Manager));
            Assert.Contains("=== Record Search (RecordSearchPage) ===", manager.Do("menu Record Search"));
        }

        // The side menu's list follows the manager flag when the daily sync asks it to.
        [Fact]
        public void MenuListSwapsWithTheManagerFlag()
        {
            Program.Setup(Repo.NewFolder(), null, null, null);
            var menu = new MasterPage();
            bool Listed() => (menu.ListView.ItemsSource as MasterPageItem[])?.Any(item => item.Title == "Record Search") == true;
            foreach (bool manager in new[] { true, false })
            {
                Settings.ManagerSettings = manager;
                menu.ChangeRecordSearchPageVisibility();
                MainLoop.Main.Pump(() => Listed() == manager);
                Assert.Equal(manager, Listed());
            }
        }

        // About shows the app's name and version, and each link opens its URI.
        [Fact]
        public void AboutShowsNameAndVersionAndEachLinkOpensItsUri()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            var about = phone.Do("menu About");
            Assert.Contains("Label AppNameLabel \"RalreLia\"", about);
            Assert.Contains("Label VersionLabel \"Version: 2.2.3.3\"", about);
            foreach (var (label, uri) in new[] { ("RalreLiaSite", "http://www.app-home.example/"), ("PowerlineSite", "http://vendor-home.example/"),
                ("TechSupportLabel", "mailto:support@app-home.example"), ("TermsAndConditionsLabel", "http://www.app-home.example/terms-conditions/"),
                ("PrivacyPolicyLabel", "http://www.app-home.example/privacy-policy/") })
                Assert.Contains("open: " + uri + "\n", phone.Do("tap " + label).Replace("\r", ""));
        }

        // A newer store version shows the alert, whose OK opens the store and closes the app; the
        // same version lets the app run and sets VersionCheck false.
        [Theory]
        [InlineData("2.2.4.0", true)]
        [InlineData("2.2.3.3", false)]
        public void VersionCheckOnMainPage(string storeVersion, bool newer)
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: new JObject { ["latestVersion"] = storeVersion }));
            if (newer)
            {
                Assert.EndsWith("alert: Update: A new version of RalreLia is available on the Google Play Store. Please download the latest update. [OK]", phone.Screen.TrimEnd());
                phone.Do("OK");
                Assert.Contains("open: https://play.google.com/store/apps/details?id=com.seldario.RalreLia\napp closed", phone.Ended().Replace("\r", ""));
            }
            else
            {
                Assert.Contains("=== Sag & Tension (CalculatePage) ===", phone.Screen);
                Assert.False((bool)Kept(phone)["VersionCheckSettings"]);
            }
        }

        // The version rule: 1 = first newer, 2 = second newer, 3 = the compared parts equal (only as
        // many parts as the shorter has), 0 = a part that is not a number (an empty store version).
        [Theory]
        [InlineData("2.2.3.3", "2.2.4.0", 2)]
        [InlineData("2.2.3.3", "2.2.3.3", 3)]
        [InlineData("2.3", "2.2.9", 1)]
        [InlineData("1.4.2", "1.5", 2)]
        [InlineData("1.2", "1.2.1", 3)]
        [InlineData("2.2.3.3", "", 0)]
        [InlineData("2.2.3.3", "2.2.x", 0)]
        public void CompareVersionsCases(string version1, string version2, int expected)
        {
            Assert.Equal(expected, MainPage.CompareVersions(version1, version2));
        }

        // Settings > Update (here Settings opened from the toolbar) checks the licence first;
        // the refusal signs the user out and shows the Sign In page.
        [Fact]
        public void UpdateButtonLicenceRefusalSignsOut()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("tap Settings");
            Assert.Contains(SignedOut, phone.Do("tap UpdateRecordsButton"));
            Assert.Contains("=== Sign In (SignInPage) ===", phone.Do("OK"));
            Assert.False((bool)Kept(phone)["SignedInSettings"]);
        }

        // Behind the licence: the download fills the local tables, a second run finds them up
        // to date, and a table changed on the backend is picked up.
        [Fact]
        public async Task UpdateLocalDatabaseFillsThenIsUpToDateThenPicksUpAChange()
        {
            using var backend = new Backend();
            Behind.SignedIn(backend);
            var company = backend.Data["companies"][0];
            var database = new DatabaseCommands();
            Assert.Equal(company["conductors"].Count(), database.ExecuteSqlStatementOnConductor("Select * From Conductor").Count);
            Assert.Equal(company["sagTension"].Count(), database.ExecuteSqlStatementOnSagTension("Select * From Sag_Tension").Count);
            Assert.False(await database.UpdateLocalDatabase(new ProgressBar()));

            using var changed = new Backend(data => data["companies"][0]["sagTension"][0]["InitialTension"] = 1000);
            Settings.API_URLSettings = changed.Url;
            database = new DatabaseCommands();
            Assert.True(await database.UpdateLocalDatabase(new ProgressBar()));
            Assert.Equal(1000f, database.ExecuteSqlStatementOnSagTension("Select * From Sag_Tension Where Id = 1").Single().InitialTension);
        }

        // Behind the licence for a company named with a '#', on a phone without a GPS fix:
        // the hash is read without the position and both tables are downloaded.
        [Fact]
        public async Task UpdateLocalDatabaseWithoutAFixForACompanyNamedWithAHash()
        {
            using var backend = new Backend();
            var folder = Behind.SignedIn(backend);
            using var pud = new Backend(data => data["companies"][0]["name"] = "Example PUD #1");
            Settings.API_URLSettings = pud.Url;
            Settings.CompanyNameSettings = "Example PUD #1";
            Settings.ConductorHashByteSettings = Settings.SagTensionHashByteSettings = "";
            File.WriteAllText(Path.Combine(folder, "phone.json"), "{}");
            var database = new DatabaseCommands();
            Assert.True(await database.UpdateLocalDatabase(new ProgressBar()).WaitAsync(TimeSpan.FromSeconds(40)));
            Assert.Equal(pud.Data["companies"][0]["sagTension"].Count(), database.ExecuteSqlStatementOnSagTension("Select * From Sag_Tension").Count);
        }

        // Behind the licence with the service unreachable: the update fails and the local
        // tables keep their rows.
        [Fact]
        public async Task UpdateLocalDatabaseWithTheServiceDownKeepsTheTables()
        {
            var backend = new Backend();
            Behind.SignedIn(backend);
            backend.Dispose();
            var database = new DatabaseCommands();
            await Assert.ThrowsAnyAsync<Exception>(() => database.UpdateLocalDatabase(new ProgressBar()));
            Assert.Equal(4, database.ExecuteSqlStatementOnConductor("Select * From Conductor").Count);
        }

        // The Sag & Tension page syncs on appearing when the check-in date is past or a hash
        // is empty; the licence check refuses and signs out. Checked in today with both hashes,
        // the sync is skipped.
        [Theory]
        [InlineData(-1, true)]
        [InlineData(0, false)]
        [InlineData(0, true)]
        public void DailySyncOnAppearingChecksTheLicence(int days, bool hashes)
        {
            using var backend = new Backend();
            var folder = Behind.SignedIn(backend);
            Settings.DateOfCheckInSettings = DateTime.Now.Date.AddDays(days).ToString("MM/dd/yyyy");
            if (!hashes)
                Settings.ConductorHashByteSettings = "";
            using var phone = new Phone(backend, folder);
            if (days < 0 || !hashes)
            {
                Assert.Contains(SignedOut, phone.Screen);
                Assert.Contains("=== Sign In (SignInPage) ===", phone.Do("OK"));
            }
            else
                Assert.Contains("=== Sag & Tension (CalculatePage) ===", phone.Screen);
        }

        // Behind the licence: what the sync reads from the backend (database units, change-
        // password and manager flags, tolerances) and the upload of the stored records, in
        // batches of three.
        [Fact]
        public void DailySyncPiecesAgainstTheBackend()
        {
            using var backend = new Backend(data =>
            {
                BothStandards(data);
                data["companies"][0]["percentTolerance"] = 0.02;
                data["companies"][0]["explicitTolerance"] = 25;
                data["companies"][0]["employees"][1]["changePassword"] = false;
            });
            Behind.SignedIn(backend);
            var client = new DotNetQuickStart(new Uri(Settings.API_URLSettings));
            Assert.Equal("Feet|Pounds|Fahrenheit|Custom", client.DotNetConfigTable.GetDatabaseUnits(Behind.Company, App.UUID));
            var lineman = client.DotNetEmployees.GetChangePassword_Manager(Behind.Company, Behind.Lineman);
            Assert.False(lineman.ChangePassword || lineman.Manager);
            var manager = client.DotNetEmployees.GetChangePassword_Manager(Behind.Company, Behind.Manager);
            Assert.True(manager.ChangePassword && manager.Manager);
            var tolerances = client.DotNetConfigTable.GetTolerances(Behind.Company, App.UUID);
            Assert.Equal((0.02, 25), (tolerances.PercentTolerance, tolerances.ExplicitTolerance));

            var database = new DatabaseCommands();
            foreach (int n in Enumerable.Range(1, 4))
                database.AddSagTensionRecord(new SagTensionRecord { ID = App.UUID + "-" + n, IDNumber = n, Conductor = "1/0 ACSR Raven", RulingSpan = 200, TargetSpan = 250 });
            Assert.True(SagTensionRecord.SendStoredRecords(SagTensionRecord.GetSagTenRecordList(database), client, 3));
            var stored = backend.Data["companies"][0]["records"].Where(r => ((string)r["Id"]).StartsWith(App.UUID)).ToList();
            Assert.Equal(4, stored.Count);
            Assert.All(stored, r => Assert.Equal(Behind.Lineman, (string)r["UserEmail"]));
        }

        // The settings are kept and reach the Sag & Tension page: the auto-conversion
        // threshold and decimal places shape the sag, the return waves add a wave time; Reset
        // Settings puts the defaults back and Delete Records empties the local records.
        [Fact]
        public void SettingsValuesReachSagAndTensionAndResetAndDeleteWork()
        {
            using var backend = new Backend();
            var folder = Behind.SignedIn(backend);
            new DatabaseCommands().AddSagTensionRecord(new SagTensionRecord { ID = App.UUID + "-1", IDNumber = 1, Conductor = "1/0 ACSR Raven" });
            using var phone = new Phone(backend, folder);
            phone.Do("menu Settings");
            phone.Do("type AutoConversionThresholdEntry 24");
            phone.Do("type SagTensionDecimalPlacesEntry 1");
            phone.Do("type ReturnWavesEntry 3");
            Assert.Contains("Label ReturnWavesLabel \"3rd Return Wave\"", phone.Do("menu Sag & Tension"));
            phone.Do("pick ConductorPicker 1/0 ACSR Raven");
            phone.Do("pick RulingSpanPicker 200");
            phone.Do("type TargetSpanEntry 250");
            phone.Do("type TemperatureEntry 60");
            var result = phone.Do("tap CalculateButton");
            Assert.Contains("Entry TargetSagResult \"18.4''\"", result);
            Assert.Contains("Entry ReturnWavesResult \"3.70 s\"", result);

            phone.Do("menu Settings");
            var reset = phone.Do("tap ResetSettingsButton");
            Assert.Contains("Entry AutoConversionThresholdEntry \"120\"", reset);
            Assert.Contains("Entry SagTensionDecimalPlacesEntry \"0\"", reset);
            Assert.Contains("Entry ReturnWavesEntry \"0\"", reset);
            Assert.Contains("Label ReturnWavesLabel \"Return Wave\" hidden", phone.Do("menu Sag & Tension"));

            Assert.Contains("Label RecordCountLabel \"1\"", phone.Do("menu Records"));
            phone.Do("menu Settings");
            phone.Do("tap DeleteRecordsButton");
            Assert.Contains("Locally stored Sag Tension records have been deleted!", phone.Do("Yes"));
            phone.Do("OK");
            Assert.Contains("Label RecordCountLabel \"\"", phone.Do("menu Records"));
        }

        // The settings' input rules: too long or negative input is put back, decimal places above
        // 2 become 2, and a threshold of 0 (sag in feet) pins the decimal places at 2.
        [Fact]
        public void SettingsInputIsPutBackAsTheRulesSay()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend));
            phone.Do("menu Settings");
            foreach (var (command, entry, shown) in new[] {
                ("type AutoConversionThresholdEntry 12345", "AutoConversionThresholdEntry", "120"),
                ("type AutoConversionThresholdEntry -5", "AutoConversionThresholdEntry", "120"),
                ("type SagTensionDecimalPlacesEntry 5", "SagTensionDecimalPlacesEntry", "2"),
                ("type SagTensionDecimalPlacesEntry 12", "SagTensionDecimalPlacesEntry", "2"),
                ("type SagTensionDecimalPlacesEntry 1", "SagTensionDecimalPlacesEntry", "1"),
                ("type SagTensionDecimalPlacesEntry -", "SagTensionDecimalPlacesEntry", "1"),
                ("type AutoConversionThresholdEntry 0", "SagTensionDecimalPlacesEntry", "2"),
                ("type SagTensionDecimalPlacesEntry 1", "SagTensionDecimalPlacesEntry", "2"),
                ("type ReturnWavesEntry 123", "ReturnWavesEntry", "0"),
                ("type ReturnWavesEntry 12", "ReturnWavesEntry", "12"),
                ("type ReturnWavesEntry x", "ReturnWavesEntry", "12") })
                Assert.Contains($"Entry {entry} \"{shown}\"", phone.Do(command));
            var kept = Kept(phone);
            Assert.Equal((0, 2, 12), ((int)kept["AutoConversionInchesSettings"], (int)kept["SagTensionDecimalPlacesSettings"], (int)kept["ReturnWavesSettings"]));
        }

        // With both standards in the local tables and custom database units: the page asks
        // once, the NESC/GO-95 switches take turns and set the loading districts, and custom ruling
        // spans swap the picker for an entry.
        [Fact]
        public void StandardsSwitchesAndCustomRulingSpansReachSagAndTension()
        {
            using var backend = new Backend(BothStandards);
            var folder = Behind.SignedIn(backend);
            Settings.DatabaseUnitsSettings = new DotNetQuickStart(new Uri(backend.Url)).DotNetConfigTable.GetDatabaseUnits(Behind.Company, App.UUID);
            using var phone = new Phone(backend, folder);
            Assert.Contains("alert: Sag Tables: Would you like to use NESC or GO-95 sag tables? [GO-95/NESC]", phone.Screen);
            Assert.Contains("Picker LoadingDistrictPicker \"Heavy\" of [Heavy | Light]", phone.Do("GO-95"));
            phone.Do("menu Settings");
            phone.Do("toggle AllowCustomRulingSpansSwitch");
            var settings = phone.Do("toggle NESCSwitch");
            Assert.Contains("Switch NESCSwitch on", settings);
            Assert.Contains("Switch GO95Switch off", settings);
            var page = phone.Do("menu Sag & Tension");
            Assert.Contains("Picker LoadingDistrictPicker \"Heavy\" of [Heavy | Medium | Light]", page);
            Assert.Contains("Picker RulingSpanPicker none of [] hidden", page);
            Assert.Contains("Entry RulingSpanEntry \"\"\n", page.Replace("\r", ""));
        }
    }
}
