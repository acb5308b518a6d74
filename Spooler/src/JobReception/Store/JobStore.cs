/*
 * Keeps print jobs as files in one directory. Each file is named by the job's lower-case GUID,
 * with separate extensions for the raw job data, the JSON job info and a PNG preview. The
 * constructor resolves and creates the directory and finds the drive it lives on, which
 * IsAvailable later reads for free space. Save, get, exists and delete methods all build paths
 * through GetJobFileName, so the naming rule lives in one place. Job info is written with embedded
 * type names and read back through a binder that accepts only an allowed set of types. Previews
 * are copied through a temporary file and then moved into place.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Spooler.Domain;
using Spooler.Options;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Spooler.JobReception.Store
{
    internal partial class JobStore : IJobReceptionCache, IJobStore
    {
        private readonly IFileSystem         fileSystem;
        /// <summary>
        /// Drive holding the store, found in the constructor. It stays null when no drive root
        /// matches the path, and IsAvailable then reports false while disk monitoring is on.
        /// </summary>
        private readonly IDriveInfo          jobStoreDriveInfo;
        private readonly JobStoreOptions     jobStoreOptions;
        private readonly JsonSerializerSettings jsonSerializerSettings;
        private readonly ILogger<JobStore>   logger;
        /// <summary>
        /// Absolute store directory set once by CreatePath; every job file name is combined with
        /// it.
        /// </summary>
        private string path;


        public JobStore(IFileSystem fileSystem, IOptions<JobStoreOptions> jobStoreOptions, ILogger<JobStore> logger)
        {
            this.fileSystem = fileSystem;

            this.jobStoreOptions = jobStoreOptions.Value;
            this.logger          = logger;
            // CreatePath reads jobStoreOptions, so it must run after that field is assigned; it
            // also creates the directory when it is missing.
            CreatePath();

            // TypeNameHandling.All writes a $type entry for every object, and the same settings
            // are used for reading. The binder therefore decides which of those types may be
            // created on load. StringEnumConverter stores enum names instead of numbers.
            jsonSerializerSettings = new JsonSerializerSettings
            {
                Formatting         = Formatting.Indented,
                TypeNameHandling   = TypeNameHandling.All,
                SerializationBinder = new JobInfoSerializationBinder(),
                Converters         = { new StringEnumConverter() },
            };

            // The root comes from the full form of the configured path, e.g. a path on C: gives
            // C:\. It is matched by exact string against each drive's root directory name.
            string jobStoreRoot = fileSystem.Path.GetPathRoot(
                fileSystem.Path.GetFullPath(jobStoreOptions.Value.Path)
            );
            if (jobStoreRoot != null)
            {
                jobStoreDriveInfo = fileSystem.DriveInfo.GetDrives()
                    .FirstOrDefault(info => info.RootDirectory.FullName == jobStoreRoot);
            }
        }

        /// <summary>
        /// Opens the job data for reading; the caller owns the stream and must dispose it. Unlike
        /// GetJobPreview, failures such as a missing file are logged and rethrown.
        /// </summary>
        public Task<Stream> GetJobData(Guid jobGuid, CancellationToken cancellationToken)
        {
            try
            {
                return Task.FromResult(fileSystem.File.OpenRead(GetJobFileName(jobGuid, JobFileType.JobData)) as Stream);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not retrieve job data for job {JobGuid} from file.", jobGuid);
                throw;
            }
        }

        /// <summary>
        /// Removes the data file and then the preview. A missing file counts as already gone, not
        /// as a failure. It returns false at the first delete that throws, so a failed data delete
        /// leaves the preview untouched. The job info file is not touched here.
        /// </summary>
        public Task<bool> ClearJob(Guid jobGuid, CancellationToken cancellationToken)
        {
            string jobPath = GetJobFileName(jobGuid, JobFileType.JobData);
            if (!fileSystem.File.Exists(jobPath))
            {
                logger.LogTrace("Cannot delete job data for print job with GUID {JobGuid} because it does not exist", jobGuid);
            }
            else
            {
                try
                {
                    fileSystem.File.Delete(jobPath);
                }
                catch (Exception exception)
                {
                    logger.LogError(exception, "Could not delete job data for print job with GUID {JobGuid}", jobGuid);
                    return Task.FromResult(false);
                }
            }

            string previewPath = GetJobFileName(jobGuid, JobFileType.JobPreview);

            if (!fileSystem.File.Exists(previewPath))
            {
                logger.LogTrace("Cannot delete job preview for print job with GUID {JobGuid} because it does not exist", jobGuid);
                return Task.FromResult(true);
            }


            try
            {
                fileSystem.File.Delete(previewPath);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not delete job preview for print job with GUID {JobGuid}.", jobGuid);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Reads up to numberOfBytesToRead bytes from the start of the job data into pooled memory.
        /// The caller must dispose the returned owner to give the block back to the pool.
        /// </summary>
        public async Task<IMemoryOwner<byte>> GetJobHeader(Guid jobGuid, long numberOfBytesToRead, CancellationToken cancellationToken)
        {
            await using var jobData = await GetJobData(jobGuid, cancellationToken);

            // Caps the read at the file length, e.g. asking for 4096 bytes of a 1000-byte job
            // reads 1000. This value is later cast to int, so it must fit in an int.
            long maxBufferSize = Math.Min(numberOfBytesToRead, jobData.Length);

            // The pool may hand out a block longer than requested, so the returned Memory can
            // extend past the bytes actually read.
            var buffer = MemoryPool<byte>.Shared.Rent((int)maxBufferSize);
            
            var readMemory = buffer.Memory;
            int totalRead  = 0;
            
            // ReadAsync may return fewer bytes than asked, so the loop keeps filling from the last
            // offset until the target is reached or the stream ends with a zero read.
            while (totalRead < maxBufferSize)
            {
                int currentOffset = totalRead;
                int read          = await jobData.ReadAsync(readMemory.Slice(currentOffset, (int)maxBufferSize - currentOffset), cancellationToken);
                if (read == 0) break;
                totalRead = currentOffset + read;
            }

            return buffer;
        }

        /// <summary>
        /// Unlike GetJobImageDataPath, this checks that the file exists and throws
        /// FileNotFoundException otherwise.
        /// </summary>
        public string GetJobDataPath(Guid jobGuid)
        {
            string filePath = GetJobFileName(jobGuid, JobFileType.JobData);

            if (fileSystem.File.Exists(filePath) is false)
            {
                logger.LogError("Job data does not exist for for job {JobGuid} from file.", jobGuid);
                throw new FileNotFoundException($"Job data does not exist for for job {jobGuid}");
            }
            
            return filePath;
        }

        public string GetJobImageDataPath(Guid jobGuid)
        {
            // Returns the preview path without checking that the file exists.
            return GetJobFileName(jobGuid, JobFileType.JobPreview);
        }

        /// <summary>
        /// Creates or overwrites the data file and returns its length in bytes, or -1 on any
        /// failure; the public SaveJobData turns that into a bool.
        /// </summary>
        async Task<long> IJobReceptionCache.SaveJobData(Guid jobGuid, Stream jobData, CancellationToken cancellationToken)
        {
            try
            {
                await using FileSystemStream fileStream = fileSystem.File.Create(GetJobFileName(jobGuid, JobFileType.JobData));
                await jobData.CopyToAsync(fileStream, cancellationToken);
                // Length is read after the copy while the stream is still open, so it equals the
                // number of bytes written.
                return fileStream.Length;
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not copy job data stream for job {JobGuid} to file.", jobGuid);
                return -1;
            }
        }

        /// <summary>
        /// Extension for each file kind. GetJobFileName indexes this dictionary directly, so every
        /// JobFileType member needs an entry here.
        /// </summary>
        private static readonly Dictionary<JobFileType, string> fileExtensions = new Dictionary<JobFileType, string>
        {
            { JobFileType.JobData, "job" },
            { JobFileType.JobInfo, "jobinfo" },
            { JobFileType.JobPreview, "png" }
        };

        enum JobFileType
        {
            JobInfo,
            JobData,
            JobPreview
        }

        /// <summary>
        /// Reports whether the store can take jobs; with disk monitoring turned off it is always
        /// true.
        /// </summary>
        public Task<bool> IsAvailable(CancellationToken cancellationToken)
        {
            return Task.FromResult(AvailableSpace());

            bool AvailableSpace()
            {
                if (!jobStoreOptions.DiskSpaceMonitoringEnabled) return true;

                if (jobStoreDriveInfo is null) return false;
                // Free space is floored to whole mebibytes and must be strictly greater than the
                // configured minimum, e.g. 1,572,864 free bytes gives 1, which fails a minimum of
                // 1.
                return ConvertBytesToMegaBytes(jobStoreDriveInfo.AvailableFreeSpace) > jobStoreOptions.MinimumDiskSpaceRequired;
            }
            
            long ConvertBytesToMegaBytes(long bytes) => bytes / (1024L * 1024L);
        }

        public Task<bool> JobInfoExists(Guid jobGuid, CancellationToken cancellationToken)
        {
            return Task.FromResult(fileSystem.File.Exists(GetJobFileName(jobGuid, JobFileType.JobInfo)));
        }

        public Task<bool> JobDataExists(Guid jobGuid, CancellationToken cancellationToken)
        {
            return Task.FromResult(fileSystem.File.Exists(GetJobFileName(jobGuid, JobFileType.JobData)));
        }

        /// <summary>
        /// File.Create truncates an existing info file, so a save replaces the previous info. Any
        /// failure is logged and reported as false.
        /// </summary>
        public async Task<bool> SaveJobInfo(JobInfo jobInfo, CancellationToken cancellationToken)
        {
            try
            {
                await using StreamWriter writer = new StreamWriter(fileSystem.File.Create(GetJobFileName(jobInfo.Id, JobFileType.JobInfo)));

                string jsonString = JsonConvert.SerializeObject(jobInfo, jsonSerializerSettings);

                await writer.WriteAsync(jsonString.AsMemory(), cancellationToken);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not store job info for job to file {@JobInfo}", jobInfo);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null for a missing or unreadable file and also for content the binder rejects,
        /// so callers cannot tell these cases apart.
        /// </summary>
        public async Task<JobInfo> GetJobInfo(Guid jobGuid, CancellationToken cancellationToken)
        {
            try
            {
                string textFromFile = await fileSystem.File.ReadAllTextAsync(GetJobFileName(jobGuid, JobFileType.JobInfo), cancellationToken);
                JobInfo info = JsonConvert.DeserializeObject<JobInfo>(textFromFile, jsonSerializerSettings);
                return info
;
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not retrieve job info for job {JobGuid} from file.", jobGuid);
                return null;
            }
        }

        public async Task<IEnumerable<Guid>> GetFilteredJobIds(IEnumerable<Guid> requestedJobIds, CancellationToken cancellationToken)
        {
            var availableIds = await GetAllJobIds(cancellationToken);
            // Intersect yields the stored ids that also appear in the request, each once and in
            // stored order; requested ids with no stored job are dropped.
            return availableIds.Intersect(requestedJobIds);
        }

        public async Task<bool> SaveJobData(Guid jobGuid, Stream jobData, CancellationToken cancellationToken)
        {
            // Goes through the explicit interface member so both entry points share one write.
            // Only -1 means failure, so a zero-byte job still counts as saved.
            long jobDataSize = await ((IJobReceptionCache) this).SaveJobData(jobGuid, jobData, cancellationToken);
            return jobDataSize > -1;
        }

        /// <summary>
        /// A missing or unreadable preview gives a null stream rather than an exception, and it is
        /// logged only at trace level.
        /// </summary>
        public Task<Stream> GetJobPreview(Guid jobGuid, CancellationToken cancellationToken)
        {
            try
            {
                return Task.FromResult(fileSystem.File.OpenRead(GetJobFileName(jobGuid, JobFileType.JobPreview)) as Stream);
            }
            catch (Exception exception)
            {
                logger.LogTrace(exception, "Could not retrieve job preview for job {JobGuid} from file", jobGuid);
                return Task.FromResult<Stream>(null);
            }
        }

        /// <summary>
        /// Both the data and the info file must exist, or nothing is deleted and the result is
        /// false. After that each file is deleted on its own, so one failure does not stop the
        /// others. The result is true only when all three steps succeed.
        /// </summary>
        public async Task<bool> Delete(Guid jobGuid, CancellationToken cancellationToken)
        {
            if (!fileSystem.File.Exists(GetJobFileName(jobGuid, JobFileType.JobData)))
            {
                logger.LogError("Job data does not exist {JobGuid}.", jobGuid);
                return false;
            }

            if (!fileSystem.File.Exists(GetJobFileName(jobGuid, JobFileType.JobInfo)))
            {
                logger.LogError("Job info does not exist {JobGuid}.", jobGuid);
                return false;
            }

            bool deleteResult = true;

            try
            {
                fileSystem.File.Delete(GetJobFileName(jobGuid, JobFileType.JobData));
                logger.LogInformation("Job data for job {JobGuid} was deleted.", jobGuid);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not delete job data for job {JobGuid}.", jobGuid);
                deleteResult = false;
            }

            try
            {
                fileSystem.File.Delete(GetJobFileName(jobGuid, JobFileType.JobInfo));
                logger.LogInformation("Job info for job {JobGuid} was deleted.", jobGuid);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not delete job info for job {JobGuid}.", jobGuid);
                deleteResult = false;
            }

            bool deleteJobInfoResult = deleteResult;
            // The preview is removed even when an earlier delete failed, and its result is
            // combined with the data and info result.
            bool deleteJobPreviewResult = await DeleteJobPreview(jobGuid, cancellationToken);
            deleteResult = deleteJobInfoResult && deleteJobPreviewResult;

            return deleteResult;
        }

        /// <summary>
        /// Deletes the preview without an existence check; the result is false only when the delete
        /// call throws.
        /// </summary>
        public Task<bool> DeleteJobPreview(Guid jobGuid, CancellationToken cancellationToken)
        {
            try
            {
                fileSystem.File.Delete(GetJobFileName(jobGuid, JobFileType.JobPreview));
                logger.LogInformation("Job preview for job {JobGuid} was deleted.", jobGuid);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not delete job info for job {JobGuid}.", jobGuid);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Unlike ClearJob, a missing file counts as a failure here.
        /// </summary>
        public Task<bool> DeleteJobInfo(Guid jobGuid, CancellationToken cancellationToken)
        {
            string jobPath = GetJobFileName(jobGuid, JobFileType.JobInfo);

            if (!fileSystem.File.Exists(jobPath))
            {
                logger.LogError("Cannot delete job info for print job with GUID {JobGuid} because it does not exist.", jobGuid);
                return Task.FromResult(false);
            }
            try
            {
                fileSystem.File.Delete(jobPath);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not delete job info for print job with GUID {JobGuid}.", jobGuid);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Same rule as DeleteJobInfo, applied to the job data file.
        /// </summary>
        public Task<bool> DeleteJobData(Guid jobGuid, CancellationToken cancellationToken)
        {
            string jobPath = GetJobFileName(jobGuid, JobFileType.JobData);

            if (!fileSystem.File.Exists(jobPath))
            {
                logger.LogError("Cannot delete job data for print job with GUID {JobGuid} because it does not exist.", jobGuid);
                return Task.FromResult(false);
            }
            try
            {
                fileSystem.File.Delete(jobPath);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not delete job data for print job with GuID {JobGuid}", jobGuid);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Copies a preview from jobPreviewPath into the store. A missing source gives false. An
        /// existing destination gives true without copying, so the first saved preview is kept.
        /// </summary>
        public async Task<bool> SaveJobPreview(Guid jobGuid, string jobPreviewPath, CancellationToken cancellationToken)
        {
            if (!fileSystem.File.Exists(jobPreviewPath))
            {
                logger.LogDebug("The source file {JobPreviewPathSource} does not exist", jobPreviewPath);
                return false;
            }
              
            string jobPreviewFileName = GetJobFileName(jobGuid, JobFileType.JobPreview);
            if (fileSystem.File.Exists(jobPreviewFileName))
            {
                logger.LogDebug("The preview already exists at the destination, skipping copying");
                return true;
            }

            try
            {
                await using FileSystemStream sourceStream = fileSystem.File.OpenRead(jobPreviewPath);
                // The copy goes through a temporary file, so the preview name only appears once
                // the copy has finished.
                await WithAtomicDestination(jobPreviewFileName, async (destinationStream) =>
                {
                    await sourceStream.CopyToAsync(destinationStream, cancellationToken);
                });
                return true;
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not save job preview for print job with GUID {JobGuid}", jobGuid);
                return false;
            }
        }

        private void CreatePath()
        {
            // A relative configured path is resolved against the entry assembly's directory, not
            // the current directory.
            path = fileSystem.Path.IsPathRooted(jobStoreOptions.Path) ? jobStoreOptions.Path : fileSystem.Path.Combine(fileSystem.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), jobStoreOptions.Path);

            if (fileSystem.Directory.Exists(path) is false)
            {
                fileSystem.Directory.CreateDirectory(path);
            }
        }

        public Task<bool> HasPreview(Guid jobGuid)
        {
            return Task.FromResult(fileSystem.File.Exists(GetJobFileName(jobGuid, JobFileType.JobPreview)));
        }

        private string GetJobFileName(Guid jobId, JobFileType type)
        {
            // The file name is the id's default string form in lower case plus the extension for
            // its kind, e.g. the JobInfo kind ends in .jobinfo.
            return fileSystem.Path.Combine(path, $"{jobId.ToString().ToLowerInvariant()}.{fileExtensions[type]}");
        }

        /// <summary>
        /// Limits which types the $type entries in stored job info may name. Any other type aborts
        /// deserialization with a JsonSerializationException.
        /// </summary>
        internal sealed class JobInfoSerializationBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                {
                    throw new JsonSerializationException($"Type '{typeName}' is not permitted in job info.");
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type, and generic types need every type argument
            /// allowed. Beyond that it accepts types in the Spooler namespace or below, Nullable,
            /// generic collections from System.Collections.Generic or
            /// System.Collections.ObjectModel, and a fixed set of core-library primitives, enums
            /// and value types plus string. For example, List&lt;Guid&gt; passes while
            /// List&lt;Uri&gt; fails on its argument.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray) return IsAllowed(type.GetElementType());
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed)) return false;
                string ns = type.Namespace ?? string.Empty;
                // The ordinal prefix check needs the dot, so a namespace such as SpoolerX is not
                // accepted.
                if (ns == "Spooler" || ns.StartsWith("Spooler.", StringComparison.Ordinal)) return true;
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>) || ns == "System.Collections.Generic" || ns == "System.Collections.ObjectModel")) return true;
                return type.Assembly == typeof(object).Assembly && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan));
            }
        }

        /// <summary>
        /// Runs action against actualDestination with a .temp suffix and then moves the finished
        /// file into place. On any failure the temporary file is deleted and the exception is
        /// rethrown.
        /// </summary>
        private async Task WithAtomicDestination(string actualDestination, Func<Stream, Task> action)
        {
            var temporaryDestination = $"{actualDestination}.temp";

            try
            {
                {
                    // The inner block disposes the temporary stream before Move, so the file is
                    // closed and flushed when it is renamed.
                    await using var temporaryStream = fileSystem.File.Open(temporaryDestination, FileMode.Create);
                    await action.Invoke(temporaryStream);
                }
                // File.Move throws when actualDestination already exists, and that exception lands
                // in the catch below.
                fileSystem.File.Move(temporaryDestination, actualDestination);
            }
            catch (Exception)
            {
                fileSystem.File.Delete(temporaryDestination);
                throw;
            }
        }
    }
}
