/*
 * Declares one call that yields the database path as a string.
 */
namespace Spooler.Persistence
{
    public interface IDbPathResolver
    {
        string CreatePath();
    }
}
