/*
 * Lists the outcomes that a job delivery can end with.
 */
namespace Ipp.Server.JobDelivery
{
    public enum SendJobStatus
    {
        Completed,
        Aborted,
        Canceled,
        ProcessingFailed
    }
}
