// Stand-in for the logging keywords library that this repository doesn't hold: the log ids and
// the property names that the spooler's log messages use.
namespace TorleTec.Logging.Keywords
{
    /// <summary>Ids attached to log events as the {LogId} property.</summary>
    public enum LogId
    {
        Info,
        Info1,
        SpoolerStarted,
        SpoolerStopped,
        JobReception,
        JobReceptionStarted,
        JobReceived,
        JobDataSaving,
        JobDataSaved,
        JobTicketSend,
        SpoolerJobIntoDatabase,
        SpoolerJobTicketSent,
        SpoolerReceiveJob,
        SpoolerSendJobTicket,
        IppJobPipelineFinished,
        LprJobPipelineFinished,
        PrintJobSending,
        PrintJobSent
    }

    /// <summary>Ids of application-level events.</summary>
    public enum ApplicationLogId
    {
        LprFinalized
    }

    /// <summary>Names of the message-template properties.</summary>
    public static class ApplicationLogKeywords
    {
        public const string JobGuid = nameof(JobGuid);
        public const string JobTitle = nameof(JobTitle);
        public const string Username = nameof(Username);
        public const string LogId = nameof(LogId);
    }
}
