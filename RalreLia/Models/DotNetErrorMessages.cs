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
    /// Operations for reporting the app's errors to the service.
    /// </summary>
    internal class DotNetErrorMessages : IServiceOperations<DotNetQuickStart>, IErrorMessages
    {
        private DotNetQuickStart _client;

        /// <summary>
        /// Initializes a new instance of the DotNetErrorMessages class.
        /// </summary>
        internal DotNetErrorMessages(DotNetQuickStart client)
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
        /// POST error_messages/{companyName}, body {"email", "message", "stackTrace", "version",
        /// "lineNumber", "caller"}: true once the report is stored.
        /// </summary>
        public Task<HttpOperationResponse<bool>> SendErrorMessageWithOperationResponseAsync(string companyName, string email, string message, string stackTrace, string version, int lineNumber, string caller, CancellationToken cancellationToken = default(CancellationToken))
        {
            var body = new JObject { ["email"] = email, ["message"] = message, ["stackTrace"] = stackTrace, ["version"] = version, ["lineNumber"] = lineNumber, ["caller"] = caller };
            return SendAsync("POST", "/error_messages/" + Uri.EscapeDataString(companyName ?? ""), body, EmployeesCollection.DeserializeBoolean, cancellationToken);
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
