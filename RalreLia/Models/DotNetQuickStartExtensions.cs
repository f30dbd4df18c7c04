namespace RalreLia.Models
{
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for DotNetQuickStart.
    /// </summary>
    public static class DotNetQuickStartExtensions
    {
            /// <summary>
            /// Gets the details of a specific Conductor
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// Required.
            /// </param>
            public static object GetConductorById(this IDotNetQuickStart operations, int id)
            {
                // The async call is started on the thread pool and then waited on, so the blocking
                // wait never holds the caller's synchronisation context that the call would need
                // to resume; exceptions come out unwrapped through GetAwaiter().GetResult().
                return Task.Factory.StartNew(s => ((IDotNetQuickStart)s).GetConductorByIdAsync(id), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets the details of a specific Conductor
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// Required.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<object> GetConductorByIdAsync(this IDotNetQuickStart operations, int id, CancellationToken cancellationToken = default(CancellationToken))
            {
                // Only the body is returned: null for statuses other than 200 and 404, and the
                // response headers and status code are dropped.
                return (await operations.GetConductorByIdWithOperationResponseAsync(id, cancellationToken).ConfigureAwait(false)).Body;
            }
    }
}
