/*
 * Builds the start info for one run of the parser executable, joining the given arguments into a
 * single command line. It returns null when the arguments are null or the executable cannot be
 * located.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Spooler.ParserProcessWrapper;

internal class ParserProcessFactory : IParserProcessFactory
{
    private readonly ILogger<ParserProcessFactory> logger;
    private readonly IParserExecutableSelector parserExecutableSelector;

    public ParserProcessFactory(IParserExecutableSelector parserExecutableSelector,
        ILogger<ParserProcessFactory> logger)
    {
        this.parserExecutableSelector = parserExecutableSelector;
        this.logger = logger;
    }

    public ProcessStartInfo CreateParserProcess(params string[]? arguments)
    {
        // Only an explicit null array reaches this branch; a call with no arguments gets an empty
        // array.
        if (arguments == null)
        {
            logger.LogWarning("Arguments for the parser process were null.");
            return null;
        }

        try
        {
            var (executable, workingDirectory) = parserExecutableSelector.GetParserExecutable();
            // Arguments are joined with single spaces exactly as given, so each one must carry its
            // own quoting. Shell execute is off because redirecting standard output requires it.
            return new ProcessStartInfo
            {
                FileName = executable,
                WorkingDirectory = workingDirectory,
                Arguments = string.Join(" ", arguments),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
        }
        catch (IOException ex)
        {
            // An IOException, such as the selector's missing-file error, becomes null here, while
            // other exceptions reach the caller.
            logger.LogError(ex, "Parser executable was not found");
            return null;
        }
    }
}
