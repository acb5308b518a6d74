/*
 * String keys in the Update namespace. nameof makes each value equal its constant's name, so
 * PreviousVersionPath holds PreviousVersionPath and a rename keeps both in step.
 */
namespace SpoolerUpdater.Update
{
  internal static class PipelineKeys
  {
    internal const string PreviousVersionPath = nameof(PreviousVersionPath);
    internal const string NextVersionPath = nameof(NextVersionPath);
    internal const string PreviousVersion = nameof(PreviousVersion);

    internal const string SpoolerPort = nameof(SpoolerPort);

    internal const string PreviousJobStorePath = nameof(PreviousJobStorePath);
    internal const string NewJobStorePath = nameof(NewJobStorePath);
  }
}
