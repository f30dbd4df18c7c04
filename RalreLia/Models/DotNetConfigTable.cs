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
    /// Operations for the company's configuration: table hashes, database units and tolerances.
    /// </summary>
    internal class DotNetConfigTable : IServiceOperations<DotNetQuickStart>, IConfigTable
    {
        private DotNetQuickStart _client;

        /// <summary>
        /// Initializes a new instance of the DotNetConfigTable class.
        /// </summary>
        internal DotNetConfigTable(DotNetQuickStart client)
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
        /// GET config_table/{companyName}/deviceId/{uiDeviceId}/conductor_hash: the hash of the
        /// company's conductor table, as a JSON string.
        /// </summary>
        public Task<HttpOperationResponse<string>> GetConductorHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, uiDeviceId) + "/conductor_hash", null, EmployeesCollection.DeserializeString, cancellationToken);
        }

        /// <summary>
        /// GET config_table/{companyName}/deviceId/{uiDeviceId}/version/{version}/conductor_hash.
        /// </summary>
        public Task<HttpOperationResponse<string>> GetConductorHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, string version, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, uiDeviceId) + "/version/" + Uri.EscapeDataString(version) + "/conductor_hash", null, EmployeesCollection.DeserializeString, cancellationToken);
        }

        /// <summary>
        /// GET config_table/{companyName}/deviceId/{uiDeviceId}/version/{version}/conductor_hash/latitude/{latitude}/longitude/{longitude}
        /// (degrees, invariant culture).
        /// </summary>
        public Task<HttpOperationResponse<string>> GetConductorHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, string version, double latitude, double longitude, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, uiDeviceId) + "/version/" + Uri.EscapeDataString(version) + "/conductor_hash/latitude/" + latitude.ToString("R", CultureInfo.InvariantCulture) + "/longitude/" + longitude.ToString("R", CultureInfo.InvariantCulture), null, EmployeesCollection.DeserializeString, cancellationToken);
        }

        /// <summary>
        /// GET config_table/{companyName}/deviceId/{uiDeviceId}/sag_tension_hash: the hash of the
        /// company's sag-tension table, as a JSON string.
        /// </summary>
        public Task<HttpOperationResponse<string>> GetSagTensionHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, uiDeviceId) + "/sag_tension_hash", null, EmployeesCollection.DeserializeString, cancellationToken);
        }

        /// <summary>
        /// GET config_table/{companyName}/deviceId/{uiDeviceId}/database_units: a JSON string such
        /// as "Feet|Pounds|Fahrenheit|Standard".
        /// </summary>
        public Task<HttpOperationResponse<string>> GetDatabaseUnitsWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, uiDeviceId) + "/database_units", null, EmployeesCollection.DeserializeString, cancellationToken);
        }

        /// <summary>
        /// GET config_table/{companyName}/deviceId/{uiDeviceId}/tolerances:
        /// {"percentTolerance": 0.05, "explicitTolerance": 10}.
        /// </summary>
        public Task<HttpOperationResponse<Tolerances>> GetTolerancesWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, uiDeviceId) + "/tolerances", null, ConfigTableCollection.DeserializeTolerances, cancellationToken);
        }

        /// <summary>
        /// "/config_table/{companyName}/deviceId/{uiDeviceId}", each value escaped.
        /// </summary>
        private static string Prefix(string companyName, string uiDeviceId)
        {
            return "/config_table/" + Uri.EscapeDataString(companyName) + "/deviceId/" + Uri.EscapeDataString(uiDeviceId);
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
