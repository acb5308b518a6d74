/*
 * Serves local-only endpoints for emergency printing: they list recently used devices, print a
 * stored job straight to one of them, and delete a stored job. Each endpoint first checks that
 * offline printing is enabled and answers 403 if it is not. Where the devices come from depends on
 * the spooler mode. Multiuser mode reads a per-user list keyed by the caller's username; every
 * other mode reads one shared last-used list. A release loads the job's info and data from the job
 * store, builds a print request from the device's printing endpoint URI, waits until delivery
 * finishes, and only then marks the job as emergency-printed.
 */
using WelsaRio.Api.JobService.Models;
using Spooler.JobReception.DeviceRepository;
using Spooler.Domain;
using Spooler.Api.Extensions;
using Spooler.JobDelivery.Core;
using Spooler.JobReception.Store;
using Device = WelsaRio.Api.JobService.Models.Device;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Spooler.Persistence;
using PrintJob = Spooler.Domain.PrintJob;
using Printer = Spooler.Domain.Printer;
using Spooler.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using SpoolerMode = Spooler.Options.SpoolerMode;
using PrintRequest = Spooler.Domain.PrintRequest;
using Job = Spooler.Domain.Job;
using User = Spooler.Domain.User;

namespace Spooler.Api;

[Route("emergency-print")]
[Authorize("IdentityServer")]
public class EmergencyPrintController : ControllerBase
{
    private readonly IDeviceRepository deviceRepository;
    private readonly IJobDeliverer     jobDeliverer;
    private readonly IJobStore         jobStore;
    private readonly ILogger<EmergencyPrintController> logger;
    private readonly IPerUserRecentDeviceRepository    perUserRecentDeviceRepository;
    private readonly SpoolerOptions                    spoolerOptions;

    public EmergencyPrintController(IJobStore                        jobStore,
                                    IDeviceRepository                deviceRepository,
                                    IPerUserRecentDeviceRepository   perUserRecentDeviceRepository,
                                    IJobDeliverer                    jobDeliverer,
                                    IOptions<SpoolerOptions>         spoolerOptions,
                                    ILogger<EmergencyPrintController> logger)
    {
        this.jobStore                      = jobStore;
        this.deviceRepository              = deviceRepository;
        this.perUserRecentDeviceRepository = perUserRecentDeviceRepository;
        // The options value is read once here, and every check in this controller uses that
        // captured copy.
        this.spoolerOptions                = spoolerOptions.Value;
        this.logger                        = logger;
        this.jobDeliverer                  = jobDeliverer;
    }

    [HttpGet]
    [RestrictToLocalhost]
    [Route("devices")]
    public async Task<IActionResult> GetDevicesAsync()
    {
        logger.LogInformation("Trying to obtain cached devices for emergency print");

        // When offline printing is off, this returns 403 before any repository is touched.
        if (!spoolerOptions.OfflinePrintEnabled)
        {
            logger.LogError("Emergency print is disabled, cannot start emergency print session");
            return Problem("Emergency print is disabled", "emergencyPrint/devices", StatusCodes.Status403Forbidden, "Could not get devices for user", HttpResponseTypeDefinitions.httpForbiddenTypeDefinitionPath);
        }

        IEnumerable<Device> deviceInfos;
        // Only Multiuser mode needs a username. Any other mode returns the shared list without
        // looking at the caller's claims.
        if (spoolerOptions.Mode != SpoolerMode.Multiuser)
        {
            deviceInfos = await deviceRepository.GetLastUsedDevices();
        }
        else
        {
            string? username = User.FindUsername()?.Value;

            // A missing or empty username claim yields 401 with the problem details below.
            if (string.IsNullOrEmpty(username))
            {
                logger.LogError("User not found");
                return Problem("Failed to get username", "emergencyPrint/devices", StatusCodes.Status401Unauthorized, "Could not get devices for user", HttpResponseTypeDefinitions.httpForbiddenTypeDefinitionPath);
            }

            deviceInfos = await perUserRecentDeviceRepository.GetDevicesForUser(username);
        }

        return Ok(deviceInfos);
    }

    [HttpPost]
    [RestrictToLocalhost]
    [Route("devices/{deviceId}/jobs/{jobId}/print-session")]
    public async Task<IActionResult> ReleaseAsync(long deviceId, Guid jobId, CancellationToken cancellationToken)
    {
        logger.LogInformation("Attempting to release job GUID {JobGuid} on device ID {DeviceId} in emergency print mode.", jobId, deviceId);

        if (!spoolerOptions.OfflinePrintEnabled)
        {
            logger.LogError("Emergency print is disabled, cannot start emergency print session.");
            return Problem("Emergency print is disabled", $"emergencyPrint/{jobId}/release", StatusCodes.Status403Forbidden, "Could not release print job", HttpResponseTypeDefinitions.httpForbiddenTypeDefinitionPath);
        }

        // A null result means the job store has no such job. It becomes a 404 after the user and
        // device lookups.
        JobInfo? jobInfo = await jobStore.GetJobInfo(jobId, cancellationToken);

        string? username = User.FindUsername()?.Value;

        if (string.IsNullOrEmpty(username))
        {
            logger.LogError("User not found");
            return Problem();
        }

        // Uses the same mode-dependent source as the device listing, so only devices the caller
        // could list can be resolved here.
        Device? device = await GetDevice(username, deviceId);

        if (jobInfo == null)
        {
            logger.LogError("Retrieved invalid job info from job store, for job with GUID {JobGuid}.", jobId);
            return Problem("Job was not found", $"emergencyPrint/{jobId}/release", StatusCodes.Status404NotFound, "Could not release print job", HttpResponseTypeDefinitions.httpNotFoundTypeDefinitionPath);
        }

        if (device == null)
        {
            logger.LogError("Could not retrieve device with id {DeviceId} from last used devices.", deviceId);
            return Problem("Device was not found", $"emergencyPrint/{jobId}/release", StatusCodes.Status404NotFound, "Could not release print job", HttpResponseTypeDefinitions.httpNotFoundTypeDefinitionPath);
        }

        // await using disposes the job data stream when the method returns, which is after the
        // delivery awaited below has finished.
        await using Stream? jobData = await jobStore.GetJobData(jobInfo.Id, cancellationToken);

        PrintRequest printRequest = GetEmergencyPrintRequest(jobInfo, device);
        var          job          = new Job(jobInfo, jobData);
        // Print yields an object whose Printing task completes with the delivery result. Awaiting
        // both waits for the print to finish, not just for it to be accepted.
        PrintResult  result       = await (await jobDeliverer.Print(printRequest, job)).Printing;

        // Any result other than Success returns 400, and the job info is left unchanged.
        if (result.ResultCode != ResultCode.Success)
        {
            return Problem("Failed to handle print request", $"emergencyPrint/{jobId}/release", StatusCodes.Status400BadRequest, "Could not release print job", HttpResponseTypeDefinitions.httpBadRequestTypeDefinitionPath);
        }

        logger.LogInformation("Job with GUID {JobGuid} was successfully released on device with ID {DeviceId} from JobStore", jobId, deviceId);

        // Mark job as Emergency print
        jobInfo.EmergencyPrint = true;
        // A failed save is only logged. The response is still 200 because the job has already
        // printed.
        if (!await jobStore.SaveJobInfo(jobInfo, cancellationToken))
        {
            logger.LogError("Failed to update the job status after emergency print.");
        }

        return Ok();
    }

    [HttpDelete]
    [RestrictToLocalhost]
    [Route("jobs/{jobId}")]
    public async Task<ActionResult> Delete(Guid jobId, CancellationToken cancellationToken)
    {
        logger.LogInformation("Deleting released job GUID {JobGuid} from JobStore", jobId);

        if (!spoolerOptions.OfflinePrintEnabled)
        {
            logger.LogError("Emergency print is disabled, cannot delete job.");
            return Problem("Emergency print is disabled", $"emergencyPrint/{jobId}/delete", StatusCodes.Status403Forbidden, "Could not delete job", HttpResponseTypeDefinitions.httpForbiddenTypeDefinitionPath);
        }

        // A false result from the store becomes 400. On success the method answers 204 with no
        // body.
        if (!await jobStore.Delete(jobId, cancellationToken))
        {
            logger.LogError("Failed to delete job with GUID {JobGuid} from JobStore", jobId);
            return Problem("Failed to delete job from JobStore", $"emergencyPrint/{jobId}/delete", StatusCodes.Status400BadRequest, "Could not delete job", HttpResponseTypeDefinitions.httpBadRequestTypeDefinitionPath);
        }

        logger.LogInformation("Job with GUID {JobGuid} was successfully deleted from JobStore", jobId);
        return NoContent();
    }

    /// <summary>
    /// Builds a print request from the stored job info and the device record. Host, port, queue and
    /// delivery method all come from the device's printing endpoint URI.
    /// </summary>
    private static PrintRequest GetEmergencyPrintRequest(JobInfo jobInfo, Device device)
    {
        var printJob = new PrintJob("0", jobInfo.Id, jobInfo.Title, jobInfo.SpoolerId, new FinishingOptions());
        // The name the job was received under is passed as both arguments of the user.
        var user     = new User(jobInfo.ReceivedUserName, jobInfo.ReceivedUserName);

        var  uri         = new Uri(device.PrintingEndpoint);
        var  host        = uri.Host;
        int  port        = uri.Port;
        // Resolves the device's job encoding to its canonical web name. An encoding the runtime
        // cannot resolve throws here.
        string? parsedEncoding = System.Text.Encoding.GetEncoding(device.JobEncoding).WebName;
        // Trim removes slashes at both ends, for example "/queue1/" becomes "queue1".
        var  queue       = uri.AbsolutePath.Trim('/'); // Deliveries expect this without the leading slash.
        // The device must carry a vendor value. It is converted by matching enum member names.
        PrinterVendor? vendor    = ToPrinterVendor(device.Vendor!.Value);
        var  deliveryMethod = ParseDeliveryMethod(uri.Scheme);
        // Every defined Tag value is passed to the printer.
        var  printer        = new Printer(host, port, vendor.Value, deliveryMethod, false, parsedEncoding, queue, Enum.GetValues<Tag>());

        // Emergency print is triggered asynchronouslly from the used devices list. We have no need to show delivery to the user.
        return new PrintRequest(printJob, user, printer, true);
    }

    /// <summary>
    /// Finds the device with the given id in the mode's device source. It returns null when the id
    /// is not there, which the caller turns into 404.
    /// </summary>
    private async Task<Device?> GetDevice(string username, long deviceId)
    {
        if (spoolerOptions.Mode != SpoolerMode.Multiuser)
        {
            // Outside Multiuser mode the username is not used, and the device is searched in the
            // shared last-used list.
            var devicesInfo = (await deviceRepository.GetLastUsedDevices()).ToList();
            return devicesInfo.Find(d => d.Id == deviceId);
        }

        return await perUserRecentDeviceRepository.FindDevice(username, deviceId);
    }

    /// <summary>
    /// Maps by member name. A DeviceVendor with no PrinterVendor of the same name throws
    /// ArgumentOutOfRangeException, which propagates out of ReleaseAsync.
    /// </summary>
    private static PrinterVendor ToPrinterVendor(DeviceVendor vendor)
    {
        if (Enum.TryParse(vendor.ToString(), out PrinterVendor parsedVendor))
        {
            return parsedVendor;
        }

        throw new ArgumentOutOfRangeException(nameof(vendor), vendor, null);
    }

    private static DeliveryMethod ParseDeliveryMethod(string scheme)
    {
        return scheme switch
        {
            "ipp" => DeliveryMethod.Ipp,
            "ipps" => DeliveryMethod.Ipps,
            "raw" => DeliveryMethod.Raw,
            "lpr" => DeliveryMethod.Lpr,
            _ => throw new ArgumentOutOfRangeException(nameof(scheme), scheme, "Unrecognized delivery scheme.")
        };
    }
}
