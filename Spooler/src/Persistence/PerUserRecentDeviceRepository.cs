/*
 * Caches each user's recently used devices in the SpoolerContext tables and reads them back as
 * Device models. UpdateCache merges a fresh list into the recent-device and device tables and
 * saves once, while the read methods only query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;

namespace Spooler.Persistence
{
    public class PerUserRecentDeviceRepository : IPerUserRecentDeviceRepository
    {
        private readonly SpoolerContext context;
        private readonly ILogger<PerUserRecentDeviceRepository> logger;

        public PerUserRecentDeviceRepository(SpoolerContext context, ILogger<PerUserRecentDeviceRepository> logger)
        {
            this.context = context;
            this.logger = logger;
        }

        /// <summary>
        /// Results come newest first by Timestamp. The Device navigation is loaded through the
        /// AutoInclude set in SpoolerContext and mapped back with ToDevice, and an unknown user
        /// yields an empty list.
        /// </summary>
        public async Task<IEnumerable<Device>> GetDevicesForUser(string username)
        {
            return await context.RecentDevices
                .Where(recent => recent.Username == username)
                .OrderByDescending(recent => recent.Timestamp)
                .Select(recent => recent.Device.ToDevice())
                .ToListAsync();
        }

        /// <summary>
        /// Every insert and update is only tracked until the single SaveChangesAsync at the end, so
        /// nothing is stored if the loop throws.
        /// </summary>
        public async Task UpdateCache(string username, IEnumerable<RecentDevice> recentDevices)
        {
            var cachedRecentDevices = this.context.RecentDevices;
            var cachedDevices = this.context.Devices;

            foreach (var recentDevice in recentDevices)
            {
                // Key values follow the configured key order: Username first, then DeviceId.
                var cachedRecentDevice = await cachedRecentDevices.FindAsync(username, recentDevice.Device.Id);

                if (cachedRecentDevice == null)
                {
                    cachedRecentDevices.Add(new PersistedRecentDevice
                    {
                        DeviceId = recentDevice.Device.Id,
                        Timestamp = recentDevice.Timestamp.Value,
                        Username = username
                    });
                }
                else if (cachedRecentDevice.Timestamp < recentDevice.Timestamp)
                {
                    // Reached only when the incoming timestamp is newer, so a stored 10:00 is kept
                    // against an incoming 09:00.
                    cachedRecentDevice.Timestamp = recentDevice.Timestamp.Value;
                }

                // FindAsync also returns devices added earlier in this loop but not yet saved,
                // so a repeated new device is added only once.
                var cachedPersistedDevice = await cachedDevices.FindAsync(recentDevice.Device.Id);
                if (cachedPersistedDevice == null)
                {
                    cachedDevices.Add(recentDevice.Device.ToPersistedDevice());
                }
                else
                {
                    // Gets the newest saved timestamp for this device across all users and falls
                    // back to this user's tracked row. The device details are overwritten only
                    // when the incoming entry is at least that new, so a stored 10:00 against an
                    // incoming 09:00 keeps the old details.
                    var cachedDevice = await cachedRecentDevices.Where(rd => rd.DeviceId == recentDevice.Device.Id).OrderByDescending(rd => rd.Timestamp).FirstOrDefaultAsync()
                        ?? await cachedRecentDevices.FindAsync(username, recentDevice.Device.Id);

                    if (cachedDevice.Timestamp <= recentDevice.Timestamp)
                    {
                        cachedDevices.Entry(cachedPersistedDevice).CurrentValues.SetValues(recentDevice.Device.ToPersistedDevice());
                    }
                }
            }

            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns null when the user has no recent entry for this device.
        /// </summary>
        public async Task<Device> FindDevice(string username, long deviceId)
        {
            return (await context.RecentDevices.FindAsync(username, deviceId))?.Device?.ToDevice();
        }
    }
}
