/*
 * A list of header modifications, together with an optional insertion line prefix.
 */
namespace Spooler.JobModification.HeaderModification
{
    public interface IHeaderModificationGroup
    {
        List<HeaderModification> Modifications { get; }
        string? InsertionLinePrefix { get; }

    }
}
