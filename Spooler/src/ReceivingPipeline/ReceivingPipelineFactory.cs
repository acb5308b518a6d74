/*
 * Chooses and builds the chain of receiving steps for one incoming print job. Create reads the job
 * from the context under "JobInfo". It first checks whether a client has lost its command
 * connection while offline printing is enabled. Otherwise it maps the configured spooler mode,
 * together with whether the job is a JobInfo2D or a JobInfo3D, to one of the private builders.
 * Each builder asks the step factory for a tree of serial and parallel groups and wraps it in a
 * Pipeline with a new Guid. Steps pass data through context keys, so a step that reads a key sits
 * after the step that writes it.
 */
using System;
using Pipeline;
using Pipeline.Context;
using Pipeline.Groups;
using Spooler.Domain;
using Spooler.JobServiceCommunication.Commands;
using Spooler.Options;
using Spooler.ReceivingPipeline.Steps;

namespace Spooler.ReceivingPipeline
{
    public sealed class ReceivingPipelineFactory : IPipelineFactory
    {
        /// <summary>
        /// Only its IsConnected flag is read, as one of the conditions for emergency printing.
        /// </summary>
        private readonly ICommandReceivingService commandReceivingService;
        /// <summary>
        /// CurrentValue is read on each Create call rather than stored in a field.
        /// </summary>
        private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

        private readonly IPipelineStepFactory stepFactory;

        public ReceivingPipelineFactory(
            IPipelineStepFactory stepFactory,
            ICommandReceivingService commandReceivingService,
            IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor)
        {
            this.stepFactory = stepFactory;
            this.commandReceivingService = commandReceivingService;
            this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        }

        public Pipeline.Pipeline Create(IPipelineContext context)
        {
            // Only the out value is used and the type tests below decide the result. A job that is
            // neither JobInfo2D nor JobInfo3D reaches the throw at the end in every listed mode,
            // and in emergency mode it gets the 2D chain.
            context.TryGetKeyAndCheckType("JobInfo", out JobInfo jobInfo);

            // An offline client gets the emergency chain whether the job is 2D or 3D; only the
            // analysis steps follow the job's kind.
            if (IsEmergencyPrintMode())
            {
                return CreateEmergencyPrintPipeline(jobInfo is JobInfo3D);
            }

            // Mode values not listed here, and listed modes with a job of neither kind, leave the
            // switch and reach the exception below.
            switch (spoolerOptionsMonitor.CurrentValue.Mode)
            {
                // Server3D, Server and ClientSpooling build the same chains here; only the job's kind
                // decides between them.
                case SpoolerMode.Server3D:
                case SpoolerMode.Server:
                case SpoolerMode.ClientSpooling:
                    if (jobInfo is JobInfo2D)
                    {
                        return CreateSpoolingPipeline();
                    }

                    if (jobInfo is JobInfo3D)
                    {
                        return Create3DSpoolingPipeline();
                    }
                    break;
                case SpoolerMode.Desktop:
                case SpoolerMode.Multiuser:
                case SpoolerMode.Client:
                case SpoolerMode.ClientNonSpooling:
                    if (jobInfo is JobInfo2D)
                    {
                        return CreateClientNonSpoolingPipeline();
                    }

                    if (jobInfo is JobInfo3D)
                    {
                        return Create3DClientNonSpoolingPipeline();
                    }
                    break;
                case SpoolerMode.Remote:
                case SpoolerMode.Cloud:
                    if (jobInfo is JobInfo2D)
                    {
                        return CreateCloudSpoolingPipeline();
                    }

                    if (jobInfo is JobInfo3D)
                    {
                        return Create3DCloudSpoolingPipeline();
                    }
                    break;
            }

            throw new ArgumentOutOfRangeException(nameof(SpoolerOptions.Mode), "Unknown Spooler mode.");
        }

        /// <summary>
        /// All three must hold: IsClient accepts the mode, the command receiving service reports no
        /// connection, and OfflinePrintEnabled is set. For example, a client with a dropped
        /// connection but OfflinePrintEnabled false still gets its normal mode chain.
        /// </summary>
        private bool IsEmergencyPrintMode()
        {
            return spoolerOptionsMonitor.CurrentValue.Mode.IsClient()
                && !commandReceivingService.IsConnected
                && spoolerOptionsMonitor.CurrentValue.OfflinePrintEnabled;
        }

        /// <summary>
        /// Header analysis comes first because it writes JobPropertiesFromHeader and the job
        /// languages that JobAnalysisStep and RenderJobPreviewStep read. Analysis and preview share
        /// a parallel group, followed by saving job info and data. That branch is paired in a
        /// parallel group with fetching the access token, and only after that group does the ticket
        /// step run alongside cache clearing.
        /// </summary>
        private Pipeline.Pipeline CreateCloudSpoolingPipeline()
        {
            var pipeline = stepFactory.Create<SerialPipelineStepGroup>(

                // parse the sent job
                stepFactory.Create<ParallelPipelineStepGroup>(
                    stepFactory.Create<SerialPipelineStepGroup>(
                        stepFactory.Create<JobHeaderAnalysisStep>(),
                        stepFactory.Create<ParallelPipelineStepGroup>(
                            stepFactory.Create<JobAnalysisStep>(),
                            stepFactory.Create<RenderJobPreviewStep>()
                            ),
                        stepFactory.Create<ParallelPipelineStepGroup>(
                            stepFactory.Create<SaveJobInfoStep>(),
                            stepFactory.Create<SaveJobDataStep>()
                            )
                        ),
                    stepFactory.Create<GetAccessTokenStep>()
                    ),

                // finalize spooling
                stepFactory.Create<ParallelPipelineStepGroup>(
                    stepFactory.Create<SendJobTicketStep>(),
                    stepFactory.Create<ClearJobReceivingCacheStep>()
                    )
            );

            return new Pipeline.Pipeline(Guid.NewGuid(), pipeline);
        }

        /// <summary>
        /// Same shape as the 2D cloud chain, but a single Job3DAnalysisStep replaces header
        /// analysis, analysis and preview, because it needs none of the header context keys.
        /// </summary>
        private Pipeline.Pipeline Create3DCloudSpoolingPipeline()
        {
            var pipeline = stepFactory.Create<SerialPipelineStepGroup>(

                // parse the sent job
                stepFactory.Create<ParallelPipelineStepGroup>(
                    stepFactory.Create<SerialPipelineStepGroup>(
                        stepFactory.Create<Job3DAnalysisStep>(),
                        stepFactory.Create<ParallelPipelineStepGroup>(
                            stepFactory.Create<SaveJobInfoStep>(),
                            stepFactory.Create<SaveJobDataStep>()
                            )
                        ),
                    stepFactory.Create<GetAccessTokenStep>()
                    ),
                stepFactory.Create<ParallelPipelineStepGroup>(
                    stepFactory.Create<SendJobTicketStep>(),
                    stepFactory.Create<ClearJobReceivingCacheStep>()
                    )
            );

            return new Pipeline.Pipeline(Guid.NewGuid(), pipeline);
        }

        /// <summary>
        /// Header analysis, analysis and saving the job info run in order, in a parallel group with
        /// the token step. SendJobTicketStep is the last member of the outer serial group, not of
        /// the parallel group, despite its indentation.
        /// </summary>
        private Pipeline.Pipeline CreateSpoolingPipeline()
        {
            var pipeline = stepFactory.Create<SerialPipelineStepGroup>(

                // parse the sent job
                stepFactory.Create<ParallelPipelineStepGroup>(
                    stepFactory.Create<SerialPipelineStepGroup>(
                        stepFactory.Create<JobHeaderAnalysisStep>(),
                        stepFactory.Create<JobAnalysisStep>(),
                        stepFactory.Create<SaveJobInfoStep>()
                        ),
                        stepFactory.Create<GetAccessTokenStep>()
                    ),
                    stepFactory.Create<SendJobTicketStep>()
            );


            return new Pipeline.Pipeline(Guid.NewGuid(), pipeline);
        }

        /// <summary>
        /// The token step comes first and has CancelPipelineOnError set to true. Header analysis
        /// and then analysis run in one serial branch beside SendJobDataStep. SendJobInfoStep
        /// follows after the analysed properties are written to the JobInfo, and the cache is
        /// cleared last.
        /// </summary>
        private Pipeline.Pipeline CreateClientNonSpoolingPipeline()
        {
            var pipeline = stepFactory.Create<SerialPipelineStepGroup>(

                stepFactory.Create<GetAccessTokenStep>(),

                stepFactory.Create<ParallelPipelineStepGroup>(
                    stepFactory.Create<SerialPipelineStepGroup>(
                        stepFactory.Create<JobHeaderAnalysisStep>(),
                        stepFactory.Create<JobAnalysisStep>()
                        ),
                    stepFactory.Create<SendJobDataStep>()
                    ),

                stepFactory.Create<SendJobInfoStep>(),
                
                stepFactory.Create<ClearJobReceivingCacheStep>()
            );

            return new Pipeline.Pipeline(Guid.NewGuid(), pipeline);
        }

        /// <summary>
        /// 3D counterpart of the spooling chain: Job3DAnalysisStep then SaveJobInfoStep, in
        /// parallel with the token step, with SendJobTicketStep again last in the outer serial
        /// group.
        /// </summary>
        private Pipeline.Pipeline Create3DSpoolingPipeline()
        {
            var pipeline = stepFactory.Create<SerialPipelineStepGroup>(
                stepFactory.Create<ParallelPipelineStepGroup>(
                    stepFactory.Create<SerialPipelineStepGroup>(
                        stepFactory.Create<Job3DAnalysisStep>(),
                        stepFactory.Create<SaveJobInfoStep>()
                        ),
                        stepFactory.Create<GetAccessTokenStep>()
                    ),
                    stepFactory.Create<SendJobTicketStep>()
            );

            return new Pipeline.Pipeline(Guid.NewGuid(), pipeline);
        }

        /// <summary>
        /// Like the 2D client chain, but Job3DAnalysisStep alone sits beside SendJobDataStep.
        /// </summary>
        private Pipeline.Pipeline Create3DClientNonSpoolingPipeline()
        {
            var pipeline = stepFactory.Create<SerialPipelineStepGroup>(


                stepFactory.Create<GetAccessTokenStep>(),

                stepFactory.Create<ParallelPipelineStepGroup>(
                        stepFactory.Create<Job3DAnalysisStep>(),
                        stepFactory.Create<SendJobDataStep>()
                    ),

                    stepFactory.Create<SendJobInfoStep>(),

                    stepFactory.Create<ClearJobReceivingCacheStep>()
             );

            return new Pipeline.Pipeline(Guid.NewGuid(), pipeline);
        }

        /// <summary>
        /// There are no token, send or ticket steps here: the job is analysed, its info is saved
        /// through SaveEmergencyJobInfoStep, and the user is notified. Any job that is not a
        /// JobInfo3D takes the 2D branch, which keeps header analysis before JobAnalysisStep
        /// because the latter's Validate needs JobPropertiesFromHeader.
        /// </summary>
        private Pipeline.Pipeline CreateEmergencyPrintPipeline(bool is3DJob)
        {
            var pipeline = stepFactory.Create<SerialPipelineStepGroup>(
                is3DJob
                    ? stepFactory.Create<Job3DAnalysisStep>()
                    : stepFactory.Create<SerialPipelineStepGroup>(
                        stepFactory.Create<JobHeaderAnalysisStep>(),
                        stepFactory.Create<JobAnalysisStep>()),
                stepFactory.Create<SaveEmergencyJobInfoStep>(),
                stepFactory.Create<NotifyUserAboutEmergencyPrintStep>()
                );

            return new Pipeline.Pipeline(Guid.NewGuid(), pipeline);
        }
    }
}
