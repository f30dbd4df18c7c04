using Microsoft.Rest;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Rest.Serialization;

namespace RalreLia.Models
{
    /// <summary>
    /// The interface for Conductors operations.
    /// </summary>
    public interface IConductors
    {
        /// <summary>
        /// Returns a list of conductors for a specific company
        /// </summary>
        /// <remarks>
        /// Returns a list of conductors for a specific company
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
        Task<HttpOperationResponse<IList<Conductor>>> GetConductorsWithOperationResponseAsync(string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
