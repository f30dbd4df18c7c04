namespace RalreLia.Models
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for IConfigTable.
    /// </summary>
    public static class DotNetConfigTableExtension
    {
            /// <summary>
            /// Returns the hash of the company's conductor table; null unless the status was 200.
            /// </summary>
            public static string GetConductorHashByte(this IConfigTable operations, string companyName, string uiDeviceId, string version)
            {
                return Task.Factory.StartNew(s => ((IConfigTable)s).GetConductorHashByteAsync(companyName, uiDeviceId, version), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the hash of the company's conductor table; null unless the status was 200.
            /// </summary>
            public static async Task<string> GetConductorHashByteAsync(this IConfigTable operations, string companyName, string uiDeviceId, string version, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetConductorHashByteWithOperationResponseAsync(companyName, uiDeviceId, version, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the hash of the company's conductor table, telling the service where the device is.
            /// </summary>
            public static string GetConductorHashByte(this IConfigTable operations, string companyName, string uiDeviceId, string version, double latitude, double longitude)
            {
                return Task.Factory.StartNew(s => ((IConfigTable)s).GetConductorHashByteAsync(companyName, uiDeviceId, version, latitude, longitude), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the hash of the company's conductor table, telling the service where the device is.
            /// </summary>
            public static async Task<string> GetConductorHashByteAsync(this IConfigTable operations, string companyName, string uiDeviceId, string version, double latitude, double longitude, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetConductorHashByteWithOperationResponseAsync(companyName, uiDeviceId, version, latitude, longitude, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the hash of the company's sag-tension table.
            /// </summary>
            public static string GetSagTensionHashByte(this IConfigTable operations, string companyName, string uiDeviceId)
            {
                return Task.Factory.StartNew(s => ((IConfigTable)s).GetSagTensionHashByteAsync(companyName, uiDeviceId), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the hash of the company's sag-tension table.
            /// </summary>
            public static async Task<string> GetSagTensionHashByteAsync(this IConfigTable operations, string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetSagTensionHashByteWithOperationResponseAsync(companyName, uiDeviceId, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the company's database units, e.g. "Feet|Pounds|Fahrenheit|Standard".
            /// </summary>
            public static string GetDatabaseUnits(this IConfigTable operations, string companyName, string uiDeviceId)
            {
                return Task.Factory.StartNew(s => ((IConfigTable)s).GetDatabaseUnitsAsync(companyName, uiDeviceId), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the company's database units, e.g. "Feet|Pounds|Fahrenheit|Standard".
            /// </summary>
            public static async Task<string> GetDatabaseUnitsAsync(this IConfigTable operations, string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetDatabaseUnitsWithOperationResponseAsync(companyName, uiDeviceId, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the company's tolerances.
            /// </summary>
            public static Tolerances GetTolerances(this IConfigTable operations, string companyName, string uiDeviceId)
            {
                return Task.Factory.StartNew(s => ((IConfigTable)s).GetTolerancesAsync(companyName, uiDeviceId), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns the company's tolerances.
            /// </summary>
            public static async Task<Tolerances> GetTolerancesAsync(this IConfigTable operations, string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.GetTolerancesWithOperationResponseAsync(companyName, uiDeviceId, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }
    }
}
