using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobReception.Store
{
    internal partial class JobStore
    {
        /// <summary>
        /// Ids of the jobs whose info is stored; data or preview files alone don't count.
        /// </summary>
        public Task<IEnumerable<Guid>> GetAllJobIds(CancellationToken cancellationToken)
        {
            var jobIds = fileSystem.Directory.EnumerateFiles(path, $"*.{fileExtensions[JobFileType.JobInfo]}")
                .Select(file => Guid.TryParse(fileSystem.Path.GetFileNameWithoutExtension(file), out var jobId) ? jobId : Guid.Empty)
                .Where(jobId => jobId != Guid.Empty)
                .ToList();
            return Task.FromResult<IEnumerable<Guid>>(jobIds);
        }
    }
}
