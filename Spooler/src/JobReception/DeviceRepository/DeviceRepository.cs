/*
 * Keeps a JSON file of recently used devices, ordered most recent first. The file path is built
 * once at construction, and a missing directory is created then. Saving puts the new device at the
 * front, removes older entries with the same Id, and rewrites the whole file. Reading returns at
 * most MaximumOfflinePrinters entries.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WelsaRio.Api.JobService.Models;
using Spooler.Options;
using System.IO.Abstractions;
using System.Reflection;

namespace Spooler.JobReception.DeviceRepository
{
    internal class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Static, so saves from every instance in the process are serialized against each other.
        /// </summary>
        private static readonly SemaphoreSlim repositoryLock = new SemaphoreSlim(1);

        private readonly IFileSystem fileSystem;
        private readonly JsonSerializerSettings jsonSerializerSettings;
        private readonly string lastUsedDevicesStoragePath;
        private readonly ILogger<DeviceRepository> logger;
        private readonly IOptions<SpoolerOptions> spoolerOptions;

        public DeviceRepository(IFileSystem fileSystem, IOptions<SpoolerOptions> spoolerOptions, ILogger<DeviceRepository> logger)
        {
            this.fileSystem = fileSystem;
            this.logger = logger;
            this.spoolerOptions = spoolerOptions;
            this.lastUsedDevicesStoragePath = CreatePath();
            this.jsonSerializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                Converters = { new StringEnumConverter() }
            };
        }

        public async Task<bool> SaveLastUsedDevice(Device device)
        {
            var devices = new List<Device> { device };
            // The lock is taken before reading the current list, so two concurrent saves cannot
            // each rewrite the file from the same old contents.
            await repositoryLock.WaitAsync();

            var lastUsedDevices = await this.GetLastUsedDevices();
            // Example: the saved order is B, A, C and A is saved again; the result is A, B, C.
            devices.AddRange(lastUsedDevices.Where(savedDevice => device.Id != savedDevice.Id));

            try
            {
                // File.Create truncates any existing file, so the serialized list replaces the old
                // contents.
                await using var writer = new StreamWriter(this.fileSystem.File.Create(this.lastUsedDevicesStoragePath));
                var jsonResult = JsonConvert.SerializeObject(devices, this.jsonSerializerSettings);
                await writer.WriteAsync(jsonResult);
            }
            catch (Exception exception)
            {
                this.logger.LogError(
                    exception,
                    $"Could not store device info for job to file {spoolerOptions.Value.LastUsedDevicesFileName}.");

                // Write failures are logged and reported as false instead of thrown.
                return false;
            }
            finally
            {
                repositoryLock.Release();
            }

            return true;
        }

        public async Task<IEnumerable<Device>> GetLastUsedDevices()
        {
            try
            {
                if (!this.LastUsedDevicesFileExists())
                {
                    return new List<WelsaRio.Api.JobService.Models.Device>();
                }

                // Because reads are capped and each save rewrites from a read, the file holds at
                // most MaximumOfflinePrinters plus one entries.
                return JsonConvert
                    .DeserializeObject<List<WelsaRio.Api.JobService.Models.Device>>(
                        await this.fileSystem.File.ReadAllTextAsync(this.lastUsedDevicesStoragePath),
                        this.jsonSerializerSettings)!
                    .Take(this.spoolerOptions.Value.MaximumOfflinePrinters);
            }
            catch (Exception exception)
            {
                // Any failure, including unreadable JSON, is logged and yields an empty list, so
                // callers never see an exception.
                this.logger.LogError(
                    exception,
                    "Could not retrieve device info for last used devices.");

                return new List<WelsaRio.Api.JobService.Models.Device>();
            }
        }

        private string CreatePath()
        {
            // A relative DeviceRepositoryPath is resolved against the entry assembly's directory,
            // not the current working directory.
            var path = this.fileSystem.Path.IsPathRooted(this.spoolerOptions.Value.DeviceRepositoryPath)
                    ? this.spoolerOptions.Value.DeviceRepositoryPath
                    : this.fileSystem.Path.Combine(
                    this.fileSystem.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                    this.spoolerOptions.Value.DeviceRepositoryPath);
            if (!this.fileSystem.Directory.Exists(path))
            {
                this.fileSystem.Directory.CreateDirectory(path);
            }

            return this.fileSystem.Path.Combine(path, this.spoolerOptions.Value.LastUsedDevicesFileName);
        }

        private bool LastUsedDevicesFileExists()
        {
            return this.fileSystem.File.Exists(lastUsedDevicesStoragePath);
        }
    }
}
