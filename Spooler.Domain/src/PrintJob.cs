/*
 * Holds a print job's identity and finishing options, and merges in the options and page count
 * reported by job info. Apply builds new finishing options in which each value from the request
 * wins unless it is null or Unset. It also takes the job languages from job info. ComputePageRange
 * combines the two page ranges. JobLanguages stays unset until Apply runs and is left out of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Spooler.Domain
{
    public class PrintJob
    {
        public readonly Guid JobGuid;
        public readonly string JobId;
        public readonly string JobTitle;
        public readonly Guid OriginalSpooler;
        public readonly VendorSpecifics? VendorSpecifics;

        public PrintJob(string jobId, Guid jobGuid, string jobTitle, Guid originalSpooler,
            FinishingOptions finishingOptions, VendorSpecifics? vendorSpecifics = null)
        {
            JobId = jobId;
            JobGuid = jobGuid;
            JobTitle = jobTitle;
            OriginalSpooler = originalSpooler;
            FinishingOptions = finishingOptions;
            VendorSpecifics = vendorSpecifics;
        }

        public FinishingOptions FinishingOptions { get; private set; }

        [JsonIgnore]
        public List<JobLanguage> JobLanguages { get; private set; }

        public void Apply(JobInfo2D jobInfo)
        {
            // Either side may be null; an empty FinishingOptions stands in so every property below
            // can be read without checks.
            var finishingOptions = FinishingOptions ?? new FinishingOptions();
            var jobInfoFinishingOptions = jobInfo.FinishingOptions ?? new FinishingOptions();
            var jobInfoPageRange = jobInfoFinishingOptions.PageRange;
            // ForceBw is on if either side forces it, and CopiesCount keeps the request's value
            // unless it is null.
            FinishingOptions = finishingOptions with
            {
                ForceBw = finishingOptions.ForceBw || jobInfoFinishingOptions.ForceBw,
                CopiesCount = finishingOptions.CopiesCount ?? jobInfoFinishingOptions.CopiesCount,
                PageRange = ComputePageRange(jobInfoPageRange, jobInfo.Properties.PageCount, finishingOptions.PageRange),
                Side = finishingOptions.Side == SideFinishingOption.Unset ? jobInfoFinishingOptions.Side : finishingOptions.Side,
                PageOrientation = finishingOptions.PageOrientation == PageOrientation.Unset ? jobInfoFinishingOptions.PageOrientation : finishingOptions.PageOrientation,
                PageSize = finishingOptions.PageSize == PageSize.Unset ? jobInfoFinishingOptions.PageSize : finishingOptions.PageSize,
                Stapling = finishingOptions.Stapling == Stapling.Unset ? jobInfoFinishingOptions.Stapling : finishingOptions.Stapling,
                Folding = finishingOptions.Folding == Folding.Unset ? jobInfoFinishingOptions.Folding : finishingOptions.Folding,
                Binding = finishingOptions.Binding == Binding.Unset ? jobInfoFinishingOptions.Binding : finishingOptions.Binding,
                Punching = finishingOptions.Punching == Punching.Unset ? jobInfoFinishingOptions.Punching : finishingOptions.Punching,
            };
            JobLanguages = jobInfo.Properties.JobLanguages;
        }

        /// <summary>
        /// Treats the request range as relative to the job-info range and returns the absolute
        /// range, or null when the result covers the whole document. For example, job info 3–10
        /// with page count 20 and request 2–4 give a job-info length of 8, so the request stays
        /// 2–4. Then first = 3 + 2 − 1 = 4 and last = 4 + 3 − 1 = 6, giving 4–6.
        /// </summary>
        internal static PageRange? ComputePageRange(
            PageRange? jobInfoPageRange,
            int jobPageCount,
            PageRange? requestPageRange)
        {
            // A page count of zero or less means the document length is unknown, so a range
            // without a last page stays open-ended.
            var jobInfoPageRangeIsKnown = jobPageCount > 0;
            var firstJobInfoPageRange = jobInfoPageRange?.First ?? 1;
            // With a known count the last page is clipped to it; with an unknown count it may stay
            // null.
            var lastJobInfoPageRange = jobInfoPageRangeIsKnown
                ? Math.Min(jobInfoPageRange?.Last ?? jobPageCount, jobPageCount)
                : jobInfoPageRange?.Last;
            var lengthJobInfoPageRange = lastJobInfoPageRange
                - firstJobInfoPageRange
                + 1;
            var firstRequestPageRange = requestPageRange?.First ?? 1;
            // Clipped to the job-info range's length so the request cannot reach past it.
            var lastRequestPageRange = lengthJobInfoPageRange.HasValue
                ? Math.Min(requestPageRange?.Last ?? lengthJobInfoPageRange.Value,
                    lengthJobInfoPageRange.Value)
                : requestPageRange?.Last;
            var lengthRequestPageRange = lastRequestPageRange
                - firstRequestPageRange
                + 1;
            var firstPageRange = firstJobInfoPageRange + firstRequestPageRange - 1;
            var lastPageRange = firstPageRange + lengthRequestPageRange - 1;
            // For example, both ranges null with 5 pages give 1–5, the whole document, so null is
            // returned. With an unknown count and no last page, the open range starting at page 1
            // also returns null.
            var isUnionEntire = firstPageRange == 1
                                && (!lastPageRange.HasValue
                                    || jobInfoPageRangeIsKnown && lastPageRange == jobPageCount);
            return !isUnionEntire
                ? new PageRange(firstPageRange, lastPageRange)
                : null;
        }
    }
}
