// Stand-in for the company's REST service (the paths of Models/DotNet*.cs) and for the weather
// service (/data/2.5/weather). Usage:
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:PORT --data FILE
// FILE (JSON: companies with employees, conductors, sag-tension rows and records; weather
// stations) is read at start and written back on every change. Mail is appended to outbox.txt
// and error reports to errors.log, both beside FILE. Licence calls always refuse.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);
var dataFile = Path.GetFullPath(builder.Configuration["data"] ?? throw new ArgumentException("--data FILE is required"));
var folder = Path.GetDirectoryName(dataFile);
var root = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
var inv = CultureInfo.InvariantCulture;
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var app = builder.Build();

// Record fields in the order SagTensionRecord.ConvertToSettingsString writes them, named as
// SagTensionRecord.DeserializeJson reads them; the numeric ones are stored as numbers (NaN as null).
string[] recordKeys = { "IDNumber", "Id", "InstallationTime", "InstallationDate", "Conductor", "ConductorCategory", "RulingSpan", "TargetSpan", "SpanUnits",
    "NESCLoadingDistrict", "LoadingDistrictStandard", "SagCondition", "DesignTemp", "InstalledTemp", "TempUnits", "WorkPoint", "TargetTension", "InstalledTension",
    "TensionUnits", "TargetSag", "InstalledSag", "SagUnits", "TargetWaveTime", "ReturnWaveCount", "InstalledWaveTime", "WaveTimeUnits", "InstalledValue",
    "InstalledValueSource", "Latitude", "Longitude", "UserEmail", "UIDeviceId", "DeviceName", "DynoSerialNumber", "FirmwareVersion", "DynoLoadLimit",
    "CalibrationDueDate", "AppVersion", "RecordVersion" };
var numericKeys = new HashSet<int> { 0, 6, 7, 12, 13, 16, 17, 19, 20, 22, 23, 24, 28, 29, 35, 38 };

JsonArray Arr(JsonNode n, string key) => (JsonArray)(n[key] ??= new JsonArray());
string Str(JsonNode n, string key) => n?[key]?.GetValue<string>() ?? "";
double? Num(JsonNode n, string key) => n?[key] is JsonValue v && v.TryGetValue(out double d) ? d : null;
bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
JsonObject Company(string name) => Arr(root, "companies").Select(c => c.AsObject()).FirstOrDefault(c => Same(Str(c, "name"), name));
JsonObject Co(Req r) => Company(r.P["company"]) ?? throw new Answer(404, "Unknown company: " + r.P["company"]);
JsonObject Employee(string company, string email) => Company(company) is { } c ? Arr(c, "employees").Select(e => e.AsObject()).FirstOrDefault(e => Same(Str(e, "email"), email)) : null;
void Save() => File.WriteAllText(dataFile, root.ToJsonString(new JsonSerializerOptions(json) { WriteIndented = true }));
void Mail(string to, string subject, string body) => File.AppendAllText(Path.Combine(folder, "outbox.txt"), $"To: {to}\nSubject: {subject}\n\n{body}\n----\n");
string NewPassword() => RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789", 10);
string Sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
double Miles(double lat1, double lon1, double lat2, double lon2)
{
    double R(double deg) => deg * Math.PI / 180;
    var a = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2) + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lon2 - lon1) / 2), 2);
    return 3958.8 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
}
// Each sag-tension row gets its HashByte (the app's SQLite key) from its own content.
JsonArray SagRows(JsonObject c) => new(Arr(c, "sagTension").Select(row =>
{
    var copy = row.DeepClone().AsObject();
    copy["HashByte"] = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(row.ToJsonString())));
    return (JsonNode)copy;
}).ToArray());
// The licence refusal: LicenseRequest.ProcessLicenseRequestError shows "No available licenses found!" for licenseId -1.
object Refusal(JsonObject employee) => new { success = false, licenseId = -1, employeeId = employee?["id"]?.GetValue<int>() ?? -1, deviceId = 0 };

// The search of RecordSearchPage: "not_given" and double.Epsilon mark an unused filter.
List<JsonObject> Search(JsonObject c, IQueryCollection q)
{
    string Q(string k) => q[k].ToString();
    double D(string k) => double.TryParse(Q(k), NumberStyles.Float, inv, out var d) ? d : 0;
    DateTime? Day(string s) => DateTime.TryParseExact(s, new[] { "MM-dd-yyyy", "MM/dd/yyyy", "M/d/yyyy", "yyyy-MM-dd" }, inv, DateTimeStyles.None, out var d) ? d : null;
    var (from, to) = (Day(Q("dateFrom")), Day(Q("dateTo")));
    double radius = D("radius"), pct = Num(c, "percentTolerance") ?? 0, expl = Num(c, "explicitTolerance") ?? 0;
    return Arr(c, "records").Select(r => r.AsObject()).Where(r =>
        (from == null || Day(Str(r, "InstallationDate")) is { } d1 && d1 >= from) &&
        (to == null || Day(Str(r, "InstallationDate")) is { } d2 && d2 <= to) &&
        (radius < 1e-6 || Num(r, "Latitude") is { } la && Num(r, "Longitude") is { } lo && Miles(D("latitude"), D("longitude"), la, lo) <= radius) &&
        (Q("searchEmail") is "not_given" or "" || Same(Str(r, "UserEmail"), Q("searchEmail"))) &&
        (Q("notes") is "not_given" or "" || Str(r, "WorkPoint").Contains(Q("notes"), StringComparison.OrdinalIgnoreCase)) &&
        (Q("toleranceException") != "true" || Num(r, "TargetTension") is { } t && Num(r, "InstalledTension") is { } i && Math.Abs(i - t) > Math.Max(pct * t, expl))
    ).ToList();
}
string Kml(List<JsonObject> records)
{
    XNamespace k = "http://www.opengis.net/kml/2.2";
    var doc = new XElement(k + "kml", new XElement(k + "Document", new XElement(k + "name", "RalreLiaRecords"),
        records.Select(r => new XElement(k + "Placemark", new XElement(k + "name", Str(r, "Id")),
            new XElement(k + "ExtendedData", new[] { "Conductor", "ConductorCategory", "InstallationDate", "InstallationTime", "RulingSpan", "TargetSpan", "NESCLoadingDistrict",
                "SagCondition", "WorkPoint", "DesignTemp", "InstalledTemp", "TargetTension", "InstalledTension", "TargetSag", "InstalledSag", "UserEmail" }
                .Select(key => new XElement(k + "Data", new XAttribute("name", key), new XElement(k + "value", r[key]?.ToString() ?? "")))),
            new XElement(k + "Point", new XElement(k + "coordinates", $"{Num(r, "Longitude")?.ToString(inv)},{Num(r, "Latitude")?.ToString(inv)},0"))))));
    return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + doc;
}

var routes = new List<(string Method, string[] Template, Func<Req, object> Handle)>();
void Map(string method, string template, Func<Req, object> handle) => routes.Add((method, template.Split('/'), handle));

// REST classes of the app: DotNetConductors, DotNetSagTension, DotNetQuickStart.GetConductorById.
Map("GET", "conductors/{company}/deviceId/{id}", r => Arr(Co(r), "conductors"));
Map("GET", "conductors/{reference}", r => new JsonArray(Arr(root, "companies").SelectMany(c => Arr(c, "conductors")).Where(x => Num(x, "Reference")?.ToString(inv) == r.P["reference"]).Select(x => x.DeepClone()).ToArray()));
Map("GET", "sag_tension/{company}/deviceId/{id}/version/{version}/conductor/{reference}", r => new JsonArray(SagRows(Co(r)).Where(x => Num(x, "ConductorReference")?.ToString(inv) == r.P["reference"]).Select(x => x.DeepClone()).ToArray()));
// DotNetConfigTable: hashes of the stored tables, units, tolerances.
foreach (var t in new[] { "conductor_hash", "version/{version}/conductor_hash", "version/{version}/conductor_hash/latitude/{latitude}/longitude/{longitude}" })
    Map("GET", "config_table/{company}/deviceId/{id}/" + t, r => Sha256(Arr(Co(r), "conductors").ToJsonString()));
Map("GET", "config_table/{company}/deviceId/{id}/sag_tension_hash", r => Sha256(Arr(Co(r), "sagTension").ToJsonString()));
Map("GET", "config_table/{company}/deviceId/{id}/database_units", r => Str(Co(r), "databaseUnits"));
Map("GET", "config_table/{company}/deviceId/{id}/tolerances", r => new { percentTolerance = Num(Co(r), "percentTolerance") ?? 0, explicitTolerance = (int)(Num(Co(r), "explicitTolerance") ?? 0) });
// DotNetEmployees.
Map("GET", "employees/email_domain/{domain}/company_name", r => Arr(root, "companies").Where(c => Same(Str(c, "emailDomain"), r.P["domain"])).Select(c => Str(c, "name")).FirstOrDefault() ?? "");
Map("GET", "employees/{company}/email/{email}/id", r => Employee(r.P["company"], r.P["email"])?["id"]?.GetValue<int>() ?? -1);
Map("POST", "employees/{company}/email/{email}/check_password", r => Employee(r.P["company"], r.P["email"]) is { } e && Str(e, "password") == Str(r.B, "password"));
Map("GET", "employees/{company}/email/{email}/deviceId/{id}/has_license", r => false);
Map("GET", "employees/{company}/email/{email}/change_password", r => Employee(r.P["company"], r.P["email"])?["changePassword"]?.GetValue<bool>() ?? false);
Map("GET", "employees/{company}/email/{email}/change_password_manager", r => Employee(r.P["company"], r.P["email"]) is { } e
    ? new { ChangePassword = e["changePassword"]?.GetValue<bool>() ?? false, Manager = e["manager"]?.GetValue<bool>() ?? false } : null);
Map("POST", "employees/{company}/email/{email}/forgot_password", r =>
{
    if (Employee(r.P["company"], r.P["email"]) is not { } e || e["changePassword"]?.GetValue<bool>() != true) return false;
    e["password"] = NewPassword();
    Save();
    Mail(Str(e, "email"), "Your new RalreLia password", "Your password has been reset. Your new password is: " + Str(e, "password"));
    return true;
});
Map("POST", "employees/{company}/email/{email}/register", r =>
{
    var email = r.P["email"].Trim();
    var at = email.LastIndexOf('@');
    var c = Arr(root, "companies").Select(x => x.AsObject()).FirstOrDefault(x => at > 0 && Same(Str(x, "emailDomain"), email[(at + 1)..]));
    if (c == null || !Same(Str(c, "name"), r.P["company"]) || Employee(Str(c, "name"), email) != null) return false;
    var employees = Arr(c, "employees");
    var e = new JsonObject { ["id"] = employees.Select(x => x["id"]?.GetValue<int>() ?? 0).DefaultIfEmpty(0).Max() + 1, ["email"] = email, ["password"] = NewPassword(), ["changePassword"] = true, ["manager"] = false };
    employees.Add(e);
    Save();
    Mail(email, "Welcome to RalreLia", "You have been registered for " + Str(c, "name") + ". Your password is: " + Str(e, "password"));
    return true;
});
Map("PUT", "employees/{company}/email/{email}/deviceId/{id}/password", r =>
{
    if (Employee(r.P["company"], r.P["email"]) is not { } e || e["changePassword"]?.GetValue<bool>() != true || Str(e, "password") != Str(r.B, "oldPassword") || Str(r.B, "newPassword") == "") return false;
    e["password"] = Str(r.B, "newPassword");
    Save();
    return true;
});
// DotNetErrorMessages: appended to errors.log.
Map("POST", "error_messages/{company}", r =>
{
    File.AppendAllText(Path.Combine(folder, "errors.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} company={r.P["company"]} email={Str(r.B, "email")} version={Str(r.B, "version")} at {Str(r.B, "caller")}:{r.B["lineNumber"]}\n{Str(r.B, "message")}\n{Str(r.B, "stackTrace")}\n----\n");
    return true;
});
// DotNetLicenses and the licence question of DotNetEmployees: always refused.
Map("POST", "licenses/{company}/deviceId/{id}/check_out", r => Refusal(Employee(r.P["company"], Str(r.B, "email"))));
Map("POST", "licenses/{company}/deviceId/{id}/check_in", r => Refusal(null));
// DotNetSagTensionRecord.
Map("POST", "sag_tension_record/{company}/deviceId/{id}/records", r =>
{
    var c = Co(r);
    var parsed = new List<JsonObject>();
    foreach (var line in Str(r.B, "records").Split("___", StringSplitOptions.RemoveEmptyEntries))
    {
        var fields = line.Split("!!!");
        if (fields.Length != recordKeys.Length) return new { Success = false, Message = $"Record {parsed.Count + 1} has {fields.Length} fields, not {recordKeys.Length}." };
        var rec = new JsonObject();
        for (int i = 0; i < fields.Length; i++)
        {
            if (!numericKeys.Contains(i)) rec[recordKeys[i]] = fields[i];
            else if (double.TryParse(fields[i], NumberStyles.Float, inv, out var d)) rec[recordKeys[i]] = double.IsFinite(d) ? (i == 0 ? JsonValue.Create((long)d) : JsonValue.Create(d)) : null;
            else return new { Success = false, Message = $"Record {parsed.Count + 1}: {recordKeys[i]} '{fields[i]}' is not a number." };
        }
        parsed.Add(rec);
    }
    if (parsed.Count != r.B["recordCount"]?.GetValue<int>()) return new { Success = false, Message = $"{parsed.Count} records received, {r.B["recordCount"]} announced." };
    var records = Arr(c, "records");
    foreach (var rec in parsed)
    {
        if (records.FirstOrDefault(x => Str(x, "Id") == Str(rec, "Id")) is { } old) records.Remove(old);
        records.Add(rec);
    }
    Save();
    return new { Success = true, Message = parsed.Count + " records stored." };
});
Map("GET", "sag_tension_record/{company}/deviceId/{id}/records/kml", r => Search(Co(r), r.Q) is { Count: > 0 } found
    ? new { Success = true, Message = Kml(found) } : new { Success = true, Message = "There are no records matching the search." });
Map("POST", "sag_tension_record/{company}/deviceId/{id}/records/mail", r =>
{
    var c = Co(r);
    var to = r.Q["email"].ToString();
    if (Employee(Str(c, "name"), to) == null) return new { Success = false, Message = "Unknown e-mail: " + to };
    var found = Search(c, r.Q);
    Mail(to, "RalreLia records (" + found.Count + ")", found.Count > 0 ? Kml(found) : "There are no records matching the search.");
    return new { Success = true, Message = found.Count + " records mailed to " + to };
});
Map("GET", "sag_tension_record/{company}/deviceId/{id}/latitude/{latitude}/longitude/{longitude}/radius/{radius}", r =>
{
    var (lat, lon, radius) = (double.Parse(r.P["latitude"], inv), double.Parse(r.P["longitude"], inv), double.Parse(r.P["radius"], inv));
    return new JsonArray(Arr(Co(r), "records").Where(x => Num(x, "Latitude") is { } la && Num(x, "Longitude") is { } lo && Miles(lat, lon, la, lo) <= radius).Select(x => x.DeepClone()).ToArray());
});
// Weather service: the nearest station's temperature in the units asked (imperial, metric, else kelvin).
Map("GET", "data/2.5/weather", r =>
{
    // OpenWeatherMap's current-weather endpoint needs an appid key and answers 401 without a valid
    // one. This stub ignores appid entirely and answers any request whose lat and lon parse.
    if (!double.TryParse(r.Q["lat"], NumberStyles.Float, inv, out var lat) || !double.TryParse(r.Q["lon"], NumberStyles.Float, inv, out var lon)) throw new Answer(400, "lat and lon are required");
    var s = Arr(root, "weatherStations").MinBy(x => Miles(lat, lon, Num(x, "latitude") ?? 0, Num(x, "longitude") ?? 0)) ?? throw new Answer(404, "no weather station");
    var f = Num(s, "temperatureF") ?? 0;
    var temp = r.Q["units"].ToString() switch { "imperial" => f, "metric" => (f - 32) * 5 / 9, _ => (f - 32) * 5 / 9 + 273.15 };
    // The answer carries only coord, main.temp and name. OpenWeatherMap also sends fields such as
    // weather, wind, main.humidity and main.pressure, which this stub leaves out, so code reading
    // them gets nothing here.
    return new { coord = new { lon = Num(s, "longitude"), lat = Num(s, "latitude") }, main = new { temp = Math.Round(temp, 2) }, name = Str(s, "name") };
});

// Paths are matched against the raw request target, each segment unescaped once, so an escaped
// '/', '?', '#' or '%' inside a value arrives as sent.
app.Run(async ctx =>
{
    var raw = ctx.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0];
    var segments = raw.TrimStart('/').Split('/');
    foreach (var (method, template, handle) in routes)
    {
        if (method != ctx.Request.Method || template.Length != segments.Length) continue;
        var p = new Dictionary<string, string>();
        if (!template.Zip(segments).All(x => x.First.StartsWith('{') ? p.TryAdd(x.First.Trim('{', '}'), Uri.UnescapeDataString(x.Second)) : x.First == x.Second)) continue;
        var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        var body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text).AsObject();
        object result;
        try { lock (root) result = handle(new Req(p, ctx.Request.Query, body)); }
        catch (Answer a) { ctx.Response.StatusCode = a.Status; await ctx.Response.WriteAsync(a.Message); return; }
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(result is JsonNode n ? n.ToJsonString(json) : JsonSerializer.Serialize(result, json));
        return;
    }
    ctx.Response.StatusCode = 404;
    await ctx.Response.WriteAsync("No such path: " + ctx.Request.Method + " " + raw);
});
app.Run();

record Req(Dictionary<string, string> P, IQueryCollection Q, JsonObject B);
class Answer(int status, string message) : Exception(message) { public int Status => status; }
