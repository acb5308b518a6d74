/*
 * Record for a find-and-replace pair; the parameterless form gives null strings and
 * AddWhenNotFound true.
 */
namespace Spooler.Domain
{
    public record PjlReplace(string? Find, string? Replace, bool AddWhenNotFound = true)
    {
        public PjlReplace() : this(null, null, true)
        {
        }
    }
}
