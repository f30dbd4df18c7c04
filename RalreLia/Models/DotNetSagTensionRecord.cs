namespace RalreLia.Models
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Rest;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Operations for the field records kept by the service: upload, search and map lookup.
    /// </summary>
    internal class DotNetSagTensionRecord : IServiceOperations<DotNetQuickStart>, ISagTensionRecord
    {
        private DotNetQuickStart _client;

        /// <summary>
        /// Initializes a new instance of the DotNetSagTensionRecord class.
        /// </summary>
        internal DotNetSagTensionRecord(DotNetQuickStart client)
        {
            this._client = client;
        }

        /// <summary>
        /// Gets a reference to the DotNetQuickStart.
        /// </summary>
        public DotNetQuickStart Client
        {
            get { return this._client; }
        }

        /// <summary>
        /// As the overload with notes, with notes "not_given" (no notes filter).
        /// </summary>
        public Task<HttpOperationResponse<BooleanMessage>> QueryRecordsWithOperationResponseAsync(string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, CancellationToken cancellationToken = default(CancellationToken))
        {
            return QueryRecordsWithOperationResponseAsync(companyName, uiDeviceId, email, dateFrom, dateTo, latitude, longitude, radius, searchEmail, toleranceException, "not_given", cancellationToken);
        }

        /// <summary>
        /// POST sag_tension_record/{companyName}/deviceId/{uiDeviceId}/records/mail?email=..
        /// &amp;dateFrom=..&amp;dateTo=..&amp;latitude=..&amp;longitude=..&amp;radius=..&amp;searchEmail=..
        /// &amp;toleranceException=..&amp;notes=..: the server mails the matching records as KML to
        /// email. Dates are MM-dd-yyyy, radius in miles; "not_given" and double.Epsilon mark an
        /// unused filter. Answer {"Success": ..., "Message": ...}.
        /// </summary>
        public Task<HttpOperationResponse<BooleanMessage>> QueryRecordsWithOperationResponseAsync(string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("POST", Prefix(companyName, uiDeviceId) + "/records/mail" + Query(email, dateFrom, dateTo, latitude, longitude, radius, searchEmail, toleranceException, notes), null, SagTensionRecordCollection.DeserializeBooleanMessage, cancellationToken);
        }

        /// <summary>
        /// GET sag_tension_record/{companyName}/deviceId/{uiDeviceId}/records/kml?... (the query
        /// of QueryRecords): Message holds the KML text, or a notice containing "no records".
        /// </summary>
        public Task<HttpOperationResponse<BooleanMessage>> QueryRecordsReturnStringWithOperationResponseAsync(string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, uiDeviceId) + "/records/kml" + Query(email, dateFrom, dateTo, latitude, longitude, radius, searchEmail, toleranceException, notes), null, SagTensionRecordCollection.DeserializeBooleanMessage, cancellationToken);
        }

        /// <summary>
        /// POST sag_tension_record/{companyName}/deviceId/{uiDeviceId}/records, body
        /// {"records": ..., "recordCount": ...}; records is the transport form of
        /// SagTensionRecord.ConvertToSettingsString (fields split by "!!!", records ended by "___").
        /// </summary>
        public Task<HttpOperationResponse<BooleanMessage>> StoreRecordsWithOperationResponseAsync(string companyName, string uiDeviceId, string records, int recordCount, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("POST", Prefix(companyName, uiDeviceId) + "/records", new JObject { ["records"] = records, ["recordCount"] = recordCount }, SagTensionRecordCollection.DeserializeBooleanMessage, cancellationToken);
        }

        /// <summary>
        /// GET sag_tension_record/{companyName}/deviceId/{uiDeviceId}/latitude/{latitude}/longitude/{longitude}/radius/{radius}
        /// (radius in miles): a JSON array of the records within it.
        /// </summary>
        public Task<HttpOperationResponse<List<SagTensionRecord>>> FindRecordsByDistanceWithOperationResponseAsync(string companyName, string uiDeviceId, double latitude, double longitude, double radius, CancellationToken cancellationToken = default(CancellationToken))
        {
            var path = Prefix(companyName, uiDeviceId) + "/latitude/" + latitude.ToString("R", CultureInfo.InvariantCulture) + "/longitude/" + longitude.ToString("R", CultureInfo.InvariantCulture) + "/radius/" + radius.ToString("R", CultureInfo.InvariantCulture);
            return SendAsync("GET", path, null, doc => doc == null ? new List<SagTensionRecord>() : SagTensionRecordCollection.DeserializeSagTensionRecordList(doc), cancellationToken);
        }

        /// <summary>
        /// "/sag_tension_record/{companyName}/deviceId/{uiDeviceId}", each value escaped.
        /// </summary>
        private static string Prefix(string companyName, string uiDeviceId)
        {
            return "/sag_tension_record/" + Uri.EscapeDataString(companyName) + "/deviceId/" + Uri.EscapeDataString(uiDeviceId);
        }

        /// <summary>
        /// The search filters as a query string, each value escaped, numbers in invariant culture.
        /// </summary>
        private static string Query(string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes)
        {
            return "?email=" + Uri.EscapeDataString(email) + "&dateFrom=" + Uri.EscapeDataString(dateFrom) + "&dateTo=" + Uri.EscapeDataString(dateTo)
                + "&latitude=" + latitude.ToString("R", CultureInfo.InvariantCulture) + "&longitude=" + longitude.ToString("R", CultureInfo.InvariantCulture) + "&radius=" + radius.ToString("R", CultureInfo.InvariantCulture)
                + "&searchEmail=" + Uri.EscapeDataString(searchEmail) + "&toleranceException=" + (toleranceException ? "true" : "false") + "&notes=" + Uri.EscapeDataString(notes);
        }

        /// <summary>
        /// Sends one request through the client (DotNetQuickStart.SendAsync).
        /// </summary>
        private Task<HttpOperationResponse<T>> SendAsync<T>(string method, string path, JObject body, Func<JToken, T> deserialize, CancellationToken cancellationToken, [CallerMemberName] string operation = "")
        {
            return Client.SendAsync(this, method, path, body, deserialize, cancellationToken, operation);
        }
    }
}
