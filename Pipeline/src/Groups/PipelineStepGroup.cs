/*
 * Base for steps that contain child steps. The factory assigns the children, and subclasses decide
 * how they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Pipeline.Steps;

namespace Pipeline.Groups
{
    public abstract class PipelineStepGroup : PipelineStep
    {
        protected PipelineStepGroup(ILogger logger) : base(logger)
        {
            this.Steps = Array.Empty<PipelineStep>();
        }
        
        /// <summary>
        /// The group counts as critical when any child is; an empty group gives false.
        /// </summary>
        public override bool CancelPipelineOnError => this.Steps.Any(step => step.CancelPipelineOnError);
        
        /// <summary>
        /// Lets the group report Canceled when the token fired during its run.
        /// </summary>
        protected override bool CancelWhenRequested => true;
        
        public IReadOnlyCollection<PipelineStep> Steps { get; internal set; }
    }
}
