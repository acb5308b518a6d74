/*
 * Holds recent devices per username. UpdateCache takes RecentDevice items, lookups return Device
 * values, and FindDevice may return null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelsaRio.Api.JobService.Models;

namespace Spooler.Persistence
{
    public interface IPerUserRecentDeviceRepository
    {
        Task<IEnumerable<Device>> GetDevicesForUser(string username);
        Task UpdateCache(string username, IEnumerable<RecentDevice> recentDevices);
        Task<Device?> FindDevice(string username, long deviceId);
    }
}
