namespace RalreLia.Models
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for IErrorMessages.
    /// </summary>
    public static class DotNetErrorMessagesExtension
    {
            /// <summary>
            /// Reports an error; callers name the caller before the line number, which may be
            /// left out.
            /// </summary>
            public static bool SendErrorMessage(this IErrorMessages operations, string companyName, string email, string message, string stackTrace, string version, string caller, int lineNumber = 0)
            {
                return Task.Factory.StartNew(s => ((IErrorMessages)s).SendErrorMessageAsync(companyName, email, message, stackTrace, version, caller, lineNumber), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Reports an error; true once the service has stored it.
            /// </summary>
            public static async Task<bool> SendErrorMessageAsync(this IErrorMessages operations, string companyName, string email, string message, string stackTrace, string version, string caller, int lineNumber = 0, CancellationToken cancellationToken = default(CancellationToken))
            {
                var _result = await operations.SendErrorMessageWithOperationResponseAsync(companyName, email, message, stackTrace, version, lineNumber, caller, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }
    }
}
