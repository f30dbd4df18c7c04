namespace RalreLia.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net.Http;
    using RalreLia.Helpers;

    using Newtonsoft.Json.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for ISagTension.
    /// </summary>
    public static class DotNetSagTensionExtensions
    {
            /// <summary>
            /// Gets all the Sag_Tension settings saved for a given Company,
            /// Device,
            /// and Conductor
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='companyName'>
            /// Required.
            /// </param>
            /// <param name='uiDeviceId'>
            /// Required.
            /// </param>
            /// <param name='conductorReference'>
            /// Required.
            /// </param>
            public static IList<Sag_Tension> GetSagTensionByConductorId(this ISagTension operations, string companyName, string uiDeviceId, int conductorReference)
            {
                // Runs the async call on the thread pool and waits for it, so calling this from
                // the UI thread does not deadlock on the captured context; it still blocks that
                // thread until the response arrives.
                return Task.Factory.StartNew(s => ((ISagTension)s).GetSagTensionByConductorIdAsync(companyName, uiDeviceId, conductorReference), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets all the Sag_Tension settings saved for a given Company,
            /// Device,
            /// and Conductor
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='companyName'>
            /// Required.
            /// </param>
            /// <param name='uiDeviceId'>
            /// Required.
            /// </param>
            /// <param name='conductorReference'>
            /// Required.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<Sag_Tension>> GetSagTensionByConductorIdAsync(this ISagTension operations, string companyName, string uiDeviceId, int conductorReference, CancellationToken cancellationToken = default(CancellationToken))
            {
                // Returns only the deserialised list; callers see null for any non-200 status and
                // lose the status code, so use the WithOperationResponse method when the reason
                // for failure is needed.
                return (await operations.GetSagTensionByConductorIdWithOperationResponseAsync(companyName, uiDeviceId, conductorReference, cancellationToken).ConfigureAwait(false)).Body;
            }
    }
}
