/*
 * Contract that runs an executable given by path and returns a bool.
 */
namespace Spooler.AutoUpdates.Internal
{
    internal interface IUpdateExecutor
    {
        bool Execute(string executablePath);
    }
}
