/*
 * Saves the last used device, returning a bool, and returns the collection of last used devices.
 */
using WelsaRio.Api.JobService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Spooler.JobReception.DeviceRepository
{
    public interface IDeviceRepository
    {
        Task<bool> SaveLastUsedDevice(Device device);
        Task<IEnumerable<Device>> GetLastUsedDevices();
    }
}
