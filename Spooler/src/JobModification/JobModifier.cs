/*
 * Rewrites a 2D print job chunk by chunk while passing it to the caller's output callback, and can
 * also save each written chunk to a dump file. Modify sets the request and a wrapped callback
 * first, then Initialize prepares the header modifier and dump file, and then WriteModifiedJob
 * streams the job. In the first chunk, any PJL header and XCPT ticket are rewritten or injected.
 * Later chunks go through the header modifier only while it reports that modification is needed.
 * Flush closes the dump file, so the dump is never shared between calls to Modify.
 */
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.JobModification.HeaderModification;
using Spooler.JobModification.XcptModification;
using Spooler.Options;

namespace Spooler.JobModification;

public class JobModifier : IJobModifier
{
    private readonly IHeaderModifier headerModifier;
    private readonly IOptionsModifiedMonitor<JobDeliveryOptions> jobDeliveryOptionsMonitor;
    protected readonly ILogger<JobModifier> logger;
    private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;
    private readonly IXcptModifier xcptModifier;
    /// <summary>
    /// Null when no dump path is configured or the file could not be opened, so every write to it
    /// uses the null-conditional operator.
    /// </summary>
    private FileStream? modifiedJobDumpFile;

    /// <summary>
    /// Set by Modify before Initialize runs, because header initialization and every later step
    /// read it.
    /// </summary>
    protected PrintRequest request;
    /// <summary>
    /// Holds the wrapped callback built in Modify, and is null again after Dispose.
    /// </summary>
    protected Action<byte[]>? writeOutput;

    public JobModifier(IOptionsModifiedMonitor<JobDeliveryOptions> jobDeliveryOptionsMonitor,
        IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
        IHeaderModifier headerModifier,
        IXcptModifier xcptModifier,
        ILogger<JobModifier> logger)
    {
        this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        this.jobDeliveryOptionsMonitor = jobDeliveryOptionsMonitor;
        this.headerModifier = headerModifier;
        this.xcptModifier = xcptModifier;
        this.logger = logger;
    }

    public virtual void Dispose()
    {
        writeOutput = null;
        modifiedJobDumpFile?.Dispose();
    }


    public async Task Modify(PrintRequest request, Stream jobData, Action<byte[]> writeOutput)
    {
        // Each chunk goes to the dump file before it goes to the caller.
        this.writeOutput = (buffer) =>
        {
            modifiedJobDumpFile?.Write(buffer, 0, buffer.Length);
            modifiedJobDumpFile?.Flush(true); // we need flush here so the data do not stay cached and job can be aborted immediately
            writeOutput(buffer);
        };

        this.request = request;
        // Initialize may return a different stream, and only that stream is read.
        var initializedJobData = Initialize(jobData);
        await WriteModifiedJob(initializedJobData).ConfigureAwait(false);
        // Closing the dump here means a finished job's file is complete even if Dispose comes
        // later.
        Flush();
    }

    protected virtual Stream Initialize(Stream jobData)
    {
        headerModifier.Initialize(request);

        // Dumping is off when PrintedJobPath is null, empty or whitespace.
        if (!string.IsNullOrWhiteSpace(jobDeliveryOptionsMonitor.CurrentValue.PrintedJobPath))
        {
            var dumpDirectory = jobDeliveryOptionsMonitor.CurrentValue.PrintedJobPath;
            // The name is the job GUID plus a local timestamp, for example
            // "<guid>_20240101093015.prn".
            modifiedJobDumpFile = OpenModifiedJobDumpFile(dumpDirectory,
                $"{request.PrintJob.JobGuid}_{DateTime.Now.ToString("yyyyMMddhhmmss")}.prn");
        }

        return jobData;
    }

    private FileStream? OpenModifiedJobDumpFile(string printedJobPath, string fileName)
    {
        try
        {
            logger.LogInformation("Persisting printed job to {PrintedJobPath}.", printedJobPath);
            if (!Directory.Exists(printedJobPath))
            {
                Directory.CreateDirectory(printedJobPath);
            }
            
            // CreateNew throws if the file already exists; the catch below turns that, or any
            // directory error, into a warning and a null stream, and the job still prints without
            // a dump.
            return File.Open(Path.Combine(printedJobPath, fileName), FileMode.CreateNew, FileAccess.Write);
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "Could not open printed job file {PrintedJobPath}", printedJobPath);
            return null;
        }
    }

    private async Task WriteModifiedJob(Stream jobData)
    {
        // One buffer is reused for every read, so each write passes only the first readBytes bytes
        // of it.
        var buffer = new byte[spoolerOptionsMonitor.CurrentValue.BufferSize];
        var bufferNumber = 0;
        while (await jobData.ReadAsync(buffer).ConfigureAwait(false) is var readBytes and > 0)
        {
            // Only the first chunk is searched for a PJL header or XCPT ticket, so these must lie
            // entirely within the first BufferSize bytes.
            if (bufferNumber++ == 0)
            {
                WriteFirstModifiedBuffer(buffer, readBytes);
                continue;
            }

            WriteModifiedBuffer(buffer, 0, readBytes);
        }

        // Sends whatever the header modifier still holds after the last chunk.
        FinishModification();

        if (request.NeedAddPjl())
        {
            // Closes the PJL wrapper opened by GetPjlBeforeXcpt with an end-of-job command and the
            // PJL start sequence.
            WriteOutput(request.Printer.JobEncoding.GetBytes("\x1b%-12345X@PJL EOJ\n\x1b%-12345X"));
        }
    }

    private void WriteFirstModifiedBuffer(byte[] buffer, int readBytes)
    {
        // A range of (0, 0) means there is no ticket, so the rest of the buffer starts at 0.
        var xcptRange = new XcptRange(0, 0);
        if (request.PrintJob.JobLanguages.Contains(JobLanguage.Xcpt))
        {
            xcptRange = buffer.FindXcpt();
        }
        else if (request.NeedAddXcpt() && !request.NeedAddPjl())
        {
            // The injected ticket follows the job's first PJL line, so the body goes on after it.
            xcptRange = new XcptRange(0, buffer.PositionOfSecondPjlLine());
        }

        // The order is fixed: the header part, then the ticket, then the body after the ticket.
        WriteModifiedPjlBeforeXcpt(buffer, xcptRange);
        WriteModifiedXcpt(buffer, xcptRange);
        WriteModifiedRestOfBuffer(buffer, readBytes, xcptRange.EndPosition);
    }

    private void WriteModifiedPjlBeforeXcpt(byte[] buffer, XcptRange xcptRange)
    {
        var pjlBeforeXcpt = GetPjlBeforeXcpt(buffer, xcptRange);
        if (pjlBeforeXcpt.Length == 0)
        {
            return;
        }

        WriteOutput(headerModifier.Modify(pjlBeforeXcpt));
    }

    private byte[] GetPjlBeforeXcpt(byte[] buffer, XcptRange xcptRange)
    {
        // For an injected wrapper, the PJL start sequence and a JOB line come first, whatever the
        // buffer holds.
        if (request.NeedAddPjl())
        {
            return request.Printer.JobEncoding.GetBytes("\x1B%-12345X@PJL JOB\n");
        }

        if (request.PrintJob.JobLanguages.Contains(JobLanguage.Xcpt))
        {
            // Everything before the ticket, for example the PJL lines ahead of "@PJL XCPT".
            return buffer.SubArray(0, xcptRange.StartPosition);
        }

        if (request.NeedAddXcpt())
        {
            // Only the job's first PJL line, which is written before the injected ticket.
            return buffer.SubArray(0, buffer.PositionOfSecondPjlLine());
        }

        return new byte[] { };
    }

    protected virtual void WriteOutput(byte[] buffer)
    {
        // writeOutput is only set while Modify runs.
        writeOutput!.Invoke(buffer);
    }

    private void WriteModifiedXcpt(byte[] buffer, XcptRange xcptRange)
    {
        var xcptInJob = new XcptInJob(string.Empty, false);
        if (request.PrintJob.JobLanguages.Contains(JobLanguage.Xcpt))
        {
            xcptInJob = buffer.GetXcptFromBuffer(xcptRange);
        }
        else if (request.NeedAddXcpt())
        {
            // Injects a minimal ticket with empty job-template attributes, marked as PJL-wrapped,
            // for the XCPT modifier to fill from the request.
            xcptInJob = new XcptInJob(
                """<?xml version="1.0" encoding="UTF-8"?><!DOCTYPE xpif SYSTEM "xpif-v02052.dtd"><xpif version = "1.0" cpss-version="2.05" xml:lang="en"><job-template-attributes /></xpif>""", true);
        }

        // Nothing is written when IsEmpty reports no ticket.
        if (xcptInJob.IsEmpty)
        {
            return;
        }

        var modifiedXcpt = xcptModifier.ModifyXcpt(xcptInJob, request);
        WriteOutput(request.Printer.JobEncoding.GetBytes(modifiedXcpt));
    }

    private void WriteModifiedRestOfBuffer(byte[] buffer, int readBytes, int xcptEndPosition)
    {
        if (request.NeedAddPjl())
        {
            // Names the job's single language, for example Pcl becomes "@PJL ENTER
            // LANGUAGE=PCL\n".
            var jobLanguageCommand =
                "@PJL ENTER LANGUAGE=" + request.PrintJob.JobLanguages.First().ToString().ToUpperInvariant() + "\n";
            var headerWithCommandApplied = headerModifier.Modify(request.Printer.JobEncoding.GetBytes(jobLanguageCommand));
            WriteOutput(headerWithCommandApplied);
            if (buffer.StartsWithPjlStartSequence())
            {
                // The injected header already wrote the start sequence, so the job's own 9-byte
                // copy is skipped. Here xcptEndPosition is 0, because NeedAddPjl needs a single
                // non-XCPT language, so the body starts at 9.
                xcptEndPosition += "\x1b%-12345X".Length;
            }
        }


        WriteModifiedBuffer(buffer, xcptEndPosition, readBytes - xcptEndPosition);
    }

    private void WriteModifiedBuffer(byte[] buffer, int fromPosition, int length)
    {
        var restOfBuffer = buffer.SubArray(fromPosition, length);
        // Once the header modifier no longer needs changes, bytes are passed on unchanged.
        if (headerModifier.ModificationNeeded)
        {
            var modifiedBuffer = headerModifier.Modify(restOfBuffer);
            WriteOutput(modifiedBuffer);
            return;
        }

        WriteOutput(restOfBuffer);
    }

    private void FinishModification()
    {
        var remainingBuffer = headerModifier.GetRestOfBuffer();
        if (remainingBuffer.Length == 0)
        {
            return;
        }

        WriteOutput(remainingBuffer);
    }

    public virtual void Flush()
    {
        modifiedJobDumpFile?.Close();
        // Setting the field to null makes a later Dispose or Flush a no-op for the file.
        modifiedJobDumpFile = null;
    }
}
