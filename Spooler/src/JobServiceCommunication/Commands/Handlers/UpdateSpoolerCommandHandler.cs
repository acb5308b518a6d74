/*
 * Runs a spooler self-update when one is requested and auto updates are enabled in the monitored
 * options. The command's base64 certificate, version string, executable and package signature go
 * to the updater, whose result becomes the handler's result. Any exception in decoding, parsing or
 * updating yields false.
 */
using Microsoft.Extensions.Logging;
using Spooler.AutoUpdates;
using Spooler.Options;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Handlers;

public class UpdateSpoolerCommandHandler : ICommandHandler<UpdateSpoolerCommand>
{
    private readonly ILogger<UpdateSpoolerCommandHandler> logger;
    private readonly IOptionsModifiedMonitor<SpoolerUpdateOptions> spoolerUpdateOptions;
    private readonly ISpoolerUpdater spoolerUpdater;

    public UpdateSpoolerCommandHandler(
        ISpoolerUpdater spoolerUpdater,
        IOptionsModifiedMonitor<SpoolerUpdateOptions> spoolerUpdateOptions,
        ILogger<UpdateSpoolerCommandHandler> logger
    )
    {
        this.spoolerUpdater       = spoolerUpdater;
        this.spoolerUpdateOptions = spoolerUpdateOptions;
        this.logger               = logger;
    }

    public async Task<bool> Handle(UpdateSpoolerCommand command, CancellationToken cancellationToken)
    {
        // CurrentValue is read for each command, and a disabled update still counts as handled, so
        // it returns true.
        if (!spoolerUpdateOptions.CurrentValue.AutoUpdateEnabled)
        {
            logger.LogInformation("Received update command will be ignored because auto updates are disabled.");
            return true;
        }

        try
        {
            // Invalid base64 throws a FormatException here, which the catch below turns into a
            // failed update.
            var certificate = new X509Certificate2(Convert.FromBase64String(command.SignatureValidationCertificate));

            // Version.Parse also throws on malformed input, for example "1.2.x", with the same
            // result.
            return await spoolerUpdater.Update(Version.Parse(command.Version), command.Executable, command.PackageSignature, certificate);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "An error occurred during spooler update execution.");
            return false;
        }
    }
}
