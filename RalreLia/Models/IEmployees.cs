using Microsoft.Rest;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Rest.Serialization;

namespace RalreLia.Models {
    /// <summary>
    /// The interface for Employees operations.
    /// </summary>
    public interface IEmployees
    {
        /// <summary>
        /// Returns EmployeeId by companyName and email
        /// </summary>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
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
        Task<HttpOperationResponse<int>> GetEmployeeIdWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns bool by companyName
        /// </summary>
        /// <remarks>
        /// Checks the password provided against the database
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
        /// </param>
        /// <param name='password'>
        /// The password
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
        Task<HttpOperationResponse<bool>> CheckPasswordWithOperationResponseAsync(string companyName, string email, string password, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the companyName based on emailDomain passed in
        /// </summary>
        /// <remarks>
        /// Returns the companyName based on emailDomain passed in
        /// </remarks>
        /// <param name='emailDomain'>
        /// The email domain.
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
        Task<HttpOperationResponse<string>> GetCompanyNameByEmailDomainWithOperationResponseAsync(string emailDomain, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns bool based on whether employee has a license
        /// </summary>
        /// <remarks>
        /// Returns bool based on whether employee has a license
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
        Task<HttpOperationResponse<bool>> CheckIfEmployeeHasLicenseWithOperationResponseAsync(string companyName, string email, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns bool based on companyName and email
        /// </summary>
        /// <remarks>
        /// Sends a password reset link to the email provided
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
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
        Task<HttpOperationResponse<bool>> ForgotPasswordWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns bool based on whether employee has a license
        /// </summary>
        /// <remarks>
        /// Registers a new employee into the database and returns the status
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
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
        Task<HttpOperationResponse<bool>> RegisterNewUserWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns bool based on Success or Failure
        /// </summary>
        /// <remarks>
        /// Returns bool based on Success or Failure
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
        /// </param>
        /// <param name='oldPassword'>
        /// The old password
        /// </param>
        /// <param name='newPassword'>
        /// The new password
        /// </param>
        /// <param name='deviceId'>
        /// The device Id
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
        Task<HttpOperationResponse<bool>> UpdateOldPasswordWithOperationResponseAsync(string companyName, string email, string oldPassword, string newPassword, string deviceId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns bool based on whether change password
        /// </summary>
        /// <remarks>
        /// Returns bool based on whether change password
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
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
        Task<HttpOperationResponse<bool>> GetChangePasswordWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns if employee should change password and whether employee is manager
        /// </summary>
        /// <remarks>
        /// Returns if employee should change password and whether employee is manager
        /// </remarks>
        /// <param name='companyName'>
        /// Valid company name as provided in the \&quot;(CompanyName).txt\&quot; file
        /// </param>
        /// <param name='email'>
        /// The email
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
        Task<HttpOperationResponse<ChangePassword_Manager>> GetChangePasswordManagerWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken));
    }
}
