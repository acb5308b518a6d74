/*
 * Builds a runnable Pipeline for a given context.
 */
using Pipeline.Context;

namespace Pipeline
{
    public interface IPipelineFactory
    {
        Pipeline Create(IPipelineContext context);
    }
}
