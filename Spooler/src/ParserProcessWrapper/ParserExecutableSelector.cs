/*
 * Works out where the parser executable lives and which directory it should run in. It uses the
 * configured path when one is set and the current directory otherwise, and it throws IOException
 * when no file exists at the resulting path.
 */
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Options;
using Spooler.Options;

namespace Spooler.ParserProcessWrapper;

internal class ParserExecutableSelector : IParserExecutableSelector
{
    private readonly IFileSystem fileSystem;
    private readonly JobReceivingOptions options;

    public ParserExecutableSelector(IFileSystem fileSystem, IOptions<JobReceivingOptions> options)
    {
        this.fileSystem = fileSystem;
        this.options = options.Value;
    }

    public (string ExecutablePath, string ExecutableDirectory) GetParserExecutable()
    {
        // Interpolating null adds nothing, so the name is Parser.exe on Windows and Parser on
        // other platforms.
        var executableName = $"Parser{(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ".exe" : null)}";

        var currentDirectoryPath = fileSystem.Path.Combine(fileSystem.Directory.GetCurrentDirectory(), executableName);

        var parserPath = currentDirectoryPath;
        if (!string.IsNullOrWhiteSpace(options.PathToParser))
        {
            // A rooted setting is used as given, while a relative one is resolved under the
            // current directory. The executable name is appended in both cases.
            parserPath = fileSystem.Path.IsPathRooted(options.PathToParser)
                ? fileSystem.Path.Combine(options.PathToParser, executableName)
                : fileSystem.Path.Combine(fileSystem.Directory.GetCurrentDirectory(), options.PathToParser, executableName);
        }

        if (!fileSystem.File.Exists(parserPath))
        {
            throw new IOException($"Parser was not found at {parserPath}");
        }

        // The working directory is the folder that holds the parser itself.
        var workingDirectory = Path.GetDirectoryName(parserPath);

        return (parserPath, workingDirectory);
    }
}
