/*
 * Gives ISagTensionRecord callers result-only forms of the record calls: uploading, having the
 * matches mailed, getting them back as KML, and the radius lookup. Each async method awaits the
 * matching WithOperationResponse call with ConfigureAwait(false) and returns its Body. Only
 * StoreRecords also has a blocking form, which runs the async upload on the thread pool and waits
 * for it. The query wrappers always pass notes on, so a caller who wants no notes filter passes
 * "not_given" itself.
 */
namespace RalreLia.Models
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for ISagTensionRecord.
    /// </summary>
    public static class DotNetSagTensionRecordExtension
    {
            /// <summary>
            /// Uploads records in the transport form of SagTensionRecord.ConvertToSettingsString.
            /// </summary>
            public static BooleanMessage StoreRecords(this ISagTensionRecord operations, string companyName, string uiDeviceId, string records, int recordCount)
            {
                // Running the upload on TaskScheduler.Default and waiting through
                // GetAwaiter().GetResult() avoids deadlocking a UI thread and rethrows the first
                // exception unwrapped; the upload cannot be cancelled from here.
                return Task.Factory.StartNew(s => ((ISagTensionRecord)s).StoreRecordsAsync(companyName, uiDeviceId, records, recordCount), operations, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Uploads records in the transport form of SagTensionRecord.ConvertToSettingsString.
            /// </summary>
            public static async Task<BooleanMessage> StoreRecordsAsync(this ISagTensionRecord operations, string companyName, string uiDeviceId, string records, int recordCount, CancellationToken cancellationToken = default(CancellationToken))
            {
                // recordCount is sent as given beside the records string; nothing on this side
                // checks it against the number of records in that string.
                var _result = await operations.StoreRecordsWithOperationResponseAsync(companyName, uiDeviceId, records, recordCount, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Asks the service to mail the matching records to email.
            /// </summary>
            public static async Task<BooleanMessage> QueryRecordsAsync(this ISagTensionRecord operations, string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes, CancellationToken cancellationToken = default(CancellationToken))
            {
                // Only Success and Message come back here; the records themselves are sent to the
                // mailbox of email, not returned.
                var _result = await operations.QueryRecordsWithOperationResponseAsync(companyName, uiDeviceId, email, dateFrom, dateTo, latitude, longitude, radius, searchEmail, toleranceException, notes, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the matching records as KML in Message, or a "no records" notice.
            /// </summary>
            public static async Task<BooleanMessage> QueryRecordsReturnStringAsync(this ISagTensionRecord operations, string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes, CancellationToken cancellationToken = default(CancellationToken))
            {
                // On a match, Message carries the whole KML text. An empty search gives a "no
                // records" notice in its place, so callers must read that text to tell the two
                // apart.
                var _result = await operations.QueryRecordsReturnStringWithOperationResponseAsync(companyName, uiDeviceId, email, dateFrom, dateTo, latitude, longitude, radius, searchEmail, toleranceException, notes, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }

            /// <summary>
            /// Returns the records within radius miles of the point.
            /// </summary>
            public static async Task<List<SagTensionRecord>> FindRecordsByDistanceAsync(this ISagTensionRecord operations, string companyName, string uiDeviceId, double latitude, double longitude, double radius, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The deserializer given in DotNetSagTensionRecord maps a null document to an
                // empty list, so that case yields no records rather than a null Body.
                var _result = await operations.FindRecordsByDistanceWithOperationResponseAsync(companyName, uiDeviceId, latitude, longitude, radius, cancellationToken).ConfigureAwait(false);
                return _result.Body;
            }
    }
}
