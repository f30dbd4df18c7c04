/*
 * Declares asynchronous operations for querying, storing and distance-searching sag tension
 * records, each scoped by a company name and a device id. Every call returns a Microsoft.Rest
 * HttpOperationResponse, which pairs the raw HTTP request and response with a typed body: a
 * BooleanMessage for four calls, a SagTensionRecord list for the distance search.
 */
using Microsoft.Rest;
using RalreLia.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalreLia.Models
{
    /// <summary>
    /// SagTensionRecord operations.
    /// </summary>
    public interface ISagTensionRecord
    {
        Task<HttpOperationResponse<BooleanMessage>> QueryRecordsWithOperationResponseAsync(string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Matches the overload above plus a notes argument, so callers without notes bind to the
        /// shorter signature.
        /// </summary>
        Task<HttpOperationResponse<BooleanMessage>> QueryRecordsWithOperationResponseAsync(string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Has the same parameters and return type as the notes overload, so only the method name
        /// tells the two apart.
        /// </summary>
        Task<HttpOperationResponse<BooleanMessage>> QueryRecordsReturnStringWithOperationResponseAsync(string companyName, string uiDeviceId, string email, string dateFrom, string dateTo, double latitude, double longitude, double radius, string searchEmail, bool toleranceException, string notes, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The records arrive as one string, with their count passed separately in recordCount.
        /// </summary>
        Task<HttpOperationResponse<BooleanMessage>> StoreRecordsWithOperationResponseAsync(string companyName, string uiDeviceId, string records, int recordCount, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpOperationResponse<List<SagTensionRecord>>> FindRecordsByDistanceWithOperationResponseAsync(string companyName, string uiDeviceId, double latitude, double longitude, double radius, CancellationToken cancellationToken = default(CancellationToken));
    }
}
