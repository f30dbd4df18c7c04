using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalreLia.Models;

namespace RalreLia.Models
{
    /// <summary>
    /// Operations for managing conductors and to perform map analysis
    /// </summary>
    internal class DotNetConductors : IServiceOperations<DotNetQuickStart>, IConductors
    {
        private DotNetQuickStart _client;

        /// <summary>
        /// Initializes a new instance of the DotNetConductors class.
        /// </summary>
        /// <param name='client'>
        /// Reference to the service client.
        /// </param>
        internal DotNetConductors(DotNetQuickStart client)
        {
            _client = client;
        }

        /// <summary>
        /// Gets a reference to the DotNetQuickStart
        /// </summary>
        public DotNetQuickStart Client => _client;

        /// <summary>
        /// Returns all conductors for the specified device
        /// </summary>
        /// <remarks>
        /// This is for getting the conductors
        /// </remarks>
        /// <param name='companyName'>
        /// Company description
        /// </param>
        /// <param name='uiDeviceId'>
        /// The current device id
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        public async System.Threading.Tasks.Task<Microsoft.Rest.HttpOperationResponse<System.Collections.Generic.IList<Conductor>>> GetConductorsWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Tracing
            bool _shouldTrace = Microsoft.Rest.ServiceClientTracing.IsEnabled;
            // Stays null when tracing is off; every tracing call below is guarded by the same
            // flag.
            string _invocationId = null;
            if (_shouldTrace)
            {
                _invocationId = Microsoft.Rest.ServiceClientTracing.NextInvocationId.ToString();
                Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
                // Only the company name is traced; the device id is not recorded.
                tracingParameters.Add("companyName", companyName);
                Microsoft.Rest.ServiceClientTracing.Enter(_invocationId, this, "GetAsync", tracingParameters);
            }
            // Construct URL
            var _baseUrl = Client.BaseUri.AbsoluteUri;
            var _url = new System.Text.StringBuilder();
            // Builds conductors/{companyName}/deviceId/{uiDeviceId}, each value escaped.
            _url.Append("/conductors/");
            _url.Append(Uri.EscapeDataString(companyName));
            _url.Append("/deviceId");
            _url.Append("/" + Uri.EscapeDataString(uiDeviceId));

            // Trims one trailing slash from the base so exactly one slash joins it to the path,
            // for example base host/api/ gives host/api/conductors/....
            if (_baseUrl.EndsWith("/"))
            {
                _baseUrl = _baseUrl.Substring(0, _baseUrl.Length - 1);
            }
            if (_url[0] == '/')
            {
                _url.Remove(0, 1);
            }
            var _fullUrl = _baseUrl + "/" + _url;
            // The values are already escaped, so no space is left to encode here.
            _fullUrl = _fullUrl.Replace(" ", "%20");
            // Create HTTP transport objects
            System.Net.Http.HttpRequestMessage _httpRequest = new System.Net.Http.HttpRequestMessage();
            _httpRequest.Method = new System.Net.Http.HttpMethod("GET");
            _httpRequest.RequestUri = new System.Uri(_fullUrl);

            // Set Credentials
            if (Client.Credentials != null)
            {
                // Checked before credentials are applied so a cancelled call never signs the
                // request.
                cancellationToken.ThrowIfCancellationRequested();
                await Client.Credentials.ProcessHttpRequestAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            }
            // Send Request
            if (_shouldTrace)
            {
                Microsoft.Rest.ServiceClientTracing.SendRequest(_invocationId, _httpRequest);
            }
            // Checked again right before sending, since applying credentials may have taken time.
            cancellationToken.ThrowIfCancellationRequested();
            System.Net.Http.HttpResponseMessage _httpResponse = await Client.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            if (_shouldTrace)
            {
                Microsoft.Rest.ServiceClientTracing.ReceiveResponse(_invocationId, _httpResponse);
            }
            System.Net.HttpStatusCode _statusCode = _httpResponse.StatusCode;
            // The body is read for every status, not only success.
            cancellationToken.ThrowIfCancellationRequested();
            string _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Create Result
            var _result = new Microsoft.Rest.HttpOperationResponse<System.Collections.Generic.IList<Conductor>>();
            _result.Request = _httpRequest;
            _result.Response = _httpResponse;
            // Deserialize Response
            if ((int)_statusCode == 200)
            {
                System.Collections.Generic.IList<Conductor> _resultBody = new System.Collections.Generic.List<Conductor>();
                Newtonsoft.Json.Linq.JToken _responseDoc = null;
                // An empty 200 body yields an empty list rather than null.
                if (!string.IsNullOrEmpty(_responseContent))
                {
                    // Malformed JSON throws from here to the caller.
                    _responseDoc = Newtonsoft.Json.Linq.JToken.Parse(_responseContent);
                }
                if (_responseDoc != null)
                {
                    _resultBody = ConductorCollection.DeserializeJson(_responseDoc);
                }
                _result.Body = _resultBody;
            }
            if (_shouldTrace)
            {
                Microsoft.Rest.ServiceClientTracing.Exit(_invocationId, _result);
            }
            // The request and response are attached whatever the status, so callers can inspect
            // the status code.
            return _result;
        }
    }
}
