// Stand-in for the outside IPP library that this repository does not hold: the job model and its
// RFC 8011 job attributes.
using System;
using System.Collections.Generic;
using System.Text;
using Ipp.Core.Helpers;
using Ipp.Core.Jobs.Enums;

namespace Ipp.Core.Jobs
{
    /// <summary>
    /// A job's settings. Each *Attribute property encodes the current values when it is read.
    /// </summary>
    public class Job
    {
        public int JobId { get; set; }
        public JobState JobState { get; set; }
        public string JobStateReasons { get; set; }
        public DateTime JobCreationDateTime { get; set; }
        /// <summary>Printer up-time in seconds when the job was created.</summary>
        public int TimeAtCreation { get; set; }
        public int TimeAtCompleted { get; set; }
        public int JobImpressions { get; set; }
        public Guid JobGuid { get; set; }
        public string JobPrinterUri { get; set; }
        public string JobUri { get; set; }
        public string JobName { get; set; }
        public string JobOriginatingUsername { get; set; }
        public string PrintColorMode { get; set; }
        public string Duplex { get; set; }
        public string PrintScaling { get; set; }
        public string DocumentFormat { get; set; }
        public string OutputMode { get; set; }
        public PageSize PageSize { get; set; }
        public int Copies { get; set; }
        public Range PageRange { get; set; }
        public bool? IppAttributeFidelity { get; set; }
        public bool JobMandatoryAttributesSpecified { get; set; }

        /// <summary>Filled by <see cref="CreateAttributesDictionary"/>.</summary>
        public List<IppAttribute> Attributes { get; private set; } = new List<IppAttribute>();

        public IppAttribute JobIdAttribute => new IppAttribute(IppTag.Integer, "job-id", JobId.ConvertToByte());
        public IppAttribute JobGuidAttribute => new IppAttribute(IppTag.TextWithoutLanguage, "job-guid", JobGuid.ToString().ConvertToByte());
        public IppAttribute JobUriAttribute => new IppAttribute(IppTag.Uri, "job-uri", Text(JobUri));
        public IppAttribute JobStateAttribute => new IppAttribute(IppTag.Enum, "job-state", ((int)JobState).ConvertToByte());
        public IppAttribute JobStateReasonsAttribute => new IppAttribute(IppTag.Keyword, "job-state-reasons", Text(JobStateReasons ?? Enums.JobStateReasons.None));
        public IppAttribute JobNameAttribute => new IppAttribute(IppTag.NameWithoutLanguage, "job-name", Text(JobName));
        public IppAttribute JobPrinterUriAttribute => new IppAttribute(IppTag.Uri, "job-printer-uri", Text(JobPrinterUri));
        public IppAttribute TimeAtCreationAttribute => new IppAttribute(IppTag.Integer, "time-at-creation", TimeAtCreation.ConvertToByte());
        public IppAttribute TimeAtCompletedAttribute => new IppAttribute(IppTag.Integer, "time-at-completed", TimeAtCompleted.ConvertToByte());
        /// <summary>Jobs are processed as they are received, so processing starts at creation.</summary>
        public IppAttribute TimeAtProcessingAttribute => new IppAttribute(IppTag.Integer, "time-at-processing", TimeAtCreation.ConvertToByte());
        public IppAttribute JobOriginatingUsernameAttribute => new IppAttribute(IppTag.NameWithoutLanguage, "job-originating-user-name", Text(JobOriginatingUsername));
        /// <summary>The printer's up-time now, counted on from the up-time at creation.</summary>
        public IppAttribute JobPrinterUpTimeAttribute => new IppAttribute(IppTag.Integer, "job-printer-up-time",
            (TimeAtCreation + (int)(DateTime.UtcNow - JobCreationDateTime).TotalSeconds).ConvertToByte());
        public IppAttribute JobUuidAttribute => new IppAttribute(IppTag.Uri, "job-uuid", $"urn:uuid:{JobGuid}".ConvertToByte());
        public IppAttribute JobImpressionsAttribute => new IppAttribute(IppTag.Integer, "job-impressions", JobImpressions.ConvertToByte());
        public IppAttribute JobImpressionsCompletedAttribute => new IppAttribute(IppTag.Integer, "job-impressions-completed",
            (JobState == JobState.Completed ? JobImpressions : 0).ConvertToByte());

        /// <summary>Fills <see cref="Attributes"/> with every job attribute under its IPP name.</summary>
        public void CreateAttributesDictionary()
        {
            Attributes = new List<IppAttribute>
            {
                JobIdAttribute, JobGuidAttribute, JobUriAttribute, JobStateAttribute, JobStateReasonsAttribute,
                JobNameAttribute, JobPrinterUriAttribute, TimeAtCreationAttribute, TimeAtCompletedAttribute,
                TimeAtProcessingAttribute, JobOriginatingUsernameAttribute, JobPrinterUpTimeAttribute, JobUuidAttribute,
                JobImpressionsAttribute, JobImpressionsCompletedAttribute,
            };
        }

        private static byte[] Text(string value) => Encoding.UTF8.GetBytes(value ?? string.Empty);
    }

    /// <summary>A page range; both ends are page numbers counted from 1.</summary>
    public class Range
    {
        public int First { get; set; }
        public int Last { get; set; }
    }
}

namespace Ipp.Core.Jobs.Enums
{
    /// <summary>RFC 8011 job-state values.</summary>
    public enum JobState
    {
        Pending = 3,
        JobPending = Pending,
        PendingHeld = 4,
        Held = PendingHeld,
        Processing = 5,
        JobProcessing = Processing,
        Stopped = 6,
        Canceled = 7,
        JobCanceled = Canceled,
        Aborted = 8,
        JobAborted = Aborted,
        Completed = 9,
        JobCompleted = Completed,
    }

    /// <summary>RFC 8011 job-state-reasons keywords.</summary>
    public static class JobStateReasons
    {
        public const string None = "none";
        public const string JobIncoming = "job-incoming";
        public const string JobAbortedBySystem = "aborted-by-system";
        public const string JobCanceledByUser = "job-canceled-by-user";
        public const string JobCompletedSuccessfully = "job-completed-successfully";
        public const string DocumentFormatError = "document-format-error";
    }

    public enum PageSize
    {
        Iso_a4_210x297mm,
        A4 = Iso_a4_210x297mm,
        na_letter_8_5x11in,
    }
}

namespace Ipp.Core.Jobs.Attributes
{
    using Ipp.Core.Jobs.Enums;

    public static class JobAttributes
    {
        public const string JobId = "job-id";
        public const string JobName = "job-name";
        public const string PrintColorMode = "print-color-mode";
        public const string Copies = "copies";
        public const string PageRanges = "page-ranges";
        public const string PrintScaling = "print-scaling";
    }

    public static class JobStatesGroups
    {
        public static readonly IReadOnlySet<JobState> CompletedStates = new HashSet<JobState> { JobState.Canceled, JobState.Aborted, JobState.Completed };
        public static readonly IReadOnlySet<JobState> NotCompletedStates = new HashSet<JobState> { JobState.Pending, JobState.PendingHeld, JobState.Processing, JobState.Stopped };
    }
}
