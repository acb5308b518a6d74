using Spooler.Domain;
using Job = WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Extensions
{
    /// <summary>
    /// Dedicated extension for <see cref="ResultCode"/>.
    /// </summary>
    public static class PrintResultExtensions
    {
        /// <summary>
        /// Converts <see cref="ResultCode"/> to <see cref="Job.PrintStatus"/>.
        /// </summary>
        /// <param name="printResult">The spooler's result.</param>
        /// <returns>The server's result.</returns>
        public static Job.PrintStatus ToPrintStatus(this ResultCode printResult)
        {
            // Any result code not listed here is reported to the server as a print failure.
            return printResult switch
            {
                ResultCode.Success => Job.PrintStatus.Printed,
                ResultCode.PageCounterFailed => Job.PrintStatus.PageCounterFailed,
                ResultCode.Failure => Job.PrintStatus.PrintFailed,
                _ => Job.PrintStatus.PrintFailed
            };
        }
    }
}
