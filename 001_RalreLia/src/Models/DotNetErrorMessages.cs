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
        /// Sends one request: path is joined to the base URI as it is (its values already
        /// escaped), body, when given, goes as JSON. Body of the result is set on 200 only.
        /// </summary>
        private async Task<HttpOperationResponse<T>> SendAsync<T>(string method, string path, JObject body, Func<JToken, T> deserialize, CancellationToken cancellationToken, [CallerMemberName] string operation = "")
        {
            // Tracing
            bool shouldTrace = ServiceClientTracing.IsEnabled;
            string invocationId = null;
            if (shouldTrace)
            {
                invocationId = ServiceClientTracing.NextInvocationId.ToString();
                ServiceClientTracing.Enter(invocationId, this, operation, new Dictionary<string, object>());
            }
            // Construct URL
            var _baseUrl = Client.BaseUri.AbsoluteUri;
            if (_baseUrl.EndsWith("/"))
            {
                _baseUrl = _baseUrl.Substring(0, _baseUrl.Length - 1);
            }
            // Create HTTP transport objects
            HttpRequestMessage _httpRequest = new HttpRequestMessage(new HttpMethod(method), new Uri(_baseUrl + path));
            if (body != null)
            {
                _httpRequest.Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            }
            // Set Credentials
            if (Client.Credentials != null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Client.Credentials.ProcessHttpRequestAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            }
            // Send Request
            if (shouldTrace)
            {
                ServiceClientTracing.SendRequest(invocationId, _httpRequest);
            }
            cancellationToken.ThrowIfCancellationRequested();
            HttpResponseMessage _httpResponse = await Client.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            if (shouldTrace)
            {
                ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
            }
            cancellationToken.ThrowIfCancellationRequested();
            string _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Create Result
            var _result = new HttpOperationResponse<T>();
            _result.Request = _httpRequest;
            _result.Response = _httpResponse;
            // Deserialize Response
            if (_httpResponse.StatusCode == HttpStatusCode.OK)
            {
                JToken _responseDoc = null;
                if (!string.IsNullOrEmpty(_responseContent))
                {
                    _responseDoc = JToken.Parse(_responseContent);
                }
                _result.Body = deserialize(_responseDoc);
            }
            if (shouldTrace)
            {
                ServiceClientTracing.Exit(invocationId, _result);
            }
            return _result;
        }
    }
}
