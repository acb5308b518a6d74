/*
 * Discovers site servers, with cancellation, and through Watch returns an IChangeToken for change
 * notification.
 */
using Spooler.Options;
using Microsoft.Extensions.Primitives;

namespace Spooler.Configuration.Remote.Dhcp
{
    public interface ISiteServerDiscoveryService
    {
        Task<ICollection<SiteServer>> Discover(CancellationToken cancellationToken = default);
        IChangeToken Watch();
    }
}
