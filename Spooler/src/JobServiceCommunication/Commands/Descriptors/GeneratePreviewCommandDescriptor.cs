/*
 * Descriptor for GeneratePreviewCommand with the method name "GeneratePreview", which is singular
 * unlike "PrintJobs" and "DeleteJobs"; its timeout comes from
 * CommandOptions<GeneratePreviewCommand>.
 */
using Spooler.JobServiceCommunication.Commands.Handlers;
using Microsoft.Extensions.Options;
using Spooler.Options;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

internal class GeneratePreviewCommandDescriptor : CommandDescriptor<GeneratePreviewCommand>
{
    public GeneratePreviewCommandDescriptor(IOptionsMonitor<CommandOptions<GeneratePreviewCommand>> commandOptions) : base(commandOptions)
    {
    }

    public override string SignalRMethodName => "GeneratePreview";
}
