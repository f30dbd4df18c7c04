/*
 * Wraps the ILicenses calls that check a device's licence out and back in, giving callers either
 * an awaitable result or a blocking one. Each async method awaits the matching
 * WithOperationResponse call with ConfigureAwait(false) and returns only its Body, dropping the
 * status code and headers. Each blocking method starts that async method on the default task
 * scheduler and waits for it.
 */
namespace RalreLia.Models
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for ILicenses.
    /// </summary>
    public static class DotNetLicensesExtension
    {
            /// <summary>
            /// Asks for a licence for this device.
            /// </summary>
            public static LicenseRequest CheckOutLicense(this ILicenses operations, string companyName, string email, string uiDeviceId, string deviceName, string deviceType, string os)
            {
                // StartNew on TaskScheduler.Default plus Unwrap runs the async call on a
                // thread-pool thread, so blocking here cannot deadlock a UI thread whose context
                // the await would need. GetAwaiter().GetResult() rethrows the original exception
                // rather than an AggregateException, and no cancellation is possible through this
                // overload.
                return Task.Factory.StartNew(s => ((ILicenses)s).CheckOutLicenseAsync(companyName, email, uiDeviceId, deviceName, deviceType, os), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Asks for a licence for this device.
            /// </summary>
            public static async Task<LicenseRequest> CheckOutLicenseAsync(this ILicenses operations, string companyName, string email, string uiDeviceId, string deviceName, string deviceType, string os, CancellationToken cancellationToken = default(CancellationToken))
            {
                // Body is the deserialized LicenseRequest; the rest of the HTTP response is
                // discarded.
                var _result = await operations.CheckOutLicenseWithOperationResponseAsync(companyName, email, uiDeviceId, deviceName, deviceType, os, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Gives this device's licence back.
            /// </summary>
            public static LicenseRequest CheckInLicense(this ILicenses operations, string companyName, string uiDeviceId)
            {
                // Same thread-pool hop and blocking wait as CheckOutLicense, with no cancellation.
                return Task.Factory.StartNew(s => ((ILicenses)s).CheckInLicenseAsync(companyName, uiDeviceId), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gives this device's licence back.
            /// </summary>
            public static async Task<LicenseRequest> CheckInLicenseAsync(this ILicenses operations, string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
            {
                // Check-in sends no body, so only the company and device id identify the licence.
                var _result = await operations.CheckInLicenseWithOperationResponseAsync(companyName, uiDeviceId, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }
    }
}
