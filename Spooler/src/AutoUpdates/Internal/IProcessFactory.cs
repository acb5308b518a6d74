/*
 * Contract that creates a Process object for a given executable.
 */
using System.Diagnostics;

namespace Spooler.AutoUpdates.Internal
{
    internal interface IProcessFactory
    {
        Process Create(string executable);
    }
}
