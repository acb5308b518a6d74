/*
 * Runs the external parser in two modes, parse and render, for a job file on disk. Each method
 * checks its inputs and has the factory build start info from a mode word and flag arguments. It
 * then runs that through the async executor under a timeout from the analysis options and judges
 * the outcome by the exit code. Analysis turns standard output into properties through the output
 * parser, while rendering only reports success. Failures are logged and returned as null or false,
 * except for exceptions other than cancellation, which come from the executor unhandled.
 */
using System.Diagnostics;
using System.IO.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Domain;
using Spooler.Options;
using Spooler.Processes.Async;

namespace Spooler.ParserProcessWrapper;

internal class ParserProcess : IParserProcess
{
    private readonly IAsyncProcessExecutor asyncProcessExecutor;
    private readonly IFileSystem fileSystem;
    private readonly ILogger logger;
    private readonly JobAnalysisOptions options;
    private readonly IOutputParser outputParser;
    private readonly IParserProcessFactory parserFactory;

    public ParserProcess(IFileSystem fileSystem,
        IParserProcessFactory parserFactory,
        IOutputParser outputParser,
        IAsyncProcessExecutor asyncProcessExecutor,
        IOptions<JobAnalysisOptions> options,
        ILogger<ParserProcess> logger)
    {
        this.fileSystem = fileSystem;
        this.parserFactory = parserFactory;
        this.outputParser = outputParser;
        this.asyncProcessExecutor = asyncProcessExecutor;
        this.options = options.Value;
        this.logger = logger;
    }

    /// <summary>
    /// Returns null for a missing file, no languages, start info that could not be built, a nonzero
    /// exit or cancellation. A zero exit always yields properties, which are defaults if the output
    /// holds no valid JSON.
    /// </summary>
    public async Task<PrintJobProperties?> AnalyzeJob(string pathToJob, IEnumerable<JobLanguage> jobLanguages, CancellationToken cancellationToken, bool skipColorAnalysis = false)
    {
        if (!fileSystem.File.Exists(pathToJob))
        {
            logger.LogWarning("Path {PathToJob} is invalid, job does not exist. Parsing failed and returning default values.", pathToJob);
            return null;
        }

        if (jobLanguages == null || !jobLanguages.Any())
        {
            logger.LogWarning("Job languages not supplied. Parsing failed and returning default values.");
            return null;
        }

        // Languages are joined by spaces in their ToString form, and the job path is quoted so
        // spaces in it survive. When skipColorAnalysis is false the last argument is empty, which
        // only adds a trailing space to the command line.
        var processStartInfo = parserFactory.CreateParserProcess("parse",
            $"--input \"{pathToJob}\"",
            $"--languages {string.Join(" ", jobLanguages)}",
            $"--correlation-id {Trace.CorrelationManager.ActivityId}",
            skipColorAnalysis ? "--skip-color-analysis" : "");
        if (processStartInfo == null)
        {
            logger.LogWarning("Could not create the parser process. Using the default value instead");
            return null;
        }

        try
        {
            // An OperationCanceledException from here, whether caused by the timeout or by the
            // caller's token, ends as null below. Other exceptions reach the caller.
            var result = await asyncProcessExecutor.ExecuteProcess(processStartInfo, options.ParserProcessTimeout, cancellationToken);

            logger.LogInformation("Parsing finished took {ParserRunTime}", result.RunTime);

            if (result.ExitCode == 0)
            {
                return outputParser.Parse(result.StandardOutput);
            }

            logger.LogWarning("The parser process exited with code {ExitCode}", result.ExitCode);
        }
        catch (OperationCanceledException)
        {
            logger.LogWarning("Parsing process failed, it did not finish within {Timeout}", options.ParserProcessTimeout);
        }

        return null;
    }

    /// <summary>
    /// Returns true only when the renderer exits with code 0. The output file itself is never
    /// checked, and dpi is passed through as given.
    /// </summary>
    public async Task<bool> RenderJobPreview(string pathToJob, string outputPath, IEnumerable<JobLanguage> jobLanguages, int dpi, CancellationToken cancellationToken)
    {
        if (!fileSystem.File.Exists(pathToJob))
        {
            logger.LogWarning("Path {PathToJob} is invalid, job does not exist. Rendering failed.", pathToJob);
            return false;
        }

        if (string.IsNullOrEmpty(outputPath))
        {
            logger.LogWarning("Output path for job preview not supplied. Rendering failed.");
            return false;
        }

        if (jobLanguages == null || !jobLanguages.Any())
        {
            logger.LogWarning("Job languages not supplied. Rendering failed.");
            return false;
        }

        // Uses the same argument layout as analysis, with the output path quoted and dpi written
        // as a plain integer.
        var processStartInfo = parserFactory.CreateParserProcess("render",
            $"--input \"{pathToJob}\"",
            $"--output \"{outputPath}\"",
            $"--languages {string.Join(" ", jobLanguages)}",
            $"--dpi {dpi}",
            $"--correlation-id {Trace.CorrelationManager.ActivityId}");
        if (processStartInfo == null)
        {
            logger.LogWarning("Could not create the renderer process.");
            return false;
        }

        try
        {
            // Rendering uses its own timeout setting, separate from the parse timeout.
            var result = await asyncProcessExecutor
                .ExecuteProcess(processStartInfo, options.RendererProcessTimeout, cancellationToken);

            logger.LogInformation("Rendering finished took {RenderedRunTime}", result.RunTime);

            if (result.ExitCode == 0)
            {
                logger.LogInformation("The rendering process finished successfully");
                return true;
            }

            logger.LogWarning("The rendering process exited with code {ExitCode}", result.ExitCode);
        }
        catch (OperationCanceledException)
        {
            logger.LogWarning("Rendering process failed, it did not finish within {Timeout}", options.RendererProcessTimeout);
        }

        return false;
    }
}
