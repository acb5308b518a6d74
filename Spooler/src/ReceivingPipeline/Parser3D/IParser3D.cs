/*
 * Parses a 3D job file, together with an image path, into properties that may be null.
 */
using System.Threading;
using System.Threading.Tasks;
using Spooler.Domain;

namespace Spooler.ReceivingPipeline.Parser3D
{
    public interface IParser3D
    {
        Task<PrintJobProperties3D?> Parse(string pathToJob, string pathToImage, CancellationToken cancellationToken);
    }
}
