using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalreLia.Models;
using Xunit;

namespace RalreLia.Tests
{
    public class DeviceTests
    {
        // A dynamometer in range, as phone.json gives it: name Laird-000000N (Dillon- when asked),
        // serial 000000N.
        static JObject Dyno(int n, double force, string capacity = "10000", string firmware = "2.10.1",
            string calibrationDate = "01/15/2027", string maker = "Laird") => new JObject
        {
            ["name"] = maker + "-000000" + n,
            ["uuid"] = "00000000-0000-0000-0000-00000000000" + n,
            ["firmware"] = firmware,
            ["serial"] = "000000" + n,
            ["capacity"] = capacity,
            ["calibrationDate"] = calibrationDate,
            ["force"] = force,
        };

        static JObject InRange(params JObject[] dynos) => new JObject { ["dynamometers"] = new JArray(dynos) };

        static readonly JObject Headset = new JObject { ["name"] = "Headset", ["uuid"] = "00000000-0000-0000-0000-000000000009" };

        // Changes what the phone's state file says, as the world around the phone would.
        static void SetInRange(Phone phone, Action<JObject> change)
        {
            string path = Path.Combine(phone.DataFolder, "phone.json");
            var state = JObject.Parse(File.ReadAllText(path));
            change(state);
            File.WriteAllText(path + ".new", state.ToString());
            File.Move(path + ".new", path, true);
        }

        static void SetForce(Phone phone, int index, double force) =>
            SetInRange(phone, state => state["dynamometers"][index]["force"] = force);

        // Shows the screen again until it holds what is awaited; returns all that was shown meanwhile.
        static string Until(Phone phone, string shown, Func<string, bool> awaited)
        {
            var all = new StringBuilder(shown);
            for (int i = 0; i < 30 && !awaited(shown); i++)
            {
                Thread.Sleep(500);
                all.Append(shown = phone.Do("show"));
            }
            Assert.True(awaited(shown), shown);
            return all.ToString();
        }

        static int Rows(string screen) => int.Parse(Regex.Match(screen, @"ListView DevicesListView (\d+) rows").Groups[1].Value);

        // Opens the Devices page, waits until the scan lists `listed` rows and taps the last one.
        static string ConnectLast(Phone phone, int listed)
        {
            Until(phone, phone.Do("menu Devices"), s => Rows(s) == listed);
            return phone.Do("item DevicesListView " + listed);
        }

        static BluetoothDevice[] Stored(Phone phone)
        {
            using var db = new SQLite.SQLiteConnection(Path.Combine(phone.DataFolder, "LocalSagTables.db"));
            return db.Query<BluetoothDevice>("Select * From BluetoothDevice Order By Name").ToArray();
        }

        static string Entry(int device, string text, bool red = false) =>
            $"Device{device}LiveTensionEntry \"{text}\" bg=#{(red ? "FFFF0000" : "FFFFFFFF")}";

        // Sag & Tension inputs chosen while nothing is connected (the page keeps them): 1/0 ACSR Raven,
        // ruling and target span 200, 60 F give a target tension of 745 lbs.
        static void EnterCase(Phone phone, int conductor = 1)
        {
            phone.Do("pick ConductorPicker " + conductor);
            phone.Do("pick RulingSpanPicker 200");
            phone.Do("type TargetSpanEntry 200");
            phone.Do("type TemperatureEntry 60");
        }

        // The Devices page lists the dynamometers in range (Laird or Dillon only); when none
        // was found the user may stop, and the Scan button scans again.
        [Fact]
        public void DevicesPageListsDynamometersAndScanButtonScansAgain()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: InRange(Headset)));
            var screen = Until(phone, phone.Do("menu Devices"), s => s.Contains("alert: No Devices Found"));
            Assert.Contains("ListView DevicesListView 0 rows hidden", screen);
            Assert.Contains("Button StartScanButton \"Scan\"\n", phone.Do("No").Replace("\r", ""));
            SetInRange(phone, state => state["dynamometers"] = new JArray(Dyno(1, 0), Headset, Dyno(2, 0, maker: "Dillon")));
            screen = Until(phone, phone.Do("tap StartScanButton"), s => Rows(s) == 2);
            Assert.Contains("1: NameLabel=\"Laird-0000001\"", screen);
            Assert.Contains("2: NameLabel=\"Dillon-0000002\"", screen);
            Assert.DoesNotContain("Headset", screen);
        }

        // A tap connects (connected rows first), at most four; on connect the device's firmware,
        // serial, capacity and calibration date are kept; a tap on a connected row disconnects.
        [Fact]
        public void TappingRowsConnectsUpToFourKeepsPropertiesAndDisconnects()
        {
            using var backend = new Backend();
            var state = InRange(Dyno(1, 0), Dyno(2, 0), Dyno(3, 0), Dyno(4, 0, capacity: "5000", calibrationDate: "02/28/2028"), Dyno(5, 0, maker: "Dillon"));
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: state));
            for (int connected = 0; connected < 4; connected++)
            {
                Until(phone, ConnectLast(phone, 5), s => Regex.Matches(s, "ConnectedLabel=\"Connected\"").Count > connected);
                Assert.Equal(connected + 1, Regex.Matches(phone.Screen, "ConnectedLabel=\"Connected\"").Count);
            }
            var screen = ConnectLast(phone, 5);
            Assert.Contains("alert: Maximum Devices Reached: The maximum number of devices that can be connected to has been reached.", screen);
            screen = phone.Do("OK");
            for (int row = 1; row <= 4; row++)
                Assert.Matches($"{row}: NameLabel=\"[^\"]+\" \\| ConnectedLabel=\"Connected\"", screen);
            Assert.Matches("5: NameLabel=\"Laird-0000001\" \\| NicknameEntry", screen);
            var stored = Stored(phone);
            Assert.Equal(new[] { "Dillon-0000005", "Laird-0000002", "Laird-0000003", "Laird-0000004" }, stored.Select(d => d.Name));
            Assert.All(stored, d => Assert.Equal("2.10.1", d.Firmware));
            Assert.Equal(new[] { "0000005", "0000002", "0000003", "0000004" }, stored.Select(d => d.SerialNumber));
            Assert.Equal(new[] { 10000, 10000, 10000, 5000 }, stored.Select(d => d.LoadLimit));
            Assert.Equal(new[] { "01/15/2027", "01/15/2027", "01/15/2027", "02/28/2028" }, stored.Select(d => d.CalibrationDate));
            string first = Regex.Match(screen, "1: NameLabel=\"([^\"]+)\"").Groups[1].Value;
            screen = phone.Do("item DevicesListView 1");
            Assert.Equal(3, Regex.Matches(screen, "ConnectedLabel=\"Connected\"").Count);
            Assert.DoesNotContain(first + "\" | ConnectedLabel", screen);
        }

        // The conductor category picked for a device from the action sheet is kept; a sheet
        // left open past the list's timed reload leaves the timed reload going, which scans again.
        [Fact]
        public void CategoryPickedOnDevicesPageIsKept()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: InRange(Dyno(1, 0), Dyno(2, 0))));
            Until(phone, phone.Do("menu Devices"), s => Rows(s) == 2);
            Assert.Contains("sheet: Conductor Category [1 Primary Phase A | 2 Primary Phase B", phone.Do("type NicknameEntry@2 x"));
            Thread.Sleep(11000);
            Until(phone, phone.Do("Neutral"), s => s.Contains("alert: No Devices Found"));
            Until(phone, phone.Do("Yes"), s => s.Contains("ListView DevicesListView 2 rows"));
            var screen = Until(phone, phone.Do("menu Devices"), s => Rows(s) == 2);
            Assert.Contains("2: NameLabel=\"Laird-0000002\" | NicknameEntry=\"Neutral\"", screen);
            Assert.Equal("Neutral", Stored(phone).Single(d => d.Name == "Laird-0000002").Nickname);
        }

        // After a calculation each connected device's live tension shows in its entry and
        // follows the force; over target plus tolerance the entry is red; the speaker button turns
        // the guidance on and mutes it. The second device starts more than half the target away,
        // where it sounds nothing, so the sound on unmute is the first one's buzzer alone.
        [Fact]
        public void LiveTensionShowsFollowsForceTurnsRedAndSpeakerMutes()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: InRange(Dyno(1, 1500), Dyno(2, 300))));
            EnterCase(phone);
            ConnectLast(phone, 2);
            ConnectLast(phone, 2);
            // Laird-0000002, connected first, takes the first entry.
            phone.Do("menu Sag & Tension");
            var screen = Until(phone, phone.Do("tap CalculateButton"), s => s.Contains(Entry(1, "300 lbs")) && s.Contains(Entry(2, "1500 lbs", red: true)));
            Assert.Contains("Entry TargetTensionResult \"745 lbs\"", screen);
            Assert.Contains("sound: overload-buzzer.wav", phone.Do("tap SpeakerButton"));
            SetForce(phone, 1, 730);
            Until(phone, phone.Do("show"), s => s.Contains(Entry(1, "730 lbs")));
            Assert.Contains("sound stopped:", phone.Do("tap SpeakerButton"));
            Assert.DoesNotContain("sound:", phone.Do("show"));
        }

        // Tapping a device's label on Sag & Tension sets its category from the action sheet;
        // the devices are then shown in category order.
        [Fact]
        public void TappingLiveTensionLabelSetsCategory()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: InRange(Dyno(1, 100), Dyno(2, 200))));
            ConnectLast(phone, 2);
            ConnectLast(phone, 2);
            var screen = Until(phone, phone.Do("menu Sag & Tension"), s => Regex.IsMatch(s, "Device1LiveTensionEntry \"[12]00 lbs"));
            Assert.Contains("Label Device1LiveTensionLabel \"Phase A\"", screen);
            string force = Regex.Match(screen, "Device1LiveTensionEntry \"([12]00) lbs").Groups[1].Value;
            Assert.Contains("sheet: Conductor Category [1 Primary Phase A", phone.Do("tap Device1LiveTensionLabel"));
            screen = Until(phone, phone.Do("Neutral"), s => s.Contains("Label Device2LiveTensionLabel \"Neutral\"") && s.Contains(Entry(2, force + " lbs")));
            Assert.Contains("Label Device1LiveTensionLabel \"Phase A\"", phone.Screen);
            Assert.Equal("Neutral", Stored(phone).Single(d => d.Name == "Laird-000000" + force[0]).Nickname);
        }

        // The device's replies: a firmware needs three dot-separated parts, a capacity is cut at ':'
        // and kept from 2500 lbs on, a calibration date needs three '/'-separated parts.
        [Fact]
        public void DeviceRepliesKeptOnlyInTheirFormats()
        {
            using var backend = new Backend();
            var state = InRange(Dyno(1, 0, firmware: "2.10", capacity: "2000", calibrationDate: "2027-01-15"),
                Dyno(2, 0, firmware: "3.0.0.7", capacity: "12000:5", calibrationDate: "3/1/2028"));
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: state));
            ConnectLast(phone, 2);
            ConnectLast(phone, 2);
            Thread.Sleep(1000);
            var stored = Stored(phone);
            Assert.Equal(new[] { "", "3.0.0.7" }, stored.Select(d => d.Firmware));
            Assert.Equal(new[] { 0, 12000 }, stored.Select(d => d.LoadLimit));
            Assert.Equal(new[] { "", "3/1/2028" }, stored.Select(d => d.CalibrationDate));
            // Live reading keeps none of the refused replies either.
            Until(phone, phone.Do("menu Sag & Tension"), s => s.Contains(Entry(1, "0 lbs")) && s.Contains(Entry(2, "0 lbs")));
            stored = Stored(phone);
            Assert.Equal(new[] { 0, 12000 }, stored.Select(d => d.LoadLimit));
            Assert.Equal(new[] { "", "3/1/2028" }, stored.Select(d => d.CalibrationDate));
        }

        // The load-limit checks: a target tension over the device's working load limit, a live
        // force below -99 lbs (not -50) and one over the limit each give the app's alert.
        [Fact]
        public void LoadLimitAndNegativeForceAlerts()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: InRange(Dyno(1, -50, capacity: "2500"))));
            EnterCase(phone, conductor: 4);
            ConnectLast(phone, 1);
            var screen = Until(phone, phone.Do("menu Sag & Tension"), s => s.Contains(Entry(1, "-50 lbs")));
            Assert.DoesNotContain("alert:", screen);
            screen = phone.Do("tap CalculateButton");
            Assert.Contains("alert: Error: The target tension calculated is greater than the dynamometer's working load limit! Do not to exceed the dynamometer's working load limit of 2500!", screen);
            SetForce(phone, 0, -150);
            screen = Until(phone, phone.Do("OK"), s => s.Contains("alert:"));
            Assert.Contains("alert: Error: A negative tension was read on Primary Phase A! Please re-zero the dynamometer!", screen);
            SetForce(phone, 0, 2600);
            screen = Until(phone, phone.Do("OK"), s => s.Contains("alert:"));
            Assert.Contains("alert: Error: A live tension greater than the dynamometer's working load limit was read on Primary Phase A! Do not to exceed the dynamometer's working load limit of 2500!", screen);
            SetForce(phone, 0, 100);
            phone.Do("OK");
        }

        // The sound for the difference from a 745 lbs target (tolerance 5%, 37.25 lbs): the long
        // alert within tolerance, short beeps up to half the target away, silence beyond; a reading
        // under the target is never red.
        [Fact]
        public void SoundFollowsDifferenceFromTarget()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, phoneState: InRange(Dyno(1, 760))));
            EnterCase(phone);
            ConnectLast(phone, 1);
            phone.Do("menu Sag & Tension");
            Until(phone, phone.Do("tap CalculateButton"), s => s.Contains(Entry(1, "760 lbs")));
            Assert.Contains("sound: long-alert.wav (loop)", phone.Do("tap SpeakerButton"));
            SetForce(phone, 0, 700);
            Assert.Contains("sound: short-beep.wav", Until(phone, phone.Do("show"), s => s.Contains(Entry(1, "700 lbs"))));
            SetForce(phone, 0, 300);
            Until(phone, phone.Do("show"), s => s.Contains(Entry(1, "300 lbs")));
            Assert.DoesNotContain("sound:", phone.Do("show"));
        }
    }
}
