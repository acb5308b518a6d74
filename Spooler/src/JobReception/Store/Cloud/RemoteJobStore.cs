/*
 * Stores print jobs in a remote service as three separate objects per job GUID: metadata, data and
 * preview. Each kind is addressed by a type constant of RemoteJobStoreClient. Every remote
 * operation first asks the cloud token manager for the tenant id, then calls the client with it.
 * Failures are logged and folded into false or null instead of being thrown. Delete runs the three
 * per-kind deletes at once and combines their results.
 */
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Spooler.Domain;
using Spooler.Options;
using IFileSystem = System.IO.Abstractions.IFileSystem;

namespace Spooler.JobReception.Store.Cloud;

public class RemoteJobStore : IJobStore
{
    /// <summary>
    /// Queried for the tenant id at the start of each remote operation; nothing here caches it, so
    /// each call pays for that lookup.
    /// </summary>
    private readonly ICloudTokenManager<PrintJobStorageAccountOptions> cloudTokenManager;
    /// <summary>
    /// Used only by SaveJobPreview, which reads the preview from a local path rather than from a
    /// stream passed in.
    /// </summary>
    private readonly IFileSystem fileSystem;
    private readonly ILogger<RemoteJobStore> logger;
    private readonly RemoteJobStoreClient remoteJobStoreClient;
    private readonly JsonSerializer serializer;
    /// <summary>
    /// CurrentValue is read at each upload, so a change to EnableFarRoaming affects the next upload
    /// without rebuilding this store.
    /// </summary>
    private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

    public RemoteJobStore(
        RemoteJobStoreClient remoteJobStoreClient,
        IFileSystem fileSystem,
        ICloudTokenManager<PrintJobStorageAccountOptions> cloudTokenManager,
        IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
        ILogger<RemoteJobStore> logger)
    {
        this.remoteJobStoreClient = remoteJobStoreClient;
        this.fileSystem = fileSystem;
        this.cloudTokenManager = cloudTokenManager;
        this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        this.logger = logger;

        // TypeNameHandling.All writes type names into the JSON and needs them back when reading.
        // Using JobStore's binder means metadata here carries the same type naming as JobStore
        // uses.
        serializer = new JsonSerializer
        {
            TypeNameHandling = TypeNameHandling.All,
            SerializationBinder = new JobStore.JobInfoSerializationBinder(),
        };
        // Enums are written as their names, not their numeric values.
        serializer.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
    }

    public async Task<bool> JobInfoExists(Guid jobGuid, CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            // A size with a value counts as present. Because errors are caught and turned into
            // false, an unreachable store looks the same as a missing object.
            var size = await remoteJobStoreClient.RetrieveSize(tenantId, jobGuid, RemoteJobStoreClient.PrintJobMetadataType, cancellationToken);
            return size.HasValue;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "There was an error when checking if job metadata exists in remote job store");
            return false;
        }
    }

    public async Task<bool> JobDataExists(Guid jobGuid, CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            var size = await remoteJobStoreClient.RetrieveSize(tenantId, jobGuid, RemoteJobStoreClient.PrintJobDataType, cancellationToken);
            return size.HasValue;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "There was an error when checking if job data exists in remote job store");
            return false;
        }
    }

    /// <summary>
    /// Serialization happens before the try block, so an exception from Serialize reaches the
    /// caller instead of becoming false.
    /// </summary>
    public async Task<bool> SaveJobInfo(JobInfo jobInfo, CancellationToken cancellationToken)
    {
        await using var stream = new MemoryStream();
        await using var writer = new StreamWriter(stream);
        using var jsonWriter = new JsonTextWriter(writer);
        serializer.Serialize(jsonWriter, jobInfo);
        // Flushing the JSON writer pushes the buffered text through the StreamWriter into the
        // memory stream. Without it the upload could send a partial or empty body.
        await jsonWriter.FlushAsync();
        // Rewinds to the start; after writing, the position sits at the end, and reading from
        // there would give zero bytes.
        stream.Seek(0, SeekOrigin.Begin);

        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            // The three using declarations release jsonWriter, then writer, then stream only when
            // the method returns, so the stream stays open for the whole upload.
            return await remoteJobStoreClient.Upload(
                tenantId,
                jobInfo.Id,
                RemoteJobStoreClient.PrintJobMetadataType,
                spoolerOptionsMonitor.CurrentValue.EnableFarRoaming,
                stream,
                cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "There was an error when uploading print job metadata to remote job store");
            return false;
        }
    }

    public async Task<JobInfo> GetJobInfo(Guid jobGuid, CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            await using var stream = await remoteJobStoreClient.Retrieve(
                tenantId,
                jobGuid,
                RemoteJobStoreClient.PrintJobMetadataType,
                cancellationToken);
            // A null stream means no metadata object was returned; default for JobInfo is null,
            // the same result an error gives.
            if (stream == null)
            {
                return default;
            }

            using var reader = new StreamReader(stream);
            using var jsonReader = new JsonTextReader(reader);

            // Reads straight from the response stream; the await using on stream disposes it after
            // deserializing.
            return serializer.Deserialize<JobInfo>(jsonReader);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "There was an error when getting print job metadata from remote job store");
            return default;
        }
    }

    public async Task<IEnumerable<Guid>> GetAllJobIds(CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);

            // On success this returns whatever the client gives. On failure it returns null, so
            // callers must handle null separately from an empty sequence.
            return await remoteJobStoreClient.RetrieveAllIds(tenantId, cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "There was an error when getting all job ids from remote job store");
            return null;
        }
    }

    public async Task<IEnumerable<Guid>> GetFilteredJobIds(IEnumerable<Guid> requestedJobIds, CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);

            // Sends the requested ids to the client along with the tenant id; on failure the
            // result is null, as in GetAllJobIds.
            return await remoteJobStoreClient.RetrieveFilteredIds(tenantId, requestedJobIds, cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "There was an error when getting all job ids from remote job store");
            return null;
        }
    }

    public async Task<bool> SaveJobData(Guid jobGuid, Stream jobData, CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);

            // The caller's stream is passed on as given and not disposed here; its position is not
            // reset first.
            return await remoteJobStoreClient.Upload(
                tenantId,
                jobGuid,
                RemoteJobStoreClient.PrintJobDataType,
                spoolerOptionsMonitor.CurrentValue.EnableFarRoaming,
                jobData,
                cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "There was an error saving job data to remote job store");
            return false;
        }
    }

    public async Task<Stream> GetJobData(Guid jobGuid, CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);

            // The returned stream is not disposed here; the caller owns it and must dispose it.
            return await remoteJobStoreClient.Retrieve(
                tenantId,
                jobGuid,
                RemoteJobStoreClient.PrintJobDataType,
                cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "There was an error getting job data from remote job store");
            return null;
        }
    }

    public async Task<bool> SaveJobPreview(Guid jobGuid, string jobPreviewPath, CancellationToken cancellationToken)
    {
        // When no file exists at jobPreviewPath, nothing is uploaded and the result is false.
        if (!fileSystem.File.Exists(jobPreviewPath))
        {
            logger.LogDebug("The preview already exists at the destination, skipping copying");
            return false;
        }

        try
        {
            // The file is opened before the tenant lookup and disposed when the method returns,
            // after the upload has finished.
            await using var jobPreviewStream = fileSystem.File.OpenRead(jobPreviewPath);
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);

            return await remoteJobStoreClient.Upload(
                tenantId,
                jobGuid,
                RemoteJobStoreClient.PrintJobPreviewType,
                spoolerOptionsMonitor.CurrentValue.EnableFarRoaming,
                jobPreviewStream,
                cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "There was an error saving job preview to remote job store");
            return false;
        }
    }

    public async Task<Stream> GetJobPreview(Guid jobGuid, CancellationToken cancellationToken)
    {
        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            return await remoteJobStoreClient.Retrieve(
                tenantId,
                jobGuid,
                RemoteJobStoreClient.PrintJobPreviewType,
                cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "There was an error getting job preview from remote job store");
            return null;
        }
    }

    public async Task<bool> Delete(Guid jobGuid, CancellationToken cancellationToken)
    {
        // Creating the list starts all three deletes at once, so they overlap instead of running
        // one after another.
        var deleteTasks = new List<Task<bool>>
        {
            DeleteJobPreview(jobGuid, cancellationToken),
            DeleteJobInfo(jobGuid, cancellationToken),
            DeleteJobData(jobGuid, cancellationToken),
        };

        // Each delete method catches its own exceptions, so WhenAll gets three booleans and does
        // not throw for a remote failure. One failed delete does not stop the other two.
        var results = await Task.WhenAll(deleteTasks);
        // True only when all three succeed. For example, results of true, false, true give false,
        // even though the preview and the data were deleted.
        return results.All(r => r);
    }

    public async Task<bool> DeleteJobPreview(Guid jobGuid, CancellationToken cancellationToken)
    {
        logger.LogInformation("Deleting print job preview for job with ID {JobGuid}", jobGuid);

        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            return await remoteJobStoreClient.Delete(tenantId, jobGuid, RemoteJobStoreClient.PrintJobPreviewType, cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Print job preview for job with GUID {JobGuid} could not be deleted", jobGuid);
            return false;
        }
    }

    public async Task<bool> DeleteJobInfo(Guid jobGuid, CancellationToken cancellationToken)
    {
        logger.LogInformation("Deleting print job info for job with GUID {JobGuid}", jobGuid);

        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            return await remoteJobStoreClient.Delete(tenantId, jobGuid, RemoteJobStoreClient.PrintJobMetadataType, cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Print job info for job with GUID {JobGuid} could not be deleted", jobGuid);
            return false;
        }
    }

    public async Task<bool> DeleteJobData(Guid jobGuid, CancellationToken cancellationToken)
    {
        logger.LogInformation("Deleting print job data for job with GUID {JobGuid}", jobGuid);

        try
        {
            var tenantId = await cloudTokenManager.GetTenantId(cancellationToken);
            return await remoteJobStoreClient.Delete(tenantId, jobGuid, RemoteJobStoreClient.PrintJobDataType, cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Print job data for job with GUID {JobGuid} could not be deleted", jobGuid);
            return false;
        }
    }

    public async Task<bool> IsAvailable(CancellationToken cancellationToken)
    {
        try
        {
            // Does not fetch the tenant id, unlike the job operations; any exception from the
            // client is logged and reported as unavailable.
            return await remoteJobStoreClient.IsAvailable(cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "There was an error when checking if remote job store is available");
            return false;
        }
    }
}
