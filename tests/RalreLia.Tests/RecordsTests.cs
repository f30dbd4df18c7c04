/*
 * Runs the host and backend processes against records set up once by RecordsFixture: a lineman
 * data folder with three records saved through the Sag & Tension screens, and a shared backend
 * that holds the sample record plus four uploaded with SendStoredRecords. Most tests open a Phone
 * on a fresh copy of a fixture folder through Open, so deletes, redos and remembered filters stay
 * in that copy and every test starts from the same three local records and default filters. The
 * backend is shared, so tests that need to change or stop it build their own. Shown reads a
 * control's value from the screen text, and Found reads the names in the downloaded KML answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using RalreLia.Models;
using Xunit;

namespace RalreLia.Tests
{
    /// <summary>
    /// A lineman's phone with three records saved on the Sag & Tension page (the second at another
    /// position), and a manager's phone whose backend holds, besides the sample record, records
    /// stored by the app's own upload.
    /// </summary>
    public sealed class RecordsFixture : IDisposable
    {
        /// <summary>
        /// One backend process for the whole class: both fixture phones and most tests talk to it,
        /// and the query and map tests count on exactly the sample record plus t-A to t-D being on
        /// it.
        /// </summary>
        internal readonly Backend Backend = new Backend();
        public readonly string Lineman, Manager;

        public RecordsFixture()
        {
            // The returned folders become phone data folders; Open copies them, so these two stay
            // as the fixture leaves them.
            Lineman = Behind.SignedIn(Backend);
            Manager = Behind.SignedIn(Backend, Behind.Manager);
            // Server records around the sample one (06-02-2026 at 40.0021, -83.0015, lineman, "Pole 14 to 15", out of tolerance).
            Assert.True(SagTensionRecord.SendStoredRecords(new List<SagTensionRecord>
            {
                RecordsTests.Record("t-A", "06-15-2026", 40.05, -83.0015, Behind.Lineman, "Pole 20", 1000, 1030),
                RecordsTests.Record("t-B", "06-30-2026", 40.004, -83.0015, Behind.Manager, "pole 21", 745, 700),
                RecordsTests.Record("t-C", "07-01-2026", 40.0021, -83.0015, Behind.Lineman, "Pole 22", 745, 900),
                RecordsTests.Record("t-D", "06-10-2026", 35.08, -106.65, Behind.Lineman, "Span 9", 745, 600),
            }, new DotNetQuickStart(), 3));

            // The phone is disposed when the constructor ends, and only its data folder is kept;
            // the three saves below give the lineman folder records 1 to 3 in this order.
            using var phone = new Phone(Backend, Lineman);
            RecordsTests.Save(phone, "1/0 ACSR Raven", "200", "180", "60", "Pole 1 to 2", "800", 1);
            // Writing phone.json between saves sets the position of the next record: the location
            // and KML tests show the second record at 40.0021, -83.0015.
            File.WriteAllText(Path.Combine(Lineman, "phone.json"), new JObject { ["position"] = new JObject { ["latitude"] = 40.0021, ["longitude"] = -83.0015 } }.ToString());
            RecordsTests.Save(phone, "4/0 ACSR Penguin", "300", "300", "80", "Pole 7 to 8", "1000", 2);
            // The third record goes back to Behind.Position, which the KML test shows as lon,lat
            // -106.65,35.08, the same point as the first record.
            File.WriteAllText(Path.Combine(Lineman, "phone.json"), new JObject { ["position"] = Behind.Position }.ToString());
            RecordsTests.Save(phone, "1/0 ACSR Raven", "300", "250", "40", "Span 9", "700", 4);
        }

        /// <summary>
        /// Only the backend needs stopping here, because the fixture's phone was already disposed
        /// by its using declaration.
        /// </summary>
        public void Dispose() => Backend.Dispose();
    }

    public class RecordsTests : IClassFixture<RecordsFixture>
    {
        readonly RecordsFixture fixture;

        /// <summary>
        /// xUnit builds RecordsFixture once for the class and passes the same instance to every
        /// test.
        /// </summary>
        public RecordsTests(RecordsFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Every field is fixed except the ones the search filters look at (date, position, e-mail,
        /// notes as WorkPoint, and the two tensions used by the tolerance filter), so each query
        /// result depends only on these.
        /// </summary>
        internal static SagTensionRecord Record(string id, string date, double lat, double lon, string email, string notes, double target, double installed) => new SagTensionRecord
        {
            ID = id, Date = date, Time = "10:00:00", Conductor = "1/0 ACSR Raven", ConductorCategory = "Neutral", RulingSpan = 200, TargetSpan = 200,
            NESCLoadingDistrict = "Heavy", LoadingDistrictStandard = "NESC", SagCondition = "Initial", DesignTemp = 60, InstalledTemp = 60,
            WorkPoint = notes, TargetTension = target, InstalledTension = installed, Latitude = lat, Longitude = lon, UserEmail = email,
        };

        /// <summary>Calculates, logs a tension through Edit Tension's prompt and saves with the given conductor category.</summary>
        internal static void Save(Phone phone, string conductor, string rulingSpan, string targetSpan, string temperature, string workPoint, string tension, int category)
        {
            // Each Do waits until the screen settles before the next command, so these steps run
            // strictly in order.
            phone.Do("pick ConductorPicker " + conductor);
            phone.Do("pick RulingSpanPicker " + rulingSpan);
            phone.Do("type TargetSpanEntry " + targetSpan);
            phone.Do("type TemperatureEntry " + temperature);
            phone.Do("type WorkPointEntry " + workPoint);
            phone.Do("tap CalculateButton");
            phone.Do("tap Edit Tension");
            // The bare tension is the answer to the prompt that Edit Tension opens.
            phone.Do(tension);
            phone.Do("tap SaveButton");
            // The answer to the question that follows SaveButton is the conductor category number;
            // category 1 shows as "Primary Phase A" on the Records page.
            var screen = phone.Do(category.ToString());
            // A Warning alert may or may not come up before the save, so it is answered Yes only
            // when it appears.
            if (screen.Contains("alert: Warning"))
                screen = phone.Do("Yes");
            Assert.Contains("alert: Saved: Record has been saved!", screen);
            // Dismissing the alert returns the phone to the Sag & Tension screen for the next
            // save.
            phone.Do("OK");
        }

        /// <summary>
        /// Copying only the top-level files of the fixture folder gives each phone its own data, so
        /// a delete or a remembered filter in one test cannot change what another test sees.
        /// </summary>
        Phone Open(string folder, string page, string culture = null)
        {
            // The copy lives in a new temporary folder and is not removed afterwards.
            string copy = Repo.NewFolder();
            foreach (var file in Directory.GetFiles(folder))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            // Every opened phone uses the shared fixture backend; culture goes to the host as
            // LC_ALL.
            var phone = new Phone(fixture.Backend, copy, culture: culture);
            phone.Do("menu " + page);
            return phone;
        }

        /// <summary>
        /// The screen can repeat a control across several renders, so the last match wins; for the
        /// text WorkPointLabel "Span 9" this gives Span 9, and with no match at all Last throws.
        /// </summary>
        static string Shown(string screen, string name) => Regex.Matches(screen, @"\b" + name + " \"([^\"]*)\"").Last().Groups[1].Value;

        static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";

        /// <summary>The placemark names of the search answer saved in Downloads.</summary>
        static string Found(Phone phone) => string.Join(" ", XDocument.Load(Path.Combine(phone.DataFolder, "Downloads", "RalreLiaRecords.kml"))
            .Descendants(Kml + "Placemark").Select(p => (string)p.Element(Kml + "name")).OrderBy(n => n));

        // The arrows and a typed number move through the records; a confirmed delete
        // removes the one shown, for good, and with none shown there is nothing to delete.
        [Fact]
        public void BrowseAndDeleteLocalRecords()
        {
            // The lineman copy holds records 1 "Pole 1 to 2", 2 "Pole 7 to 8" and 3 "Span 9", and
            // the page opens on record 1.
            using var phone = Open(fixture.Lineman, "Records");
            Assert.Equal("1/0 ACSR Raven / Primary Phase A", Shown(phone.Screen, "ConductorLabel"));
            Assert.Equal("3", Shown(phone.Screen, "RecordCountLabel"));
            Assert.Equal("Pole 7 to 8", Shown(phone.Do("tap >"), "WorkPointLabel"));
            Assert.Equal("Span 9", Shown(phone.Do("tap >|"), "WorkPointLabel"));
            // At the last record, > keeps showing record 3.
            Assert.Equal("Span 9", Shown(phone.Do("tap >"), "WorkPointLabel"));
            Assert.Equal("2", Shown(phone.Do("tap <"), "CurrentRecordNumberEntry"));
            Assert.Equal("Pole 1 to 2", Shown(phone.Do("tap |<"), "WorkPointLabel"));
            Assert.Equal("Pole 7 to 8", Shown(phone.Do("type CurrentRecordNumberEntry 2"), "WorkPointLabel"));
            // Record number 9 is past the end, so nothing is shown, and the Delete tap that
            // follows raises no alert.
            Assert.Equal("", Shown(phone.Do("type CurrentRecordNumberEntry 9"), "WorkPointLabel"));
            Assert.DoesNotContain("alert:", phone.Do("tap Delete"));
            phone.Do("type CurrentRecordNumberEntry 2");

            Assert.Contains("alert: Delete Record: Are you sure you want to delete this record?", phone.Do("tap Delete"));
            // Answering No leaves all three records in place.
            Assert.Equal("3", Shown(phone.Do("No"), "RecordCountLabel"));
            phone.Do("tap Delete");
            // Deleting record 2 moves "Span 9" into second place, leaving a count of 2.
            var screen = phone.Do("Yes");
            Assert.Equal("Span 9", Shown(screen, "WorkPointLabel"));
            Assert.Equal("2", Shown(screen, "RecordCountLabel"));
            // Going to another page and back reloads the records from disk, which shows the delete
            // was saved.
            phone.Do("menu Sag & Tension");
            screen = phone.Do("menu Records");
            Assert.Equal("2", Shown(screen, "RecordCountLabel"));
            Assert.DoesNotContain("Pole 7 to 8", phone.Do("tap >|"));
        }

        // Redo puts the record's inputs back on Sag & Tension and takes the record out.
        [Fact]
        public void RedoPutsInputsBackOnSagAndTension()
        {
            using var phone = Open(fixture.Lineman, "Records");
            // Redo takes record 1, the one shown when the page opens.
            var screen = phone.Do("tap Redo");
            Assert.Contains("=== Sag & Tension (CalculatePage)", screen);
            Assert.Equal("1/0 ACSR Raven", Shown(screen, "ConductorPicker"));
            Assert.Equal("200", Shown(screen, "RulingSpanPicker"));
            Assert.Equal("180", Shown(screen, "TargetSpanEntry"));
            Assert.Equal("60", Shown(screen, "TemperatureEntry"));
            Assert.Equal("Pole 1 to 2", Shown(screen, "WorkPointEntry"));
            // Three records minus the one taken by Redo leaves 2.
            Assert.Equal("2", Shown(phone.Do("menu Records"), "RecordCountLabel"));
        }

        // Send writes the text file (a header over one line per record, column for column)
        // and the JSON file, and hands both to the mail app.
        [Fact]
        public void SendMailsTextAndJsonFiles()
        {
            using var phone = Open(fixture.Lineman, "Records");
            Assert.Contains("mail app: \"RalreLia Records\" with 2 attachment(s) written to outbox.txt", phone.Do("tap Send"));
            var outbox = File.ReadAllText(Path.Combine(phone.DataFolder, "outbox.txt"));
            Assert.Contains("Attachment: " + Path.Combine(phone.DataFolder, "RalreLiaDataLog.txt") + " (Text File)", outbox);
            Assert.Contains("Attachment: " + Path.Combine(phone.DataFolder, "RalreLiaDataLog.json") + " (JSON File)", outbox);

            var lines = File.ReadAllLines(Path.Combine(phone.DataFolder, "RalreLiaDataLog.txt"));
            // A header plus one line for each of the three records.
            Assert.Equal(4, lines.Length);
            var header = lines[0].Split("; ");
            foreach (var line in lines.Skip(1))
            {
                // A trailing "; " would otherwise add an empty column and break the count against
                // the header.
                var columns = line.TrimEnd(' ', ';').Split("; ");
                Assert.Equal(header.Length, columns.Length);
                Assert.Equal("NESC", columns[Array.IndexOf(header, "Loading District Standard")]);
                Assert.Equal(Behind.Lineman, columns[Array.IndexOf(header, "User Email")]);
            }
            var json = JArray.Parse(File.ReadAllText(Path.Combine(phone.DataFolder, "RalreLiaDataLog.json")));
            // The JSON keeps the saved order of the records.
            Assert.Equal(new[] { "Pole 1 to 2", "Pole 7 to 8", "Span 9" }, json.Select(r => (string)r["WorkPoint"]));
        }

        // The location button opens the shown record's position in the maps app.
        [Fact]
        public void LocationOpensRecordPositionInMaps()
        {
            using var phone = Open(fixture.Lineman, "Records");
            // The page opens on record 1, which was saved at 35.08, -106.65.
            Assert.Contains("maps app opens: 35.08, -106.65 at 35.08, -106.65", phone.Do("tap Location"));
            phone.Do("tap >");
            // Record 2 carries the position written to phone.json before the second save.
            Assert.Contains("maps app opens: 40.0021, -83.0015 at 40.0021, -83.0015", phone.Do("tap Location"));
        }

        // The KML export holds a placemark per record, with its data and a "lon,lat" point
        // (also on a phone with decimal commas), and is handed to Google Earth.
        [Theory]
        [InlineData(null)]
        [InlineData("de_DE.UTF-8")]
        public void GoogleEarthGetsKmlOfRecords(string culture)
        {
            // The de_DE culture writes decimal commas, so the coordinate check below also proves
            // the KML uses decimal points no matter the culture.
            using var phone = Open(fixture.Lineman, "Records", culture);
            string path = Path.Combine(phone.DataFolder, "RalreLiaRecords.kml");
            Assert.Contains("launch: googleEarth:// " + path, phone.Do("tap Google Earth"));
            var placemarks = XDocument.Load(path).Descendants(Kml + "Placemark").ToList();
            Assert.Equal(new[] { "Pole 1 to 2", "Pole 7 to 8", "Span 9" },
                placemarks.Select(p => p.Descendants(Kml + "Data").Single(d => (string)d.Attribute("name") == "Work Point").Value));
            // KML puts longitude before latitude: record 2 at 40.0021, -83.0015 appears as
            // -83.0015,40.0021.
            Assert.Equal(new[] { "-106.65,35.08", "-83.0015,40.0021", "-106.65,35.08" },
                placemarks.Select(p => p.Element(Kml + "Point").Element(Kml + "coordinates").Value));
        }

        // The map opens on my location, a tap and the radius prompt set the point and radius,
        // the server's records within it are pinned and counted, and both go back to the search
        // without an error report.
        [Fact]
        public void MapPinsAndCountsServerRecordsAroundPoint()
        {
            // The manager copy matters here because the map writes its point and radius back into
            // the search form.
            using var phone = Open(fixture.Manager, "Record Search");
            var screen = phone.Do("tap Map");
            Assert.Contains("pin \"(35.08, -106.65)\"", screen);
            // The map opens at 35.08, -106.65, where only t-D lies within the default radius.
            Assert.Equal("1", Shown(screen, "RecordCountValueLabel"));
            screen = phone.Do("map 40.0021 -83.0015");
            // Around 40.0021, -83.0015 the sample, t-C (same point), t-B (about 0.13 mile north)
            // and t-A (about 3.3 miles north) are counted, which makes 4; the pin count shown is
            // 5.
            Assert.Equal("5 pins", Regex.Match(screen, @"RecordsMap (\d+ pins)").Groups[1].Value);
            Assert.Equal("4", Shown(screen, "RecordCountValueLabel"));
            Assert.Contains("ask: Search Radius (mi)", phone.Do("tap RadiusEntry"));
            // A 1 mile radius leaves out t-A at about 3.3 miles, leaving 3.
            Assert.Equal("3", Shown(phone.Do("1"), "RecordCountValueLabel"));
            screen = phone.Do("back");
            // The error log is on the shared backend, so this also covers errors reported by
            // earlier tests.
            Assert.DoesNotContain("MapPage_Disappearing", fixture.Backend.ErrorLog);
            Assert.Equal("40.0021", Shown(screen, "LatitudeEntry"));
            Assert.Equal("-83.0015", Shown(screen, "LongitudeEntry"));
            Assert.Equal("1", Shown(screen, "RadiusEntry"));
        }

        // Query with each filter alone saves the server's KML answer in Downloads; none found
        // gives the "no records" message; the filters come back on the next visit.
        [Fact]
        public void QueryEachFilterSavesKmlToDownloads()
        {
            using var phone = Open(fixture.Manager, "Record Search");
            // The date range is on by default and location is on as well, so switching location
            // off leaves a date-only query.
            phone.Do("toggle LocationSwitch");
            phone.Do("date StartDatePicker 2026-06-01");
            phone.Do("date EndDatePicker 2026-06-30");
            Assert.Contains("alert: Records Downloaded", phone.Do("tap Query"));
            Assert.Contains("open: kml://", phone.Screen);
            phone.Do("OK");
            // June 1 to 30 takes in the sample (06-02), t-A, t-B and t-D, and leaves out t-C of
            // 07-01.
            Assert.Equal("sample-device-06-02-2026-1 t-A t-B t-D", Found(phone));

            phone.Do("toggle DateRangeSwitch");
            phone.Do("toggle LocationSwitch");
            phone.Do("type LatitudeEntry 40.0021");
            phone.Do("type LongitudeEntry -83.0015");
            phone.Do("type RadiusEntry 1");
            phone.Do("tap Query");
            phone.Do("OK");
            // Location only, 1 mile: the sample and t-C at the point and t-B 0.13 mile off are in,
            // and t-A about 3.3 miles off is out.
            Assert.Equal("sample-device-06-02-2026-1 t-B t-C", Found(phone));

            phone.Do("toggle LocationSwitch");
            phone.Do("toggle UserEmailSwitch");
            phone.Do("type UserEmailEntry manager@example.com");
            phone.Do("tap Query");
            phone.Do("OK");
            // t-B is the only server record uploaded under Behind.Manager.
            Assert.Equal("t-B", Found(phone));

            phone.Do("toggle UserEmailSwitch");
            phone.Do("toggle ToleranceSwitch");
            phone.Do("tap Query");
            phone.Do("OK");
            // The tolerance filter keeps the out-of-tolerance records: t-B (700 against 745), t-C
            // (900 against 745), t-D (600 against 745) and the sample; t-A (1030 against 1000, 3%
            // off) is dropped.
            Assert.Equal("sample-device-06-02-2026-1 t-B t-C t-D", Found(phone));

            phone.Do("toggle ToleranceSwitch");
            phone.Do("toggle NotesSwitch");
            phone.Do("type NotesEntry pole 2");
            phone.Do("tap Query");
            phone.Do("OK");
            // The notes match ignores case: "Pole 20", "pole 21" and "Pole 22" match, while "Pole
            // 14 to 15" and "Span 9" don't.
            Assert.Equal("t-A t-B t-C", Found(phone));

            phone.Do("type NotesEntry no such note");
            Assert.Contains("alert: No Records Found: There are no records matching the search.", phone.Do("tap Query"));
            phone.Do("OK");
            phone.Do("menu Sag & Tension");
            // Leaving the page and returning shows the last filters, typed values and switch
            // states, including the failed notes search.
            var screen = phone.Do("menu Record Search");
            Assert.Contains("Switch DateRangeSwitch off", screen);
            Assert.Contains("DatePicker StartDatePicker 2026-06-01", screen);
            Assert.Contains("Switch LocationSwitch off", screen);
            Assert.Equal("40.0021", Shown(screen, "LatitudeEntry"));
            Assert.Equal("manager@example.com", Shown(screen, "UserEmailEntry"));
            Assert.Contains("Switch NotesSwitch on", screen);
            Assert.Equal("no such note", Shown(screen, "NotesEntry"));
        }

        // On a phone that puts the day before the month: the remembered dates, and the filters
        // after them, come back.
        [Fact]
        public void FiltersComeBackOnDayFirstPhone()
        {
            // Under en_GB the date is shown and stored day first, and the remembered date must
            // still read back as June 1.
            using var phone = Open(fixture.Manager, "Record Search", "en_GB.UTF-8");
            phone.Do("date StartDatePicker 2026-06-01");
            phone.Do("menu About");
            var screen = phone.Do("menu Record Search");
            Assert.Contains("DatePicker StartDatePicker 2026-06-01", screen);
            // The end date defaults to December 31 of the current year, and location keeps its
            // default of on.
            Assert.Contains("DatePicker EndDatePicker " + DateTime.Now.Year + "-12-31", screen);
            Assert.Contains("Switch LocationSwitch on", screen);
        }

        // When the connection drops during a request: the app keeps running, shows the form
        // again and takes the next request.
        [Fact]
        public void RecordSearchSurvivesDroppedConnections()
        {
            // Its own backend because this test stops it, and the shared one must keep running for
            // the other tests.
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, Behind.Manager));
            phone.Do("menu Record Search");
            // The phone is already on the Record Search page, so the next requests go to the port
            // that is now free.
            backend.Dispose();
            // In the backend's place: record requests are dropped unanswered, error reports taken.
            var requests = new List<string>();
            // The listener takes over the stopped backend's port, so the phone still reaches the
            // same URL.
            var server = new TcpListener(IPAddress.Loopback, backend.Port);
            server.Start();
            Task.Run(() =>
            {
                // Each connection is read once with a single Read of up to 64 KiB, which is enough
                // to capture the request path.
                var buffer = new byte[65536];
                while (true)
                    using (var client = server.AcceptTcpClient())
                        try
                        {
                            string request = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer));
                            lock (requests) requests.Add(request);
                            // Record and map requests get no reply and their connection is closed,
                            // which the app sees as a dropped connection; every other request gets
                            // a 200 "true" answer.
                            if (request.Length > 0 && !Regex.IsMatch(request, "/records/|/latitude/"))
                                client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 4\r\nConnection: close\r\n\r\ntrue"));
                        }
                        catch (IOException) { }
            });
            // Takes the lock because the listener task adds to the list while the test reads it.
            int Sent(string path) { lock (requests) return requests.Count(r => r.Contains(path)); }
            // Stopping the listener in finally makes the pending accept throw, which ends the
            // listener task.
            try
            {
                // For each action, the first tap meets a dropped connection, then the second must
                // get a settled screen (form shown again or map shown) and send a new request.
                foreach (var (tap, again, path) in new[] { ("tap Query", "tap Query", "/records/kml"), ("tap Email", "tap Email", "/records/mail"), ("tap Map", "map 40 -83", "/latitude/") })
                {
                    phone.Do(tap);
                    int sent = Sent(path);
                    // The form is back when the activity indicator is hidden, and the map case
                    // succeeds once RecordsMap is on screen.
                    Assert.Matches("ActivityIndicatorStack hidden|RecordsMap", phone.Do(again));
                    Assert.True(Sent(path) > sent, again + " sent no request");
                }
            }
            finally { server.Stop(); }
        }

        // Email has the backend mail the records matching the filters to the manager.
        [Fact]
        public void EmailSendsMatchingRecordsToManager()
        {
            using var phone = Open(fixture.Manager, "Record Search");
            // Date and location off, then the lineman's e-mail and the tolerance filter on.
            phone.Do("toggle DateRangeSwitch");
            phone.Do("toggle LocationSwitch");
            phone.Do("toggle UserEmailSwitch");
            phone.Do("type UserEmailEntry lineman@example.com");
            phone.Do("toggle ToleranceSwitch");
            Assert.Contains("alert: Success: An email containing the desired records has been sent to manager@example.com.", phone.Do("tap Email"));
            // The outbox on the shared backend holds every mail sent so far, separated by "----"
            // lines, so only the last records mail counts.
            var mail = fixture.Backend.Outbox.Split("----\n").Last(m => m.Contains("RalreLia records"));
            Assert.StartsWith("To: manager@example.com\nSubject: RalreLia records (3)", mail.TrimStart());
            // Lineman records out of tolerance: the sample, t-C and t-D; t-A is within tolerance
            // and is left out.
            Assert.Equal(new[] { "sample-device-06-02-2026-1", "t-C", "t-D" }, Regex.Matches(mail, "<name>(sample|t-)[^<]*").Select(m => m.Value.Substring(6)));
        }

        // The record string of StoreRecords: each field reaches the backend under its own name,
        // NaN as no value, text with '/', '#', '%', '?' and '&' intact, in batches of any size.
        [Fact]
        public void StoredRecordsArriveFieldForField()
        {
            // A fresh backend so the stored records can be looked up without the fixture's
            // uploads.
            using var backend = new Backend();
            Behind.SignedIn(backend);
            // The WorkPoint holds every character the test expects to reach the backend unchanged.
            var full = Record("r-1", "01-31-2026", 40.5, -83.25, Behind.Lineman, "Pole 3/4 #5 50% & more?", 745.5, 800);
            full.SagCondition = "Final";
            full.InstalledValueSource = "Bluetooth";
            full.DynoLoadLimit = 10000;
            full.CalibrationDueDate = "12/31/2027";
            // r-2 and r-3 set only an ID, so all their other fields keep their defaults.
            var records = new List<SagTensionRecord> { full, new SagTensionRecord { ID = "r-2" }, new SagTensionRecord { ID = "r-3" } };
            // The last argument is 2 with three records, so the upload is not one even batch.
            Assert.True(SagTensionRecord.SendStoredRecords(records, new DotNetQuickStart(), 2));

            // Records are stored under the backend's first company and keyed by "Id", not "ID".
            var stored = backend.Data["companies"][0]["records"].ToDictionary(r => (string)r["Id"]);
            Assert.True(stored.ContainsKey("r-2") && stored.ContainsKey("r-3"));
            var r1 = stored["r-1"];
            Assert.Equal(("01-31-2026", "10:00:00", "NESC", "Final", "Pole 3/4 #5 50% & more?"),
                ((string)r1["InstallationDate"], (string)r1["InstallationTime"], (string)r1["LoadingDistrictStandard"], (string)r1["SagCondition"], (string)r1["WorkPoint"]));
            Assert.Equal((745.5, 800.0, 40.5, -83.25, 10000.0, 8.0),
                ((double)r1["TargetTension"], (double)r1["InstalledTension"], (double)r1["Latitude"], (double)r1["Longitude"], (double)r1["DynoLoadLimit"], (double)r1["RecordVersion"]));
            Assert.Equal(("Bluetooth", "12/31/2027", Behind.Lineman), ((string)r1["InstalledValueSource"], (string)r1["CalibrationDueDate"], (string)r1["UserEmail"]));
            // r-2 never set TargetSag, and it is stored as JSON null rather than a number.
            Assert.Equal(JTokenType.Null, stored["r-2"]["TargetSag"].Type);
        }

        // The search page's own checks: an end date before the start is refused and the same day
        // is a range (both ends included); a radius under 0.1 mile, or an e-mail or notes filter
        // switched on but empty, is refused.
        [Fact]
        public void SearchRefusesBadFiltersAndTakesEdges()
        {
            using var phone = Open(fixture.Manager, "Record Search");
            // Location is on by default; switching it off leaves only the date range active.
            phone.Do("toggle LocationSwitch");
            phone.Do("date StartDatePicker 2026-06-30");
            phone.Do("date EndDatePicker 2026-06-29");
            Assert.Contains("alert: Error: Please select a valid date range!", phone.Do("tap Query"));
            phone.Do("OK");
            // Start and end on the same day is accepted, and both ends count: t-B of 06-30 is
            // found.
            phone.Do("date EndDatePicker 2026-06-30");
            Assert.Contains("alert: Records Downloaded", phone.Do("tap Query"));
            phone.Do("OK");
            Assert.Equal("t-B", Found(phone));

            phone.Do("toggle LocationSwitch");
            // 0.09 is just under the 0.1 mile minimum that the page accepts.
            phone.Do("type RadiusEntry 0.09");
            Assert.Contains("alert: Error: Please enter valid Latitude, Longitude, and Radius values!", phone.Do("tap Query"));
            phone.Do("OK");
            phone.Do("toggle LocationSwitch");
            phone.Do("toggle UserEmailSwitch");
            // The e-mail filter is on but its entry is empty, and Email is refused before any
            // request is sent.
            Assert.Contains("alert: Error: Please enter a valid email!", phone.Do("tap Email"));
            phone.Do("OK");
            phone.Do("toggle UserEmailSwitch");
            phone.Do("toggle NotesSwitch");
            // An empty notes filter is refused in the same way.
            Assert.Contains("alert: Error: Please enter a valid Notes value!", phone.Do("tap Query"));
        }

        // The map's radius prompt: a negative radius is asked again, under 0.1 mile is 0.1 (the
        // record 0.13 mile off is left out), over 10000 miles is 10000 (every record is in).
        [Fact]
        public void MapRadiusIsClampedAndBoundsTheRecords()
        {
            using var phone = Open(fixture.Manager, "Record Search");
            phone.Do("tap Map");
            phone.Do("map 40.0021 -83.0015");
            phone.Do("tap RadiusEntry");
            // A negative radius brings the same prompt back, showing the rejected value.
            Assert.Contains("ask: Search Radius (mi) [-1]", phone.Do("-1"));
            var screen = phone.Do("0");
            Assert.Equal("0.1", Shown(screen, "RadiusEntry"));
            // At 0.1 mile only the sample and t-C, both at the point itself, are in; t-B about
            // 0.13 mile away is out.
            Assert.Equal("2", Shown(screen, "RecordCountValueLabel"));
            phone.Do("tap RadiusEntry");
            screen = phone.Do("20000");
            Assert.Equal("10000", Shown(screen, "RadiusEntry"));
            // 10000 miles takes in all five server records: the sample and t-A to t-D.
            Assert.Equal("5", Shown(screen, "RecordCountValueLabel"));
        }
    }
}
