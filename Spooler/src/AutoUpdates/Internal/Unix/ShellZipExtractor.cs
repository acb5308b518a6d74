/*
 * Extracts a zip archive into a directory by running the external unzip command and reports
 * success as a boolean. The process is started, given up to three minutes, and treated as failed
 * on timeout or a non-zero exit code, with unzip's error output logged in the second case.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Spooler.AutoUpdates.Internal.Unix;

public class ShellZipExtractor : IZipExtractor
{
    private readonly ILogger<ShellZipExtractor> logger;

    public ShellZipExtractor(ILogger<ShellZipExtractor> logger)
    {
        this.logger = logger;
    }

    public bool Extract(string sourceArchive, string targetDirectory)
    {
        // "-o" makes unzip overwrite existing files without prompting, and "-d" names the target
        // directory.
        Process process = CreateProcessWithArguments("unzip", "-o", sourceArchive, "-d", targetDirectory);

        process.Start();

        // Waits at most three minutes (180000 ms). ExitCode is only read once unzip has exited,
        // since reading it from a process that is still running throws.
        if (!process.WaitForExit((int)TimeSpan.FromMinutes(3).TotalMilliseconds))
        {
            logger.LogError("Extracting {SourceArchive} did not finish within three minutes", sourceArchive);
            return false;
        }

        if (process.ExitCode != 0)
        {
            logger.LogError(
                "Extracting {SourceArchive} failed with {ExitCode} and error output {ErrorOutput}", 
                sourceArchive,
                process.ExitCode,
                process.StandardError.ReadToEnd()
            );
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each parameter goes into ArgumentList as its own argument, so paths containing spaces are
    /// not split. Standard error is redirected so it can be read into the log on failure.
    /// </summary>
    private Process CreateProcessWithArguments(string command, params string[] parameters)
    {
        var process = new Process
        {
            StartInfo = new ProcessStartInfo { 
                FileName = command, UseShellExecute = false, RedirectStandardError = true
            }
        };

        foreach (string parameter in parameters)
        {
            process.StartInfo.ArgumentList.Add(parameter);
        }

        return process;
    }
}
