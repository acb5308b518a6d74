/*
 * Wraps HTTP calls to a remote print-job store, where each job's data, metadata or preview is
 * addressed by tenant, job GUID and type string through BuildUri. Retrieve, Upload, RetrieveSize
 * and Delete share that per-job URI, while IsAvailable and the two id queries build their own
 * paths on the same configured base. Non-success status codes come back as null or false rather
 * than as exceptions, and the injected HttpClient is shared by every call and never disposed here.
 */
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using WelsaRio.Api.PrintJobStorage.Models;

namespace Spooler.JobReception.Store.Cloud;

public class RemoteJobStoreClient
{
    /// <summary>
    /// Path segment values passed as dataType; each one names a stored part of a job.
    /// </summary>
    public const string PrintJobDataType = "data";
    public const string PrintJobMetadataType = "metadata";
    public const string PrintJobPreviewType = "preview";

    private readonly HttpClient httpClient;
    private readonly RemoteJobStoreOptions remoteJobStoreOptions;

    public RemoteJobStoreClient(HttpClient httpClient, IOptions<RemoteJobStoreOptions> remoteJobStoreOptions)
    {
        this.remoteJobStoreOptions = remoteJobStoreOptions.Value;
        this.httpClient = httpClient;
    }


    public Task<Stream> Retrieve(string tenantId, Guid jobGuid, string dataType, CancellationToken cancellationToken)
    {
        return Retrieve(tenantId, jobGuid, dataType, null, cancellationToken);
    }

    public virtual async Task<Stream> Retrieve(string tenantId, Guid jobGuid, string dataType, long? length, CancellationToken cancellationToken)
    {
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather than
        // buffered; a length of 1024 becomes the query length=1024.
        var response = await httpClient.GetAsync(BuildUri(tenantId, jobGuid, dataType, length?.ToString()), HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            // The response is left undisposed because the returned stream reads from it, so the
            // caller owns and must dispose the stream.
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        // On any non-success status the response is released and null is returned instead of
        // throwing.
        response.Dispose();
        return null;
    }

    public virtual async Task<bool> Upload(string tenantId, Guid jobGuid, string dataType, bool syncToRemote, Stream data, CancellationToken cancellationToken)
    {
        // syncToRemote is sent as the bool's text, True or False, in the syncToRemote query
        // parameter.
        using var response = await httpClient.PutAsync(BuildUri(tenantId, jobGuid, dataType, null, syncToRemote.ToString()), new StreamContent(data), cancellationToken);
        return response.IsSuccessStatusCode;
    }

    public virtual async Task<long?> RetrieveSize(string tenantId, Guid jobGuid, string dataType, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage
        {
            RequestUri = BuildUri(tenantId, jobGuid, dataType),
            Method = HttpMethod.Head
        };

        using var response = await httpClient.SendAsync(request, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            // Takes the first Content-Length value from the HEAD response; a value that does not
            // parse as a long yields null, as does a non-success status.
            if (!long.TryParse(response.Content.Headers.GetValues("Content-Length").First(), out var actualLength))
            {
                return null;
            }
            return actualLength;
        }

        return null;
    }

    /// <summary>
    /// Checks whether remote job store is ready to interact with API
    /// </summary>
    public virtual async Task<bool> IsAvailable(CancellationToken cancellationToken)
    {
        using var response = await httpClient.GetAsync(new Uri(remoteJobStoreOptions.Uri + "health/readiness"), cancellationToken);

        return response.IsSuccessStatusCode;
    }

    public virtual async Task<IEnumerable<Guid>> RetrieveAllIds(string tenantId, CancellationToken cancellationToken)
    {
        using var response = await httpClient.GetAsync(new Uri($"{remoteJobStoreOptions.Uri}tenants/{tenantId}/print-jobs/ids"), cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            return JsonConvert.DeserializeObject<List<Guid>>(await response.Content.ReadAsStringAsync(cancellationToken));
        }

        return null;
    }

    public virtual async Task<IEnumerable<Guid>> RetrieveFilteredIds(string tenantId, IEnumerable<Guid> requestedJobIds, CancellationToken cancellationToken)
    {
        var jobIdsFilter = new JobIdsFilter(requestedJobIds);
        // The requested ids are wrapped in a JobIdsFilter and posted as a UTF-8 JSON body to the
        // same ids path that RetrieveAllIds reads with GET.
        var content = new StringContent(JsonConvert.SerializeObject(jobIdsFilter), Encoding.UTF8, "application/json");

        using var response = await httpClient.PostAsync(new Uri($"{remoteJobStoreOptions.Uri}tenants/{tenantId}/print-jobs/ids"), content, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            return JsonConvert.DeserializeObject<List<Guid>>(await response.Content.ReadAsStringAsync(cancellationToken));
        }

        return null;
    }

    public virtual async Task<bool> Delete(string tenantId, Guid jobGuid, string dataType, CancellationToken cancellationToken)
    {
        using var response = await httpClient.DeleteAsync(BuildUri(tenantId, jobGuid, dataType), cancellationToken);
        return response.IsSuccessStatusCode;
    }

    private Uri BuildUri(string tenantId, Guid jobGuid, string dataType, string length = null, string syncToRemote = null)
    {
        // The path is appended to the text of the configured base Uri, so the base needs a
        // trailing slash for tenants to form its own segment.
        var uri = new Uri($"{remoteJobStoreOptions.Uri}tenants/{tenantId}/print-jobs/{jobGuid}/{dataType}");

        if (!string.IsNullOrEmpty(length))
        {
            // Optional parameters are added only when non-empty, and AddQueryString picks ? or &
            // so both can be combined.
            uri = new Uri(QueryHelpers.AddQueryString(uri.ToString(), "length", length));
        }

        if (!string.IsNullOrEmpty(syncToRemote))
        {
            uri = new Uri(QueryHelpers.AddQueryString(uri.ToString(), "syncToRemote", syncToRemote));
        }

        return uri;
    }
}
