namespace Ipp.Server
{
    using Ipp.Core.Jobs;

    /// <summary>
    /// Hands a job and its data stream to delivery.
    /// </summary>
    public interface IJobSender
    {
        /// <summary>
        /// Send job.
        /// </summary>
        /// <param name="printJob">The Job metadata.</param>
        /// <param name="data">Job data.</param>
        /// <param name="username">Job's username.</param>
        /// <param name="password">Job's username's password.</param>
        /// <returns>Task with boolean if job finished correctly.</returns>
        Task<bool> SendJob(Job printJob, Stream data, string username, string password = "");
    }
}
