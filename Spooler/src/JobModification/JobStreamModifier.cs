/*
 * Starts an external parser process to resize, reorient or page-limit a 2D job. The job goes to
 * the parser's standard input, and the result comes back from its standard output. If the job is
 * 3D, no language is supported, or nothing is requested, the job's own data is returned with a
 * completed task and no process. Otherwise both streams are wrapped in HexStream, and the returned
 * modification holds the copy task, the output stream and the process. Standard error lines are
 * logged at trace level.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.ParserProcessWrapper;

namespace Spooler.JobModification;

internal class JobStreamModifier : IJobStreamModifier
{
    /// <summary>
    /// A job is supported when at least one of its languages is in this list.
    /// </summary>
    private static readonly IReadOnlyCollection<JobLanguage> supportedJobLanguages = new List<JobLanguage>
    {
        JobLanguage.Pcl,
        JobLanguage.PclXl,
        JobLanguage.Xps,
    };

    private readonly ILogger<JobStreamModifier> logger;
    private readonly IParserExecutableSelector parserExecutableSelector;

    public JobStreamModifier(IParserExecutableSelector parserExecutableSelector, ILogger<JobStreamModifier> logger)
    {
        this.parserExecutableSelector = parserExecutableSelector;
        this.logger = logger;
    }

    public StreamJobModification ModifyJobStream(Job job, ModificationByParser modification)
    {
        logger.LogInformation("Job modification for job {JobId} requested with modifications {@Modifications}",
            job.Info.Id, modification);
        if (job.Info is not JobInfo2D jobInfo)
        {
            logger.LogWarning("Trying to modify 3D job {JobId} and that is not supported", job.Info.Id);
            return new StreamJobModification(Task.CompletedTask, job.Data);
        }


        if (!IsSupportedJobLanguage(jobInfo.Properties.JobLanguages))
        {
            logger.LogWarning("The format {@JobLanguages} of this job {JobId} is not supported by the stream modifier",
                jobInfo.Properties.JobLanguages, job.Info.Id);
            return new StreamJobModification(Task.CompletedTask, job.Data);
        }

        if (ModificationNeedn̛tBeDone(modification))
        {
            logger.LogInformation("Job {JobId} is not eligible for stream modification by parser", job.Info.Id);
            return new StreamJobModification(Task.CompletedTask, job.Data);
        }

        var (executable, version) = parserExecutableSelector.GetParserExecutable();
        var info = new ProcessStartInfo(executable)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        BuildModifierArguments(jobInfo, modification, info.ArgumentList);

        var process = new Process { StartInfo = info};
        // Each line from standard error is logged as it arrives.
        process.ErrorDataReceived += (sender, args) => logger.LogTrace("Data received from stream modifier executable {Data}", args.Data);

        logger.LogInformation("Starting job stream modifier at {ModifierPath} with arguments {@ModifierArguments}", executable, info.ArgumentList);
        process.Start();
        // Error reading starts right after Start, so the ErrorDataReceived handler gets standard
        // error lines.
        process.BeginErrorReadLine();

        // WriteToParser starts at once and runs while the caller reads standard output. The caller
        // must await its task to see copy failures.
        return new StreamJobModification(
            WriteToParser(process, job.Info.Id, job.Data),
            new HexStream(process.StandardOutput.BaseStream),
            process);
    }

    public static void BuildModifierArguments(JobInfo2D job, ModificationByParser modification,
        ICollection<string> args)
    {
        // A full argument list might read: modify --correlation-id <guid> --languages Pcl Pjl
        // --long-edge 297 --short-edge 210 --orientation Landscape --page-from 2 --page-to 5.
        args.Add("modify");

        args.Add("--correlation-id");
        // The current ActivityId, so the parser's logs can be matched to this job.
        args.Add($"{Trace.CorrelationManager.ActivityId}");
        
        args.Add("--languages");
        // One argument per language, for example "Pcl" "Pjl".
        foreach (var jobLanguage in job.Properties.JobLanguages)
        {
            args.Add(jobLanguage.ToString());
        }

        if (modification.Resize is { } resize)
        {
            args.Add("--long-edge");
            // Invariant culture keeps the decimal separator fixed whatever the host locale.
            args.Add(resize.LongEdge.ToString(System.Globalization.CultureInfo.InvariantCulture));
            args.Add("--short-edge");
            args.Add(resize.ShortEdge.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // For Unset the result is null, so no orientation arguments are added.
        var orientation = ConvertPageOrientationModification(modification.Reorient);
        if (orientation is not null)
        {
            args.Add("--orientation");
            args.Add(orientation);
        }

        // Each end of the page range is optional and becomes its own flag.
        if (modification.ApplyPageRange?.First is { } firstApplyPageRange)
        {
            args.Add("--page-from");
            args.Add(firstApplyPageRange.ToString());
        }

        if (modification.ApplyPageRange?.Last is { } lastApplyPageRange)
        {
            args.Add("--page-to");
            args.Add(lastApplyPageRange.ToString());
        }
    }

    private static bool ModificationNeedn̛tBeDone(ModificationByParser modification)
    {
        // True only when there is no resize, orientation is Unset and the page range is unbounded.
        // In that case the job passes through unchanged.
        return modification is
        {
            Resize: null,
            Reorient: PageOrientation.Unset
        } && modification.ApplyPageRange.IsUnbounded();
    }

    private static bool IsSupportedJobLanguage(IEnumerable<JobLanguage> jobLanguages)
    {
        return supportedJobLanguages.Intersect(jobLanguages).Any();
    }

    private static string? ConvertPageOrientationModification(PageOrientation? orientation)
    {
        // Any other value, including null, throws.
        return orientation switch
        {
            PageOrientation.Unset => null,
            PageOrientation.Portrait => "Portrait",
            PageOrientation.Landscape => "Landscape",
            _ => throw new ArgumentOutOfRangeException(nameof(orientation), orientation, null)
        };
    }

    private async Task WriteToParser(Process process, Guid jobId, Stream jobStream)
    {
        logger.LogInformation("Writing job {JobId} to standard input of the job modifier", jobId);
        await using var hexedProcessInputStream = new HexStream(process.StandardInput.BaseStream);
        // Copies the whole job into the parser's input through the HexStream wrapper, which is
        // disposed when the copy ends.
        await jobStream.CopyToAsync(hexedProcessInputStream);
        logger.LogInformation("Finished writing job {JobId} to standard input of the job modifier", jobId);
    }
}
