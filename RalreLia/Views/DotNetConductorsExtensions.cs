using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalreLia.Models;

namespace RalreLia.Views
{
    /// <summary>
    /// Extension methods for DotNetConductors.
    /// </summary>
    public static class DotNetConductorsExtensions
    {
            /// <summary>
            /// Returns all conductors for the specified device
            /// </summary>
            /// <remarks>
            /// This is for getting the conductors
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='companyName'>
            /// Company description
            /// </param>
            /// <param name='uiDeviceId'>
            /// The current device id
            /// </param>
            public static IList<Conductor> GetConductors(this IConductors operations, string companyName, string uiDeviceId)
            {
                // Runs the async call on the thread pool and blocks for its result, so the awaited
                // continuations do not need the caller's synchronization context; calling this
                // from the UI thread still freezes it until the request ends.
                return Task.Factory.StartNew(s => ((IConductors)s).GetConductorsAsync(companyName, uiDeviceId), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns all conductors for the specified device
            /// </summary>
            /// <remarks>
            /// This is for getting the conductors
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='companyName'>
            /// Company description
            /// </param>
            /// <param name='uiDeviceId'>
            /// The current device id
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<Conductor>> GetConductorsAsync(this IConductors operations, string companyName, string uiDeviceId, CancellationToken cancellationToken = default(CancellationToken))
            {
                // Only the body is returned; it is null when the status was anything but 200,
                // because the operation sets Body only on 200.
                var _result = await operations.GetConductorsWithOperationResponseAsync(companyName, uiDeviceId, cancellationToken).ConfigureAwait(false);
                // Callers cannot tell a failed request from an empty list except by this null.
                return _result.Body;
            }

    }
}
