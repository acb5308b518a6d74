/*
 * Raised when a critical step fails or finds an invalid context, after the pipeline has been
 * cancelled.
 */
using System;

namespace Pipeline
{
    public class PipelineFailedException : Exception
    {
        public PipelineFailedException() { }

        public PipelineFailedException(string message)
            : base(message) { }

        public PipelineFailedException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
