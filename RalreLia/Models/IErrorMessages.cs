using Microsoft.Rest;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Rest.Serialization;

namespace RalreLia.Models {
    /// <summary>
    /// The interface for ErrorMessages operations.
    /// </summary>
    public interface IErrorMessages
    {
        /// <summary>
        /// Returns false (if there is an error) or true if it is successful
        /// </summary>
        /// <remarks>
        /// Creates an Error Report to be sent to Support if there is an
        /// error encountered in any of the pages. It feeds a bool back for validation.
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// Employee email requesting error to be sent in
        /// </param>
        /// <param name='message'>
        /// Error message
        /// </param>
        /// <param name='stackTrace'>
        /// Error stack trace
        /// </param>
        /// <param name='version'>
        /// App version when error was encountered
        /// </param>
        /// <param name='lineNumber'>
        /// Line number where the error was encountered
        /// </param>
        /// <param name='caller'>
        /// Page that generated the error (e.g. Connections|Tap)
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
        Task<HttpOperationResponse<bool>> SendErrorMessageWithOperationResponseAsync(string companyName, string email, string message, string stackTrace, string version, int lineNumber, string caller, CancellationToken cancellationToken = default(CancellationToken));
    }
}
