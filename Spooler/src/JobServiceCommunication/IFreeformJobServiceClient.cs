using WelsaRio.Api.JobService;

namespace Spooler.JobServiceCommunication
{
    /// <summary>
    /// A job service client whose BaseUri the caller sets, for talking to one chosen site server
    /// instead of the one the site server provider selects.
    /// </summary>
    public interface IFreeformJobServiceClient : IJobService
    {
    }
}
