using Microsoft.Rest;
using Newtonsoft.Json;
using System;

using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest.Serialization;


namespace RalreLia.Models 
{
    /// <summary>
    /// DotNetQuickStart
    /// </summary>
    public interface IDotNetQuickStart : System.IDisposable
    {
        /// <summary>
        /// The base URI of the service.
        /// </summary>
        System.Uri BaseUri { get; set; }

        /// <summary>
        /// Subscription credentials which uniquely identify client subscription.
        /// </summary>
        ServiceClientCredentials Credentials { get; set; }

        /// <summary>
        /// Gets the IConductors.
        /// </summary>
        IConductors DotNetConductors { get; }

        /// <summary>
        /// Returns a single conductor by ID.
        /// </summary>
        /// <remarks>
        /// Returns a single conductor by ID.
        /// </remarks>
        /// <param name='id'>
        /// The ID of the conductor to return.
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
        System.Threading.Tasks.Task<Microsoft.Rest.HttpOperationResponse<object>> GetConductorByIdWithOperationResponseAsync(int id, CancellationToken cancellationToken = default(CancellationToken));
    }
}
