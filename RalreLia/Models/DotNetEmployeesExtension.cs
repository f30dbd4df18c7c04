namespace RalreLia.Models
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for IEmployees.
    /// </summary>
    public static class DotNetEmployeesExtension
    {
            /// <summary>
            /// Returns the employee id, -1 when the e-mail is not registered.
            /// </summary>
            public static int GetEmployeeId(this IEmployees operations, string companyName, string email)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).GetEmployeeIdAsync(companyName, email), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the employee id, -1 when the e-mail is not registered.
            /// </summary>
            public static async Task<int> GetEmployeeIdAsync(this IEmployees operations, string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetEmployeeIdWithOperationResponseAsync(companyName, email, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns whether the password is the employee's.
            /// </summary>
            public static bool CheckPassword(this IEmployees operations, string companyName, string email, string password)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).CheckPasswordAsync(companyName, email, password), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns whether the password is the employee's.
            /// </summary>
            public static async Task<bool> CheckPasswordAsync(this IEmployees operations, string companyName, string email, string password, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.CheckPasswordWithOperationResponseAsync(companyName, email, password, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the name of the company owning the e-mail domain, "" when none does.
            /// </summary>
            public static string GetCompanyNameFromDomain(this IEmployees operations, string emailDomain)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).GetCompanyNameFromDomainAsync(emailDomain), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the name of the company owning the e-mail domain, "" when none does.
            /// </summary>
            public static async Task<string> GetCompanyNameFromDomainAsync(this IEmployees operations, string emailDomain, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetCompanyNameByEmailDomainWithOperationResponseAsync(emailDomain, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns whether the employee holds a licence on this device.
            /// </summary>
            public static bool CheckIfEmployeeHasLicense(this IEmployees operations, string companyName, string email, string uiDeviceId)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).CheckIfEmployeeHasLicenseAsync(companyName, email, uiDeviceId), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns whether the employee holds a licence on this device.
            /// </summary>
            public static async Task<bool> CheckIfEmployeeHasLicenseAsync(this IEmployees operations, string companyName, string email, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.CheckIfEmployeeHasLicenseWithOperationResponseAsync(companyName, email, uiDeviceId, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Asks the service to mail a new password; false for an unknown e-mail.
            /// </summary>
            public static bool ForgotPassword(this IEmployees operations, string companyName, string email)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).ForgotPasswordAsync(companyName, email), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Asks the service to mail a new password; false for an unknown e-mail.
            /// </summary>
            public static async Task<bool> ForgotPasswordAsync(this IEmployees operations, string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.ForgotPasswordWithOperationResponseAsync(companyName, email, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Registers the e-mail; the service mails its password.
            /// </summary>
            public static bool RegisterNewUser(this IEmployees operations, string companyName, string email)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).RegisterNewUserAsync(companyName, email), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Registers the e-mail; the service mails its password.
            /// </summary>
            public static async Task<bool> RegisterNewUserAsync(this IEmployees operations, string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.RegisterNewUserWithOperationResponseAsync(companyName, email, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Replaces the password; false when the old one is wrong.
            /// </summary>
            public static bool UpdateOldPassword(this IEmployees operations, string companyName, string email, string oldPassword, string newPassword, string deviceId)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).UpdateOldPasswordAsync(companyName, email, oldPassword, newPassword, deviceId), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Replaces the password; false when the old one is wrong.
            /// </summary>
            public static async Task<bool> UpdateOldPasswordAsync(this IEmployees operations, string companyName, string email, string oldPassword, string newPassword, string deviceId, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.UpdateOldPasswordWithOperationResponseAsync(companyName, email, oldPassword, newPassword, deviceId, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns whether the employee must change the password.
            /// </summary>
            public static bool GetChangePassword(this IEmployees operations, string companyName, string email)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).GetChangePasswordAsync(companyName, email), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns whether the employee must change the password.
            /// </summary>
            public static async Task<bool> GetChangePasswordAsync(this IEmployees operations, string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetChangePasswordWithOperationResponseAsync(companyName, email, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the change-password and manager flags.
            /// </summary>
            public static ChangePassword_Manager GetChangePassword_Manager(this IEmployees operations, string companyName, string email)
            {
                return Task.Factory.StartNew(s => ((IEmployees)s).GetChangePassword_ManagerAsync(companyName, email), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the change-password and manager flags.
            /// </summary>
            public static async Task<ChangePassword_Manager> GetChangePassword_ManagerAsync(this IEmployees operations, string companyName, string email, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetChangePasswordManagerWithOperationResponseAsync(companyName, email, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }
    }
}
