/*
 * Passes a configuration update to the configuration update notifier as a JSON object built from
 * the command's key-value pairs. The handler reports true whether or not the conversion or the
 * notification threw; such exceptions only reach the log.
 */
using System;
using System.Collections.Generic;
using Spooler.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Handlers;

internal class UpdateConfigurationCommandHandler : ICommandHandler<UpdateConfigurationCommand>
{
    private readonly IConfigurationUpdateNotifier configurationUpdateNotifier;

    private readonly ILogger<UpdateConfigurationCommandHandler> logger;

    public UpdateConfigurationCommandHandler(
        IConfigurationUpdateNotifier configurationUpdateNotifier,
        ILogger<UpdateConfigurationCommandHandler> logger
    )
    {
        this.configurationUpdateNotifier = configurationUpdateNotifier;
        this.logger                      = logger;
    }

    public Task<bool> Handle(UpdateConfigurationCommand updateConfigurationCommand, CancellationToken cancellationToken)
    {
        // The work is synchronous, so the bool is wrapped in a completed task.
        return Task.FromResult(UpdateConfiguration(updateConfigurationCommand.Configuration));
    }

    private bool UpdateConfiguration(IDictionary<string, string> configuration)
    {
        try
        {
            // Each dictionary key becomes a property name with its string value; for example, a
            // single entry a=1 gives {"a":"1"}.
            var configurationJObject = JObject.FromObject(configuration);
            configurationUpdateNotifier.Notify(configurationJObject);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "An error occured while trying to execute configuration update.");
        }

        return true;
    }
}
