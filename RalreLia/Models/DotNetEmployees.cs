namespace RalreLia.Models
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Rest;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Operations for employee accounts: ids, passwords, registration and account flags.
    /// </summary>
    internal class DotNetEmployees : IServiceOperations<DotNetQuickStart>, IEmployees
    {
        private DotNetQuickStart _client;

        /// <summary>
        /// Initializes a new instance of the DotNetEmployees class.
        /// </summary>
        internal DotNetEmployees(DotNetQuickStart client)
        {
            this._client = client;
        }

        /// <summary>
        /// Gets a reference to the DotNetQuickStart.
        /// </summary>
        public DotNetQuickStart Client
        {
            get { return this._client; }
        }

        /// <summary>
        /// GET employees/{companyName}/email/{email}/id: the employee id, -1 when not found.
        /// </summary>
        public Task<HttpOperationResponse<int>> GetEmployeeIdWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, email) + "/id", null, EmployeesCollection.DeserializeEmployeeId, cancellationToken);
        }

        /// <summary>
        /// POST employees/{companyName}/email/{email}/check_password, body {"password": ...}:
        /// true when the password is the employee's.
        /// </summary>
        public Task<HttpOperationResponse<bool>> CheckPasswordWithOperationResponseAsync(string companyName, string email, string password, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("POST", Prefix(companyName, email) + "/check_password", new JObject { ["password"] = password }, EmployeesCollection.DeserializeBoolean, cancellationToken);
        }

        /// <summary>
        /// GET employees/email_domain/{emailDomain}/company_name: the company's name, "" when the
        /// domain is unknown.
        /// </summary>
        public Task<HttpOperationResponse<string>> GetCompanyNameByEmailDomainWithOperationResponseAsync(string emailDomain, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", "/employees/email_domain/" + Uri.EscapeDataString(emailDomain) + "/company_name", null, EmployeesCollection.DeserializeString, cancellationToken);
        }

        /// <summary>
        /// GET employees/{companyName}/email/{email}/deviceId/{uiDeviceId}/has_license.
        /// </summary>
        public Task<HttpOperationResponse<bool>> CheckIfEmployeeHasLicenseWithOperationResponseAsync(string companyName, string email, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, email) + "/deviceId/" + Uri.EscapeDataString(uiDeviceId) + "/has_license", null, EmployeesCollection.DeserializeBoolean, cancellationToken);
        }

        /// <summary>
        /// POST employees/{companyName}/email/{email}/forgot_password: the server mails a new
        /// password; false for an unknown e-mail.
        /// </summary>
        public Task<HttpOperationResponse<bool>> ForgotPasswordWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("POST", Prefix(companyName, email) + "/forgot_password", null, EmployeesCollection.DeserializeBoolean, cancellationToken);
        }

        /// <summary>
        /// POST employees/{companyName}/email/{email}/register: the server stores the employee and
        /// mails a password; false when the e-mail is already registered.
        /// </summary>
        public Task<HttpOperationResponse<bool>> RegisterNewUserWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("POST", Prefix(companyName, email) + "/register", null, EmployeesCollection.DeserializeBoolean, cancellationToken);
        }

        /// <summary>
        /// PUT employees/{companyName}/email/{email}/deviceId/{deviceId}/password, body
        /// {"oldPassword": ..., "newPassword": ...}: false when the old password is wrong.
        /// </summary>
        public Task<HttpOperationResponse<bool>> UpdateOldPasswordWithOperationResponseAsync(string companyName, string email, string oldPassword, string newPassword, string deviceId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("PUT", Prefix(companyName, email) + "/deviceId/" + Uri.EscapeDataString(deviceId) + "/password", new JObject { ["oldPassword"] = oldPassword, ["newPassword"] = newPassword }, EmployeesCollection.DeserializeBoolean, cancellationToken);
        }

        /// <summary>
        /// GET employees/{companyName}/email/{email}/change_password: whether the password must
        /// be changed.
        /// </summary>
        public Task<HttpOperationResponse<bool>> GetChangePasswordWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, email) + "/change_password", null, EmployeesCollection.DeserializeBoolean, cancellationToken);
        }

        /// <summary>
        /// GET employees/{companyName}/email/{email}/change_password_manager:
        /// {"ChangePassword": ..., "Manager": ...}.
        /// </summary>
        public Task<HttpOperationResponse<ChangePassword_Manager>> GetChangePasswordManagerWithOperationResponseAsync(string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync("GET", Prefix(companyName, email) + "/change_password_manager", null, EmployeesCollection.DeserializeChangePassword_Manager, cancellationToken);
        }

        /// <summary>
        /// "/employees/{companyName}/email/{email}", each value escaped.
        /// </summary>
        private static string Prefix(string companyName, string email)
        {
            return "/employees/" + Uri.EscapeDataString(companyName) + "/email/" + Uri.EscapeDataString(email);
        }

        /// <summary>
        /// Sends one request through the client (DotNetQuickStart.SendAsync).
        /// </summary>
        private Task<HttpOperationResponse<T>> SendAsync<T>(string method, string path, JObject body, Func<JToken, T> deserialize, CancellationToken cancellationToken, [CallerMemberName] string operation = "")
        {
            return Client.SendAsync(this, method, path, body, deserialize, cancellationToken, operation);
        }
    }
}
