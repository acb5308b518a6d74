/*
 * Receives one print job over LPR from a connection's reader and writer pipes. Start records
 * per-connection state in fields that every later step reads, so it must run first. HandleCommand
 * then reads the command byte, the queue name, the control-file subcommand and control file,
 * checks client connectivity, reads the data-file subcommand, and streams the data into the job
 * reception cache through an internal Pipe before queueing the job for the pipeline. Each accepted
 * step is answered with a 0x00 byte, and any exception is answered with 0x01.
 */
using Pipeline;
namespace Spooler.JobReception.Lpr;

using System.Buffers;
using System.IO.Pipelines;
using System.Text;
using System.Threading.Channels;
using TorleTec.Logging.Keywords;
using Domain;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Options;

internal class LprHandler : ILprHandler
{
    private readonly Client.Connections.IClientService clientService;
    private readonly JobServiceCommunication.Commands.ICommandReceivingService commandReceivingService;
    private readonly Store.IJobReceptionCache jobReceptionCache;
    private readonly ReceivingPipelineQueue.IJobReceptionQueue jobReceptionQueue;
    private readonly ILogger<LprHandler> logger;
    private readonly ILoggerFactory loggerFactory;
    /// <summary>
    /// Both monitors are read through CurrentValue on every use, so option changes take effect even
    /// in the middle of a connection.
    /// </summary>
    private readonly IOptionsModifiedMonitor<JobReceivingOptions> receivingOptionsMonitor;
    private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

    public LprHandler(
        ReceivingPipelineQueue.IJobReceptionQueue jobReceptionQueue,
        Store.IJobReceptionCache jobReceptionCache,
        JobServiceCommunication.Commands.ICommandReceivingService commandReceivingService,
        Client.Connections.IClientService clientService,
        IOptionsModifiedMonitor<JobReceivingOptions> receivingOptionsMonitor,
        IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
        ILoggerFactory loggerFactory,
        ILogger<LprHandler> logger)
    {
        this.jobReceptionQueue = jobReceptionQueue;
        this.jobReceptionCache = jobReceptionCache;
        this.logger = logger;
        this.clientService = clientService;
        this.commandReceivingService = commandReceivingService;
        this.receivingOptionsMonitor = receivingOptionsMonitor;
        this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        this.loggerFactory = loggerFactory;
    }

    private JobReceivingOptions ReceivingOptions => this.receivingOptionsMonitor.CurrentValue;
    private SpoolerOptions SpoolerOptions => this.spoolerOptionsMonitor.CurrentValue;

    private Guid jobGuid;
    private PipeReader pipeReader = PipeReader.Create(Stream.Null);
    private PipeWriter pipeWriter = PipeWriter.Create(Stream.Null);
    private DateTime receivingStarted;
    private string senderAddress = string.Empty;

    /// <summary>
    /// The result is true only when the job data was stored and queued and, unless immediate
    /// confirmation is configured, the pipeline reported success. Probes, rejections and
    /// unsupported commands all yield false.
    /// </summary>
    public Task<bool> Start(PipeReader pipeReader, PipeWriter pipeWriter, Guid jobGuid, string sourceAddress)
    {
        this.logger.LogDebug("Using encoding [" + this.receivingOptionsMonitor.CurrentValue.LprEncoding.WebName + "]");
        this.pipeReader = pipeReader;
        this.pipeWriter = pipeWriter;
        this.jobGuid = jobGuid;
        this.senderAddress = sourceAddress;
        this.receivingStarted = DateTime.UtcNow;

        return this.HandleCommand();
    }

    private async Task<bool> HandleCommand()
    {
        try
        {
            // Read LPR command in single Byte
            byte lprCommand = await this.ReadByte();

            // A zero first byte is treated as a probe with no job, and only 0x02 (receive job) is
            // handled. Any other command is logged and refused without sending any reply byte.
            switch (lprCommand)
            {
                // 0 = 0000 0000
                case 0x00:
                    this.logger.LogInformation("LPR port was accessed but no job is received");
                    return false;
                // 2 = 0000 0010
                case LprSpecialChar.ReceiveJobCommand:
                    this.logger.LogDebug("Receive job command obtained, job Guid {JobGuid} from {SenderAddress}. {LogId}", this.jobGuid, this.senderAddress, LogId.JobReception);
                    string queueName = await this.GetQueueName();

                    return await this.ReadAndForwardJobFiles(queueName);
                default:
                    this.logger.LogWarning("Unsupported command {LprByte}", lprCommand);
                    return false;
            }
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error during receiving job via LPR {JobGuid}. Rejecting job", this.jobGuid);

            // If we encounter a problem while receiving a job from LPR, we must send a rejection indication.
            await this.RejectLprCommunication();

            return false;
        }
    }

    private async Task<byte> ReadByte()
    {
        byte[] readBytes;

        using CancellationTokenSource cts = new();

        // Every single-byte read gets its own WaitForDataTimeout. When the timeout fires,
        // ReadAsync throws OperationCanceledException, which HandleCommand's catch turns into a
        // 0x01 rejection.
        cts.CancelAfter(this.ReceivingOptions.WaitForDataTimeout);

        ReadResult result;
        ReadOnlySequence<byte> buffer;

        // The loop repeats because ReadAsync can return an empty, uncompleted buffer. An empty
        // buffer that is also completed means the peer closed before sending the byte.
        do
        {
            result = await this.pipeReader.ReadAsync(cts.Token);
            buffer = result.Buffer;

            if (result.IsCanceled || (buffer.Length == 0 && result.IsCompleted))
                throw new LprException("Could not read from LPR connection, discarding job");
        }
        while (buffer.Length == 0);

        ReadOnlySequence<byte> headSequence = buffer.Slice(0, 1);

        readBytes = headSequence.ToArray();

        // Only the first byte is consumed, so the rest of the buffer is returned again by the next
        // ReadAsync.
        this.pipeReader.AdvanceTo(buffer.GetPosition(1));

        return readBytes[0];
    }

    private async Task<string> GetQueueName()
    {
        LprCommand command = new()
        {
            Code = LprSpecialChar.ReceiveJobCommand
        };

        await this.ReadCommandOperands(command);

        // The queue name line is acknowledged before anything else is read, because the LPR client
        // waits for this zero byte before sending the control-file subcommand.
        await this.SendOkToContinue();

        // Only the first operand is used, and any further operands are ignored.
        string queueName = command.Operands.ElementAt(0);

        this.logger.LogTrace("QueueName parsed {QueueName}", queueName);

        return queueName;
    }

    private async Task ReadCommandOperands(LprCommand command)
    {
        List<byte> bytes = new();
        byte readByte = 0;

        // Operands are split on space, tab and LF until an LF ends the line. For example, "lp
        // 12\n" yields "lp" and "12". Each separator adds an operand even when nothing came before
        // it, so "a  b\n" yields "a", "" and "b".
        while (readByte != LprSpecialChar.LF)
        {
            readByte = await this.ReadByte();

            switch (readByte)
            {
                case LprSpecialChar.Space:
                case LprSpecialChar.Tab:
                case LprSpecialChar.LF:
                    command.Operands.Add(this.ReceivingOptions.LprEncoding.GetString(bytes.ToArray()).Trim());
                    bytes.Clear();
                    break;
                default:
                    bytes.Add(readByte);
                    break;
            }
        }

        if (command.Operands.Count == 0)
        {
            throw new LprException($"Failed to parse command [{command}].");
        }
    }

    /// <summary>
    /// Write failures are only logged, so a rejection never throws out of HandleCommand's catch
    /// block.
    /// </summary>
    private async Task RejectLprCommunication()
    {
        byte[] badAcknowledgeBytes = { LprSpecialChar.BadAcknowledge };

        try
        {
            await this.pipeWriter.WriteAsync(badAcknowledgeBytes);
            await this.pipeWriter.FlushAsync();
        }
        catch (Exception e)
        {
            this.logger.LogWarning(e, "Failed to reject LPR communication");
        }
    }

    private async Task<bool> RejectJobWhenClientOffline()
    {
        // A job is rejected only when the command service is disconnected and offline printing is
        // also disabled.
        if (!this.commandReceivingService.IsConnected && !this.spoolerOptionsMonitor.CurrentValue.OfflinePrintEnabled)
        {
            this.logger.LogInformation("Client offline and EmergencyPrint not enabled. Rejecting job");
            await this.RejectLprCommunication();

            return true;
        }

        return false;
    }

    private async Task<bool> ReadAndForwardJobFiles(string queueName)
    {
        this.logger.LogInformation("Processing receive job command, job Guid {JobGuid} from {SenderAddress}", this.jobGuid, this.senderAddress);

        LprCommand controlFileCommand = await this.ParseReceiveJobCommand();

        // This handler accepts the control file first and the data file second. The reverse order
        // throws, which leads to a 0x01 rejection.
        if (controlFileCommand.Code != LprSpecialChar.ReceiveControlFileCommand)
        {
            throw new LprException($"Expecting control file command to be the first receive job command, instead got [{controlFileCommand}].");
        }

        // The size starts at zero. ProcessPrintJob later replaces it with the size announced in
        // the data-file command, and StoreJobData replaces that with the bytes actually received.
        long dataFileReceivedSize = 0;
        JobInfo jobInfo = await this.ReadControlFile(queueName, dataFileReceivedSize);

        // This check runs after the control file is read, so the user name and title are available
        // for the undelivered-job notification. The 0x01 byte is sent before that notification.
        if (await this.RejectJobWhenClientOffline())
        {
            await this.clientService.SendUndeliveredPrintJobNotification(jobInfo.ReceivedUserName, jobInfo.Title, WelsaRio.Api.Spooler.Models.ShowUndeliveredJobNotificationCommandErrorCode.UserOffline);

            return false;
        }

        LprCommand dataFileCommand = await this.ParseReceiveJobCommand();

        if (dataFileCommand.Code != LprSpecialChar.ReceiveDataFileCommand)
        {
            throw new LprException($"Expecting data file command to be the second receive job command, instead got [{dataFileCommand}].");
        }

        return await this.ProcessPrintJob(jobInfo, dataFileCommand);
    }

    private async Task<LprCommand> ParseReceiveJobCommand()
    {
        LprCommand command = new()
        {
            Code = await this.ReadByte()
        };

        await this.ReadCommandOperands(command);

        await this.SendOkToContinue();

        return command;
    }

    private async Task SendOkToContinue()
    {
        byte[] okAcknowledgeBytes = { LprSpecialChar.OkAcknowledge };

        await this.pipeWriter.WriteAsync(okAcknowledgeBytes);
        await this.pipeWriter.FlushAsync();
    }

    private async Task<JobInfo> ReadControlFile(string queueName, long jobSize)
    {
        this.logger.LogDebug("Parsing control file, job Guid {JobGuid} from {SenderAddress}", this.jobGuid, this.senderAddress);

        LprControlFile controlFile = new(this.loggerFactory.CreateLogger<LprControlFile>(), this.receivingOptionsMonitor);
        // Control-file lines are read until the 0x00 terminator. Bare LF bytes are skipped. Any
        // other byte is a line's command code, and its operands follow up to the next LF.
        while (true)
        {
            byte readByte = await this.ReadByte();

            if (readByte == LprSpecialChar.EndOfFile)
                break;

            switch (readByte)
            {
                case LprSpecialChar.LF:
                    break;
                default:
                    LprCommand command = new()
                    {
                        Code = readByte
                    };

                    await this.ReadCommandOperands(command);

                    controlFile.SetAttributeFromCommand(command);

                    break;
            }
        }

        // The control file is acknowledged only after its terminator has been read, and before the
        // data-file subcommand is expected.
        await this.SendOkToContinue();

        // In server mode, if ParseUserFromTitle contains the received user name (ignoring case),
        // the user is taken from the job title instead. For example, a user "SVC" and
        // ParseUserFromTitle "svc" match.
        if (this.SpoolerOptions.Mode.IsServer() &&
            !string.IsNullOrEmpty(controlFile.UserName) &&
            !string.IsNullOrEmpty(this.ReceivingOptions.ParseUserFromTitle) &&
            this.ReceivingOptions.ParseUserFromTitle.ToLowerInvariant().Contains(controlFile.UserName.ToLowerInvariant()))
        {
            controlFile.ExtractUserFromTitle();
        }

        // When the option is set, characters that XmlConvert.IsXmlChar rejects are dropped from
        // the title, one character at a time.
        string jobTitle = this.ReceivingOptions.RemoveInvalidCharactersFromJobTitle ?
            controlFile.JobTitle.Where(System.Xml.XmlConvert.IsXmlChar).Aggregate("", (current, ch) => current + ch) :
            controlFile.JobTitle;

        this.logger.LogDebug("Control file parsed successfully, job Guid {JobGuid}", this.jobGuid);

        JobInfo jobInfo = this.ConstructJobInfo(queueName, jobSize, jobTitle, controlFile);

        this.logger.LogDebug("Created job info {JobInfo}", jobInfo);

        return jobInfo;
    }

    private JobInfo ConstructJobInfo(string queueName, long jobSize, string jobTitle, LprControlFile controlFile)
    {
        // For this queue, the title and user name are re-encoded with LprEncoding and then decoded
        // as UTF-8. This recovers UTF-8 text from clients whose bytes were first read with the
        // configured encoding, provided that encoding round-trips them. The 2D branch keeps the
        // strings exactly as they were decoded.
        if (string.Equals(queueName, "TorleTec.be3D"))
        {
            return new JobInfo3D
            {
                Id = this.jobGuid,
                Title = Encoding.UTF8.GetString(this.ReceivingOptions.LprEncoding.GetBytes(jobTitle)),
                Size = jobSize,
                QueueName = queueName,
                ReceivedUserName = Encoding.UTF8.GetString(this.ReceivingOptions.LprEncoding.GetBytes(controlFile.UserName)),
                ReceivingStarted = this.receivingStarted,
                SenderAddress = this.senderAddress,
                SpoolerId = this.SpoolerOptions.Guid
            };
        }

        return new JobInfo2D
        {
            Id = this.jobGuid,
            Title = jobTitle,
            Size = jobSize,
            QueueName = queueName,
            ReceivedUserName = controlFile.UserName,
            ReceivingStarted = this.receivingStarted,
            SenderAddress = this.senderAddress,
            SpoolerId = this.SpoolerOptions.Guid
        };
    }

    private async Task<bool> ProcessPrintJob(JobInfo jobInfo, LprCommand command)
    {
        this.logger.LogDebug("Processing print job data {JobGuid} from {SenderAddress}", this.jobGuid, this.senderAddress);

        long fileSize = this.GetFileSize(command);

        jobInfo.Size = fileSize;

        // A false result returns without sending any byte, because no exception reaches
        // HandleCommand's rejection path.
        if (!await this.ProcessPrintJobData(jobInfo, this.pipeReader))
        {
            return false;
        }

        // This final zero byte confirms the data file to the client only after the job was stored
        // and accepted.
        await this.SendOkToContinue();

        return true;
    }

    private long GetFileSize(LprCommand command)
    {
        // A size that is not numeric throws, and the exception becomes a 0x01 rejection in
        // HandleCommand.
        if (!long.TryParse(command.Operands.ElementAt(0), out long fileSize))
        {
            throw new LprException($"File size is incorrect [{command}].");
        }

        // Windows LPR sends this fixed large value to signal that file size is unknown
        if (fileSize == 125899906843000)
        {
            this.logger.LogDebug("Size of data file is {FileSize} (Windows LPR issue). Setting data file size to 0", fileSize);
            // A size of zero makes IsEndOfDataFile switch to detecting the end by the terminator
            // byte instead of by counting bytes.
            fileSize = 0;
        }

        return fileSize;
    }

    private async Task<long> StoreJobData(long fileSize, PipeReader lprStream)
    {
        // ReadLprStream writes into this pipe while the cache reads from its other end at the same
        // time. Both tasks must finish before their results are checked.
        var pipe = new Pipe();

        Task<long> jobStoring = this.StoreJobData(pipe.Reader);
        Task<long> lprStreamReading = this.ReadLprStream(fileSize, lprStream, pipe.Writer);

        await Task.WhenAll(lprStreamReading, jobStoring);

        //No data stored in JobStore
        if (jobStoring.Result <= -1)
        {
            throw new LprException("Print job could not be stored");
        }

        // A short read fails only when the size was known. With size zero, whatever arrived before
        // the terminator is accepted. The returned size is the count read from LPR, not the count
        // the cache reported.
        if (fileSize > 0 && lprStreamReading.Result < fileSize)
        {
            throw new LprException($"Received {lprStreamReading.Result} bytes, expected {fileSize}");
        }

        return lprStreamReading.Result;
    }

    private async Task<long> StoreJobData(PipeReader pipeReader)
    {
        // Completing the reader after saving marks it finished, so the writer side learns that no
        // more data will be consumed.
        long result = await this.jobReceptionCache.SaveJobData(this.jobGuid, pipeReader.AsStream(leaveOpen: false));

        await pipeReader.CompleteAsync();

        return result;
    }

    private async Task<long> ReadLprStream(long fileSize, PipeReader lprStream, PipeWriter jobStreamWriter)
    {
        long totalBytes = 0;

        bool isEndOfDataFile = false;

        // For example, take a size of 1000 and reads of 600 and then 401 bytes. The second read
        // brings the total to 1001, which is above 1000, so that read ends the file. Its last byte
        // is dropped, 400 bytes are written, and the total becomes exactly 1000.
        while (!isEndOfDataFile)
        {
            CancellationTokenSource cts = new();
            ReadResult result;
            try
            {
                cts.CancelAfter(this.ReceivingOptions.WaitForDataTimeout);
                result = await lprStream.ReadAsync(cts.Token);
            }
            catch (Exception ex)
            {
                // Completing the writer with the exception makes the cache's read of the pipe fail
                // too, so StoreJobData does not wait forever for data.
                await jobStreamWriter.CompleteAsync(ex);
                throw;
            }
            finally
            {
                cts.Dispose();
            }

            ReadOnlySequence<byte> buffer = result.Buffer;
            var byteArray = buffer.ToArray();
            int readBytes = byteArray.Length;

            if (readBytes != 0)
            {
                // End detection looks at the last byte of the whole chunk together with the
                // running total that includes this chunk.
                isEndOfDataFile = this.IsEndOfDataFile(fileSize, byteArray[^1], totalBytes + byteArray.Length, result.IsCompleted);
            }

            // At the end of the file exactly one byte, the trailing terminator, is dropped from
            // the chunk.
            if (isEndOfDataFile)
                readBytes--;

            // Zero bytes remain either after an empty completed read or when the chunk held only
            // the terminator. Both cases stop reading without advancing the reader.
            if (readBytes == 0)
                break;

            cts = new CancellationTokenSource();
            try
            {
                cts.CancelAfter(this.ReceivingOptions.WaitForDataTimeout);
                await jobStreamWriter.WriteAsync(byteArray.SelfOrSubArray(readBytes), cts.Token);
            }
            catch (Exception ex)
            {
                await jobStreamWriter.CompleteAsync(ex);
                throw;
            }
            finally
            {
                cts.Dispose();
            }

            totalBytes += readBytes;

            // The whole buffer is consumed, including any byte dropped above, so the terminator is
            // not read again.
            lprStream.AdvanceTo(buffer.End);
        }

        // Completing the writer without an error signals end of stream to the cache's reader,
        // which lets SaveJobData finish.
        await jobStreamWriter.CompleteAsync();

        return totalBytes;
    }

    private bool IsEndOfDataFile(long fileSize, byte lastReadByte, long totalReadBytes, bool isReadingCompleted)
    {
        // When the size is unknown, the data ends only when a chunk ends with 0x00 and the
        // connection has also completed. A 0x00 byte at the end of a chunk while the connection is
        // still open is treated as data.
        if (fileSize <= 0)
            return lastReadByte == LprSpecialChar.EndOfFile && isReadingCompleted;

        // The comparison is strictly greater because the known size excludes the one terminator
        // byte that follows the data.
        bool isEndOfDataFileWhenFileSizeKnown = totalReadBytes > fileSize;
        if (isEndOfDataFileWhenFileSizeKnown)
            this.logger.LogDebug("End of data file detected. Read bytes {TotalReadBytes} is greater then LPR data file size {FileSize}", totalReadBytes, fileSize);

        return isEndOfDataFileWhenFileSizeKnown;
    }

    private async Task<bool> ProcessPrintJobData(JobInfo jobInfo, PipeReader lprStream)
    {
        try
        {
            this.logger.LogDebug("Storing LPR job data for job {@JobInfo}.", jobInfo);

            // Size now holds the number of bytes actually received from LPR.
            jobInfo.Size = await this.StoreJobData(jobInfo.Size, lprStream);
        }
        catch (Exception e)
        {
            // Errors while storing are logged, and the method returns false without sending any
            // reply byte to the client.
            this.logger.LogError(e, "Exception encountered during pumping of LPR job data to the pipeline, canceling pipeline execution");

            return false;
        }

        try
        {
            Channel<Pipeline.Pipeline> channel = await this.jobReceptionQueue.Add(
                new ReceivingPipelineQueue.JobReceptionMetadata(
                    jobInfo,
                    System.Diagnostics.Trace.CorrelationManager.ActivityId), CancellationToken.None);

            // With this option the client is confirmed as soon as the job is queued. Otherwise the
            // method waits for the pipeline's result on the returned channel.
            if (this.ReceivingOptions.LprConfirmJobReceptionImmediatelyAfterStoring)
                return true;

            // If the channel closes without a result, ReadAsync throws ChannelClosedException,
            // which the handler below turns into a false result.
            Pipeline.Pipeline pipelineResult = await channel.Reader.ReadAsync();

            return pipelineResult.State.IsSuccessful();
        }
        catch (ChannelClosedException ex)
        {
            this.logger.LogError(ex, "An error occured when queueing work item or waiting for the result from pipeline processor. Job reception failed {JobGuid}", jobInfo.Id);

            return false;
        }
    }
}
