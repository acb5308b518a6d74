/*
 * Builds the list of header modification groups for a print request.
 */
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification
{
    public interface IHeaderModificationFactory
    {
        List<IHeaderModificationGroup> Create(PrintRequest request);
    }
}
