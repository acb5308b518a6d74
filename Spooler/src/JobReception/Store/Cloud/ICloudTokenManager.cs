/*
 * Declares how to get a token and a tenant id for one ServiceAccountOptions type. Both calls are
 * asynchronous and may return null.
 */
using System.Threading;
using System.Threading.Tasks;
using Spooler.Options;

namespace Spooler.JobReception.Store.Cloud
{
    public interface ICloudTokenManager<TService> where TService : ServiceAccountOptions
    {
        Task<string?> GetToken(bool forceRenewal = false, CancellationToken cancellationToken = default);

        Task<string?> GetTenantId(CancellationToken cancellationToken = default);
    }
}
