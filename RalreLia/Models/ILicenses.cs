using Microsoft.Rest;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Rest.Serialization;

namespace RalreLia.Models 
{
    /// <summary>
    /// The interface for Licenses operations.
    /// </summary>
    public interface ILicenses
    {
        /// <summary>
        /// Returns LicenseRequest object.
        /// </summary>
        /// <remarks>
        /// Returns LicenseRequest based on companyName and email.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='deviceName'>
        /// The device name
        /// </param>
        /// <param name='deviceType'>
        /// The device type
        /// </param>
        /// <param name='os'>
        /// The os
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
        Task<HttpOperationResponse<LicenseRequest>> CheckOutLicenseWithOperationResponseAsync(string companyName, string email, string uiDeviceId, string deviceName, string deviceType, string os, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns LicenseRequest object.
        /// </summary>
        /// <remarks>
        /// Returns LicenseRequest based on companyName and UIDeviceId.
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
        Task<HttpOperationResponse<LicenseRequest>> CheckInLicenseWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
