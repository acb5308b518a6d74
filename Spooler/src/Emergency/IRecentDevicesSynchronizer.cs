/*
 * Contract for synchronizing recently used devices as a cancellable asynchronous operation.
 */
namespace Spooler.Emergency
{
    public interface IRecentDevicesSynchronizer
    {
        Task SynchronizeDevices(CancellationToken cancellationToken);
    }
}
