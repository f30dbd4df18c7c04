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
    /// Operations for checking licences out to and in from a device.
    /// </summary>
    internal class DotNetLicenses : IServiceOperations<DotNetQuickStart>, ILicenses
    {
        private DotNetQuickStart _client;

        /// <summary>
        /// Initializes a new instance of the DotNetLicenses class.
        /// </summary>
        internal DotNetLicenses(DotNetQuickStart client)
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
        /// POST licenses/{companyName}/deviceId/{uiDeviceId}/check_out, body {"email",
        /// "deviceName", "deviceType", "os"}: a LicenseRequest ({"success", "licenseId",
        /// "employeeId", "deviceId", "errorMessage"}).
        /// </summary>
        public Task<HttpOperationResponse<LicenseRequest>> CheckOutLicenseWithOperationResponseAsync(string companyName, string email, string uiDeviceId, string deviceName, string deviceType, string os, CancellationToken cancellationToken = default(CancellationToken))
        {
            var body = new JObject { ["email"] = email, ["deviceName"] = deviceName, ["deviceType"] = deviceType, ["os"] = os };
            return SendAsync("POST", Prefix(companyName, uiDeviceId) + "/check_out", body, LicensesCollection.DeserializeLicenseRequest, cancellationToken);
        }

        /// <summary>
        /// POST licenses/{companyName}/deviceId/{uiDeviceId}/check_in: a LicenseRequest.
        /// </summary>
        public Task<HttpOperationResponse<LicenseRequest>> CheckInLicenseWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("POST", Prefix(companyName, uiDeviceId) + "/check_in", null, LicensesCollection.DeserializeLicenseRequest, cancellationToken);
        }

        /// <summary>
        /// "/licenses/{companyName}/deviceId/{uiDeviceId}", each value escaped.
        /// </summary>
        private static string Prefix(string companyName, string uiDeviceId)
        {
            return "/licenses/" + Uri.EscapeDataString(companyName) + "/deviceId/" + Uri.EscapeDataString(uiDeviceId);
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
