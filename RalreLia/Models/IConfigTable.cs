using Microsoft.Rest;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Rest.Serialization;

namespace RalreLia.Models 
{
    /// <summary>
    /// The interface for ConfigTable operations.
    /// </summary>
    public interface IConfigTable
    {
        /// <summary>
        /// Returns a string (conductorHashByte) that gets compared against the stringer's
        /// value for it's conductorHashByte to determine if the stringer table needs an
        /// update.
        /// </summary>
        /// <remarks>
        /// Returns a string (conductorHashByte) that gets compared against the stringer's
        /// value for it's conductorHashByte to determine if the stringer table needs an
        /// update.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        /// <exception cref="Microsoft.Rest.HttpOperationException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        /// <exception cref="Microsoft.Rest.SerializationException">
        /// Thrown when unable to deserialize the response
        /// </exception>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        Task<HttpOperationResponse<string>> GetConductorHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns a string (conductorHashByte) that gets compared against the stringer's
        /// value for it's conductorHashByte to determine if the stringer table needs an
        /// update.
        /// </summary>
        /// <remarks>
        /// Returns a string (conductorHashByte) that gets compared against the stringer's
        /// value for it's conductorHashByte to determine if the stringer table needs an
        /// update.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='version'>
        /// The ralrelia version
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        /// <exception cref="Microsoft.Rest.HttpOperationException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        /// <exception cref="Microsoft.Rest.SerializationException">
        /// Thrown when unable to deserialize the response
        /// </exception>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        Task<HttpOperationResponse<string>> GetConductorHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, string version, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns a string (conductorHashByte) that gets compared against the stringer's
        /// value for it's conductorHashByte to determine if the stringer table needs an
        /// update.
        /// </summary>
        /// <remarks>
        /// Returns a string (conductorHashByte) that gets compared against the stringer's
        /// value for it's conductorHashByte to determine if the stringer table needs an
        /// update.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='version'>
        /// The ralrelia version
        /// </param>
        /// <param name='latitude'>
        /// The device latitude
        /// </param>
        /// <param name='longitude'>
        /// The device longitude
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        /// <exception cref="Microsoft.Rest.HttpOperationException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        /// <exception cref="Microsoft.Rest.SerializationException">
        /// Thrown when unable to deserialize the response
        /// </exception>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        Task<HttpOperationResponse<string>> GetConductorHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, string version, double latitude, double longitude, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns a string (sagTensionHashByte) that gets compared against the
        /// stringer's value for it's sagTensionHashByte to determine if the stringer
        /// table needs an update.
        /// </summary>
        /// <remarks>
        /// Returns a string (sagTensionHashByte) that gets compared against the stringer's
        /// value for it's sagTensionHashByte to determine if the stringer table needs an
        /// update.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        /// <exception cref="Microsoft.Rest.HttpOperationException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        /// <exception cref="Microsoft.Rest.SerializationException">
        /// Thrown when unable to deserialize the response
        /// </exception>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        Task<HttpOperationResponse<string>> GetSagTensionHashByteWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the default units/standards and values.
        /// </summary>
        /// <remarks>
        /// Returns the default units/standards and values.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        /// <exception cref="Microsoft.Rest.HttpOperationException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        /// <exception cref="Microsoft.Rest.SerializationException">
        /// Thrown when unable to deserialize the response
        /// </exception>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        Task<HttpOperationResponse<string>> GetDatabaseUnitsWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns a Tolerance object.
        /// </summary>
        /// <remarks>
        /// Returns a Tolerance object based on companyName and uiDeviceId.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        /// <exception cref="Microsoft.Rest.HttpOperationException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        /// <exception cref="Microsoft.Rest.SerializationException">
        /// Thrown when unable to deserialize the response
        /// </exception>
        /// <return>
        /// A response object containing the response body and response headers.
        /// </return>
        Task<HttpOperationResponse<Tolerances>> GetTolerancesWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
