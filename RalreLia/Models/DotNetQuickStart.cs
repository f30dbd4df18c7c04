namespace RalreLia.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using RalreLia.Helpers;

    /// <summary>
    /// Client for the app's REST service.
    /// </summary>
    public class DotNetQuickStart : ServiceClient<DotNetQuickStart>, IDotNetQuickStart
    {
        /// <summary>
        /// The base URI of the service.
        /// </summary>
        private System.Uri _baseUri;

        /// <summary>
        /// Gets or sets the base URI of the service.
        /// </summary>
        public System.Uri BaseUri
        {
            get { return this._baseUri; }
            set { this._baseUri = value; }
        }

        /// <summary>
        /// The credentials used for requests.
        /// </summary>
        private ServiceClientCredentials _credentials;

        /// <summary>
        /// Gets or sets the credentials used for requests.
        /// </summary>
        public ServiceClientCredentials Credentials
        {
            get { return this._credentials; }
            set { this._credentials = value; }
        }

        /// <summary>
        /// Gets the IConductors.
        /// </summary>
        private IConductors _conductors;

        /// <summary>
        /// Gets the IConductors.
        /// </summary>
        public virtual IConductors DotNetConductors
        {
            get { return this._conductors; }
        }

        /// <summary>
        /// Gets the IConfigTable.
        /// </summary>
        private IConfigTable _configTable;

        /// <summary>
        /// Gets the IConfigTable.
        /// </summary>
        public virtual IConfigTable DotNetConfigTable
        {
            get { return this._configTable; }
        }

        /// <summary>
        /// Gets the IEmployees.
        /// </summary>
        private IEmployees _employees;

        /// <summary>
        /// Gets the IEmployees.
        /// </summary>
        public virtual IEmployees DotNetEmployees
        {
            get { return this._employees; }
        }

        /// <summary>
        /// Gets the IErrorMessages.
        /// </summary>
        private IErrorMessages _errorMessages;

        /// <summary>
        /// Gets the IErrorMessages.
        /// </summary>
        public virtual IErrorMessages DotNetErrorMessages
        {
            get { return this._errorMessages; }
        }

        /// <summary>
        /// Gets the ILicenses.
        /// </summary>
        private ILicenses _licenses;

        /// <summary>
        /// Gets the ILicenses.
        /// </summary>
        public virtual ILicenses DotNetLicenses
        {
            get { return this._licenses; }
        }

        /// <summary>
        /// Gets the ISagTension.
        /// </summary>
        private ISagTension _sagTension;

        /// <summary>
        /// Gets the ISagTension.
        /// </summary>
        public virtual ISagTension DotNetSagTension
        {
            get { return this._sagTension; }
        }

        /// <summary>
        /// Gets the ISagTensionRecord.
        /// </summary>
        private ISagTensionRecord _sagTensionRecord;

        /// <summary>
        /// Gets the ISagTensionRecord.
        /// </summary>
        public virtual ISagTensionRecord DotNetSagTensionRecord
        {
            get { return this._sagTensionRecord; }
        }

        /// <summary>
        /// Initializes a new instance of the DotNetQuickStart class.
        /// </summary>
        public DotNetQuickStart()
            : base()
        {
            // Each operations group receives this client so that its calls share the base URI, the
            // credentials and the HTTP pipeline set up here.
            this._conductors = new DotNetConductors(this);
            this._configTable = new DotNetConfigTable(this);
            this._employees = new DotNetEmployees(this);
            this._errorMessages = new DotNetErrorMessages(this);
            this._licenses = new DotNetLicenses(this);
            this._sagTension = new DotNetSagTension(this);
            this._sagTensionRecord = new DotNetSagTensionRecord(this);
            // The base URI is read from app settings when the client is built; a constructor that
            // takes a baseUri replaces it afterwards, and assigning BaseUri later affects every
            // request built after that.
            this._baseUri = new System.Uri(Settings.API_URLSettings);
        }

        /// <summary>
        /// Initializes a new instance of the DotNetQuickStart class.
        /// </summary>
        /// <param name='handlers'>
        /// Optional. The delegating handlers to add to the http client
        /// pipeline.
        /// </param>
        public DotNetQuickStart(params DelegatingHandler[] handlers) : base(handlers)
        {
            // The sub-clients are created before the base URI is set, so none of them may read
            // BaseUri while it is being constructed.
            this._conductors = new DotNetConductors(this);
            this._configTable = new DotNetConfigTable(this);
            this._employees = new DotNetEmployees(this);
            this._errorMessages = new DotNetErrorMessages(this);
            this._licenses = new DotNetLicenses(this);
            this._sagTension = new DotNetSagTension(this);
            this._sagTensionRecord = new DotNetSagTensionRecord(this);
            this._baseUri = new System.Uri(Settings.API_URLSettings);
        }

        /// <summary>
        /// Initializes a new instance of the DotNetQuickStart class.
        /// </summary>
        /// <param name='rootHandler'>
        /// Optional. The http client handler used to handle http transport.
        /// </param>
        /// <param name='handlers'>
        /// Optional. The delegating handlers to add to the http client
        /// pipeline.
        /// </param>
        public DotNetQuickStart(HttpClientHandler rootHandler, params DelegatingHandler[] handlers) : base(rootHandler, handlers)
        {
            // The root handler passed to the base constructor becomes the HTTP transport, and the
            // delegating handlers run in front of it for every request of every operations group.
            this._conductors = new DotNetConductors(this);
            this._configTable = new DotNetConfigTable(this);
            this._employees = new DotNetEmployees(this);
            this._errorMessages = new DotNetErrorMessages(this);
            this._licenses = new DotNetLicenses(this);
            this._sagTension = new DotNetSagTension(this);
            this._sagTensionRecord = new DotNetSagTensionRecord(this);
            this._baseUri = new System.Uri(Settings.API_URLSettings);
        }

        /// <summary>
        /// Initializes a new instance of the DotNetQuickStart class.
        /// </summary>
        /// <param name='baseUri'>
        /// Optional. The base URI of the service.
        /// </param>
        /// <param name='handlers'>
        /// Optional. The delegating handlers to add to the http client
        /// pipeline.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a required parameter is null
        /// </exception>
        public DotNetQuickStart(System.Uri baseUri, params DelegatingHandler[] handlers) : this(handlers)
        {
            // This chained constructor has already set the base URI from settings, so the null
            // check only guards the override, and a null argument fails instead of falling back to
            // settings.
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            this._baseUri = baseUri;
        }

        /// <summary>
        /// Initializes a new instance of the DotNetQuickStart class.
        /// </summary>
        /// <param name='credentials'>
        /// Required. Subscription credentials which uniquely identify client
        /// subscription.
        /// </param>
        /// <param name='handlers'>
        /// Optional. The delegating handlers to add to the http client
        /// pipeline.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a required parameter is null
        /// </exception>
        public DotNetQuickStart(ServiceClientCredentials credentials, params DelegatingHandler[] handlers) : this(handlers)
        {
            // Credentials are required here even though other constructors leave them null; a null
            // check runs again before each request.
            if (credentials == null)
            {
                throw new System.ArgumentNullException("credentials");
            }
            this._credentials = credentials;
            if (this.Credentials != null)
            {
                // InitializeServiceClient runs only after the credentials are stored, so they can
                // see this client with its handlers already in place.
                this.Credentials.InitializeServiceClient(this);
            }
        }

        /// <summary>
        /// Initializes a new instance of the DotNetQuickStart class.
        /// </summary>
        /// <param name='baseUri'>
        /// Optional. The base URI of the service.
        /// </param>
        /// <param name='credentials'>
        /// Required. Subscription credentials which uniquely identify client
        /// subscription.
        /// </param>
        /// <param name='handlers'>
        /// Optional. The delegating handlers to add to the http client
        /// pipeline.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a required parameter is null
        /// </exception>
        public DotNetQuickStart(System.Uri baseUri, ServiceClientCredentials credentials, params DelegatingHandler[] handlers) : this(handlers)
        {
            // Both arguments are checked before either is assigned, so a null credentials argument
            // leaves the settings base URI in place on an object that is never returned.
            if (baseUri == null)
            {
                throw new System.ArgumentNullException("baseUri");
            }
            if (credentials == null)
            {
                throw new System.ArgumentNullException("credentials");
            }
            this._baseUri = baseUri;
            this._credentials = credentials;
            if (this.Credentials != null)
            {
                // Credentials are initialised last so they see the final base URI and handlers.
                this.Credentials.InitializeServiceClient(this);
            }
        }

        /// <summary>
        /// Gets the details of a specific Conductor
        /// </summary>
        /// <param name='id'>
        /// Required.
        /// </param>
        /// <param name='cancellationToken'>
        /// Cancellation token.
        /// </param>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        public async Task<HttpOperationResponse<object>> GetConductorByIdWithOperationResponseAsync(int id, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Tracing
            bool shouldTrace = ServiceClientTracing.IsEnabled;
            // The invocation id is only taken when tracing is enabled, so Enter, SendRequest,
            // ReceiveResponse and Exit are either all called with the same id or not called at
            // all.
            string invocationId = null;
            if (shouldTrace)
            {
                invocationId = ServiceClientTracing.NextInvocationId.ToString();
                Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
                tracingParameters.Add("id", id);
                ServiceClientTracing.Enter(invocationId, this, "GetConductorByIdAsync", tracingParameters);
            }
            // Construct URL
            string value = "";

            value += "/conductors/";
            // The id is an int, so escaping changes nothing except that a negative id keeps its
            // minus sign, e.g. -5 gives "/conductors/-5".
            value += System.Uri.EscapeDataString(id.ToString());

            var _baseUrl = this.BaseUri.AbsoluteUri;

            // AbsoluteUri of a host-only URI always ends in '/', so the trailing slash is removed
            // to avoid "//" when the path is joined.
            if (_baseUrl[_baseUrl.Length - 1] == '/')
            {
                _baseUrl = _baseUrl.Substring(0, _baseUrl.Length - 1);
            }

            if (value[0] == '/')
            {
                value = value.Substring(1);
            }

            value = _baseUrl + "/" + value;

            // Only spaces are re-encoded here; the id segment was already escaped, so nothing else
            // needs it.
            var _url = value.Replace(" ", "%20");
            // Create HTTP transport objects
            HttpRequestMessage _httpRequest = new HttpRequestMessage();
            _httpRequest.Method = HttpMethod.Get;
            _httpRequest.RequestUri = new System.Uri(_url);
            // Set Credentials
            if (this.Credentials != null)
            {
                // Cancellation is checked before the credentials touch the request, so a cancelled
                // call adds no headers and sends nothing.
                cancellationToken.ThrowIfCancellationRequested();
                await this.Credentials.ProcessHttpRequestAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            }
            // Send Request
            if (shouldTrace)
            {
                ServiceClientTracing.SendRequest(invocationId, _httpRequest);
            }

            cancellationToken.ThrowIfCancellationRequested();
            // ConfigureAwait(false) keeps the continuation off the UI thread, which the waiting
            // wrapper relies on to avoid a deadlock.
            HttpResponseMessage _httpResponse = await this.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);

            if (shouldTrace)
            {
                ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
            }
            HttpStatusCode _statusCode = _httpResponse.StatusCode;
            // The body is read only if cancellation has not been requested after the status
            // arrived.
            cancellationToken.ThrowIfCancellationRequested();
            string _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Create Result
            var _result = new HttpOperationResponse<object>();
            _result.Request = _httpRequest;
            _result.Response = _httpResponse;
            // Deserialize Response
            if (_statusCode == HttpStatusCode.OK || _statusCode == HttpStatusCode.NotFound)
            {
                // An empty body yields an empty list rather than null for 200 and 404.
                IList<Conductor> _responseDeserialized = new List<Conductor>();

                JToken _responseDoc = null;
                if (string.IsNullOrEmpty(_responseContent) == false)
                {
                    // JToken.Parse throws on malformed JSON, so a non-JSON 200 or 404 body
                    // surfaces as an exception from this call.
                    _responseDoc = JToken.Parse(_responseContent);
                }
                if (_responseDoc != null)
                {
                    _responseDeserialized = ConductorCollection.DeserializeJson(_responseDoc);
                }
                // Body is typed as object, so callers must cast it to IList<Conductor>.
                _result.Body = _responseDeserialized;
            }
            if (shouldTrace)
            {
                ServiceClientTracing.Exit(invocationId, _result);
            }
            return _result;
        }

        /// <summary>
        /// Sends one request of an operations group: path is joined to the base URI as it is (its
        /// values already escaped), body, when given, goes as JSON. Body of the result is set on 200
        /// only.
        /// </summary>
        internal async Task<HttpOperationResponse<T>> SendAsync<T>(object operations, string method, string path, JObject body, Func<JToken, T> deserialize, CancellationToken cancellationToken, string operation)
        {
            // Tracing
            bool shouldTrace = ServiceClientTracing.IsEnabled;
            string invocationId = null;
            if (shouldTrace)
            {
                invocationId = ServiceClientTracing.NextInvocationId.ToString();
                ServiceClientTracing.Enter(invocationId, operations, operation, new Dictionary<string, object>());
            }
            // Construct URL
            var _baseUrl = this.BaseUri.AbsoluteUri;
            if (_baseUrl.EndsWith("/"))
            {
                _baseUrl = _baseUrl.Substring(0, _baseUrl.Length - 1);
            }
            // Create HTTP transport objects
            HttpRequestMessage _httpRequest = new HttpRequestMessage(new HttpMethod(method), new Uri(_baseUrl + path));
            if (body != null)
            {
                _httpRequest.Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), System.Text.Encoding.UTF8, "application/json");
            }
            // Set Credentials
            if (this.Credentials != null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await this.Credentials.ProcessHttpRequestAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            }
            // Send Request
            if (shouldTrace)
            {
                ServiceClientTracing.SendRequest(invocationId, _httpRequest);
            }
            cancellationToken.ThrowIfCancellationRequested();
            HttpResponseMessage _httpResponse = await this.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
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
