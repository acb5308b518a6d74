/*
 * Abstracts waiting for a given time span, with cancellation, behind an interface.
 */
namespace Spooler.JobDelivery.Ipp.Services
{
    public interface IDelayFactory
    {
        Task CreateDelayAsync(TimeSpan delayLength, CancellationToken cancellationToken);
    }
}
