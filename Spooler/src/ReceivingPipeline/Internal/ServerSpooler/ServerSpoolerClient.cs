using System.Net.Http;
using WelsaRio.Api.Spooler.Models;

namespace Spooler.ReceivingPipeline.Internal.ServerSpooler
{
    /// <summary>
    /// Auto-generated client for communication with server spooler.
    /// </summary>
    internal class ServerSpoolerClient : WelsaRio.Api.Spooler.Spooler
    {
        /// <summary>
        /// Default ctor.
        /// </summary>
        public ServerSpoolerClient(IHttpClientFactory httpClientFactory) : base(httpClientFactory.CreateClient(nameof(ServerSpoolerClient)))
        {
        }
    }
}
