/*
 * Generated JobService client bound to an injected HttpClient whose handlers redirect each request
 * to the chosen site server.
 */
using System.Net.Http;
using WelsaRio.Api.JobService;

namespace Spooler.JobServiceCommunication
{
    internal class JobServiceClient : WelsaRio.Api.JobService.JobService
    {
        public JobServiceClient(HttpClient httpClient) : base()
        {
            HttpClient = httpClient;
        }
    }
}
