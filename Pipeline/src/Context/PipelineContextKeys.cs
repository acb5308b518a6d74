/*
 * Shared string keys for the context's item dictionary; each key's value is its constant's own
 * name.
 */
using Pipeline.Steps;

namespace Pipeline.Context
{
    public static class PipelineContextKeys
    {
        public const string JobInfo = nameof(JobInfo);
        public const string AccessToken = nameof(AccessToken);
        public const string JobPropertiesFromHeader = nameof(JobPropertiesFromHeader);
        public const string ErrorCode = nameof(ErrorCode);
    }
}
