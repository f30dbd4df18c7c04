namespace RalreLia.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using RalreLia.Helpers;

    using Newtonsoft.Json.Linq;
    using Microsoft.Rest;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Operations for the saved sag and tension settings.
    /// </summary>
    internal class DotNetSagTension : IServiceOperations<DotNetQuickStart>, ISagTension
    {
        /// <summary>
        /// Initializes a new instance of the DotNetSagTension class.
        /// </summary>
        /// <param name='client'>
        /// Reference to the service client.
        /// </param>
        internal DotNetSagTension(DotNetQuickStart client)
        {
            // The client is shared rather than copied, so later changes to its BaseUri or
            // Credentials apply to calls made here.
            this._client = client;
        }

        private DotNetQuickStart _client;

        /// <summary>
        /// Gets a reference to the DotNetQuickStart.
        /// </summary>
        public DotNetQuickStart Client
        {
            get { return this._client; }
        }

        /// <summary>
        /// Gets all the Sag_Tension settings saved for a given Company,
        /// Device,
        /// and Conductor
        /// </summary>
        /// <param name='companyName'>
        /// Required.
        /// </param>
        /// <param name='uiDeviceId'>
        /// Required.
        /// </param>
        /// <param name='conductorReference'>
        /// Required.
        /// </param>
        /// <param name='cancellationToken'>
        /// Cancellation token.
        /// </param>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        public async Task<HttpOperationResponse<IList<Sag_Tension>>> GetSagTensionByConductorIdWithOperationResponseAsync(string companyName, string uiDeviceId, int conductorReference, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Tracing
            bool shouldTrace = ServiceClientTracing.IsEnabled;
            string invocationId = null;
            if (shouldTrace)
            {
                invocationId = ServiceClientTracing.NextInvocationId.ToString();
                Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
                tracingParameters.Add("companyName", companyName);
                // Only companyName is traced; the device id, version and conductor reference do
                // not appear in trace output.
                ServiceClientTracing.Enter(invocationId, this, "GetAsync", tracingParameters);
            }
            // Construct URL
            string value = "";

            value += "/sag_tension/";
            // Each value is escaped, so a '/', '?' or '#' in it stays inside its path segment.
            value += "" + Uri.EscapeDataString(companyName);
            value += "/deviceId";
            value += "/" + Uri.EscapeDataString(uiDeviceId);
            value += "/version";
            // The app version from settings is part of the key, so settings saved under another
            // app version are not returned.
            value += "/" + Uri.EscapeDataString(Settings.VersionSettings);
            value += "/conductor";
            // Example path: company "Acme Power", device "abc", version "2", conductor 7 gives
            // "sag_tension/Acme%20Power/deviceId/abc/version/2/conductor/7" after joining.
            value += "/" + conductorReference;

            var _baseUrl = Client.BaseUri.AbsoluteUri;
 
             // Removing the trailing slash of the base and the leading slash of the path leaves
             // exactly one separator when they are joined.
             if (_baseUrl[_baseUrl.Length - 1] == '/')
             {
                      _baseUrl = _baseUrl.Substring(0, _baseUrl.Length - 1);
             }

             if (value[0] == '/')
             {
                   value = value.Substring(1);
             }

             value = _baseUrl + "/" + value;
           
            // The values are already escaped, so no space is left to encode here.
            var _url = value.Replace(" ", "%20");
            
            
            // Create HTTP transport objects
            HttpRequestMessage _httpRequest = new HttpRequestMessage();
            _httpRequest.Method = HttpMethod.Get;
            _httpRequest.RequestUri = new System.Uri(_url);
            // Set Credentials
            if (Client.Credentials != null)
            {
                // Checked before credentials run so a cancelled call neither signs the request nor
                // sends it.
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
            HttpStatusCode _statusCode = _httpResponse.StatusCode;
            // Cancellation after the response headers arrive still stops before the body is read.
            cancellationToken.ThrowIfCancellationRequested();
            string _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Create Result
            var _result = new HttpOperationResponse<IList<Sag_Tension>>();
            _result.Request = _httpRequest;
            _result.Response = _httpResponse;
            // Deserialize Response
            if (_statusCode == HttpStatusCode.OK)
            {
                // A 200 with an empty body gives an empty list, so callers can tell "no settings"
                // (empty) apart from a failed call (null).
                IList<Sag_Tension> _responseDeserialized = new List<Sag_Tension>();

                JToken _responseDoc = null;
               

                if (string.IsNullOrEmpty(_responseContent) == false)
                {
                    // Malformed JSON in a 200 response throws from JToken.Parse instead of
                    // returning an empty list.
                    _responseDoc = JToken.Parse(_responseContent);
                }
                if (_responseDoc != null)
                {
                    _responseDeserialized = SagTensionCollection.DeserializeJson(_responseDoc);
                }
                _result.Body = _responseDeserialized;
            }
            if (shouldTrace)
            {
                ServiceClientTracing.Exit(invocationId, _result);
            }
            return _result;
        }
    }
}
