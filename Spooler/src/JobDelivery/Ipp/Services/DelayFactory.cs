/*
 * Wraps Task.Delay behind IDelayFactory; the task is cancelled if the token fires before the delay
 * ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobDelivery.Ipp.Services
{
    class DelayFactory : IDelayFactory
    {
        public Task CreateDelayAsync(TimeSpan delayLength, CancellationToken cancellationToken)
        {
            return Task.Delay(delayLength, cancellationToken);
        }
    }
}
