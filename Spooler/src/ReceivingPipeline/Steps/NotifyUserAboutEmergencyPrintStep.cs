/*
 * Tells the client service that a job was taken in for emergency printing, as the last step of the
 * emergency chain. Validate keeps the context's JobInfo. Execute sends it with
 * SendEmergencyPrintSessionUpdate and returns that call's result, with CancelPipelineOnError true.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Client.Connections;
using Spooler.Domain;

namespace Spooler.ReceivingPipeline.Steps
{
    internal class NotifyUserAboutEmergencyPrintStep : PipelineStep
    {
        private readonly IClientService clientService;

        public NotifyUserAboutEmergencyPrintStep(IClientService clientService, ILogger<NotifyUserAboutEmergencyPrintStep> logger) : base(logger)
        {
            this.clientService = clientService;
        }

        private JobInfo JobInfo { get; set; }

        public override bool CancelPipelineOnError => true;

        protected override bool Validate(IPipelineContext context)
        {
            if (!context.TryGetKeyAndCheckType("JobInfo", out JobInfo jobInfo))
            {
                return false;
            }

            JobInfo = jobInfo;
            return true;
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            // A further null check, returning false instead of throwing on JobInfo.Id.
            if (JobInfo == null)
            {
                logger.LogError("Job Info is null. It looks like it could not be withdrawn from the context");
                return false;
            }

            logger.LogInformation("Notifying user about emergency print for submitted job with GUID {JobGuid}", JobInfo.Id);

            return await clientService.SendEmergencyPrintSessionUpdate(JobInfo);
        }
    }
}
