/*
 * Generated JobService client bound to an injected HttpClient, registered with a 30-second timeout
 * and no base-URI rewriting.
 */
using System.Net.Http;
using WelsaRio.Api.JobService;

namespace Spooler.JobServiceCommunication
{
    internal class FreeformJobServiceClient : WelsaRio.Api.JobService.JobService, IFreeformJobServiceClient
    {
        public FreeformJobServiceClient(HttpClient httpClient) : base()
        {
            HttpClient = httpClient;
        }
    }
}
