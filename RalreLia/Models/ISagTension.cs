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
    /// The interface for SagTension operations.
    /// </summary>
    public interface ISagTension
    {
        /// <summary>
        /// Returns a list of Sag and Tension objects by consductorId
        /// </summary>
        /// <remarks>
        /// Returns Sag and Tension objects based on the conductorReference passed in
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='uiDeviceId'>
        /// The UI device Id
        /// </param>
        /// <param name='conductorReference'>
        /// The conductor reference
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
        Task<HttpOperationResponse<IList<Sag_Tension>>> GetSagTensionByConductorIdWithOperationResponseAsync(string companyName, string uiDeviceId, int conductorReference, CancellationToken cancellationToken = default(CancellationToken));
    }
}
