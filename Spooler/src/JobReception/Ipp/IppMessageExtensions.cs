/*
 * Turns IPP request attributes into the spooler's job description. A document-format of
 * application/job-3d produces a 3D job. Any other value, or a missing one, produces a 2D job that
 * also carries finishing options. The finishing options start from defaults and are overlaid one
 * attribute at a time with record with-expressions; a missing or unrecognized value keeps the
 * default. The finishings enum set is mapped through per-category mappers, and the first entry
 * that maps wins in each category.
 */
using Ipp.Core;
using Ipp.Core.Printers.Attributes;
using Spooler.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using static Ipp.Server.IppHandling.Operations.IppOperation;
using Range = Ipp.Core.Jobs.Range;

namespace Spooler.JobReception.Ipp
{
    public static class IppMessageExtensions
    {
        public static JobInfo GetJobInfo(this IIppMessage message, Guid jobGuid, string username, string queueName, DateTime receivingStarted, string senderAddress, long size)
        {
            // Equals on the literal returns false for a null attribute, so a request without a
            // document-format is treated as 2D.
            if ("application/job-3d".Equals(ParseStringAttribute(message.OperationAttributes, "document-format")))
            {
                return new JobInfo3D
                {
                    Id = jobGuid,
                    Title = ParseStringAttribute(message.OperationAttributes, "job-name"),
                    ReceivedUserName = username ?? ParseStringAttribute(message.OperationAttributes, "requesting-user-name"),
                    ReceivingStarted = receivingStarted,
                    QueueName = queueName,
                    SenderAddress = senderAddress,
                    Size = size,
                };
            }

            return new JobInfo2D()
            {
                Id = jobGuid,
                Title = ParseStringAttribute(message.OperationAttributes, "job-name"),
                ReceivedUserName = username ?? ParseStringAttribute(message.OperationAttributes, "requesting-user-name"),
                ReceivingStarted = receivingStarted,
                QueueName = queueName,
                SenderAddress = senderAddress,
                Size = size,
                FinishingOptions = ParseFinishingOptions(message),
            };
        }
        /// <summary>
        /// A null operation id is not matched by the pattern, so it reports false.
        /// </summary>
        public static bool IsSupported(this OperationId? operationId) => operationId is OperationId.PrintJob or OperationId.CreateJob or OperationId.SendDocument;

        internal static FinishingOptions ParseFinishingOptions(this IIppMessage message)
        {
            var finishingOptions = new FinishingOptions();
            var sides = ParseStringAttribute(message.JobAttributes, "sides");
            finishingOptions = finishingOptions with
            {
                Side = sides switch
                {
                    "one-sided" => SideFinishingOption.Simplex,
                    "two-sided-long-edge" => SideFinishingOption.DuplexLongEdge,
                    "two-sided-short-edge" => SideFinishingOption.DuplexShortEdge,
                    _ => finishingOptions.Side
                }
            };

            // -1 marks an absent copies attribute and leaves the default count in place.
            var copies = ParseIntegerAttribute(message.JobAttributes, "copies", -1);
            if (copies != -1)
            {
                finishingOptions = finishingOptions with
                {
                    CopiesCount = copies
                };
            }

            var printColorMode = ParseStringAttribute(message.JobAttributes, "print-color-mode");
            // "auto" is treated like "color" and does not force black and white.
            finishingOptions = finishingOptions with
            {
                ForceBw = printColorMode switch
                {
                    "color" or "auto" => false,
                    "monochrome" or "auto-monochrome" => true,
                    _ => finishingOptions.ForceBw
                }
            };

            var pageRanges = ParseRangeAttribute(message.JobAttributes, "page-ranges");
            // PageRange is always replaced. Without the attribute it becomes PageRange(null,
            // null), not the default value.
            finishingOptions = finishingOptions with
            {
                PageRange = new PageRange(pageRanges?.First, pageRanges?.Last)
            };

            // Materialized once because it is enumerated four times below, once per finishing
            // category.
            var ippFinishingOptions = ParseEnumSet(message.JobAttributes, "finishings", Enumerable.Empty<FinishingsSupported>()).ToList();
            return finishingOptions with
            {
                Stapling = ippFinishingOptions.Get(IppFinishingOptionsMapper.MapToStapling) ?? finishingOptions.Stapling,
                Binding = ippFinishingOptions.Get(IppFinishingOptionsMapper.MapToBinding) ?? finishingOptions.Binding,
                Folding = ippFinishingOptions.Get(IppFinishingOptionsMapper.MapToFolding) ?? finishingOptions.Folding,
                Punching = ippFinishingOptions.Get(IppFinishingOptionsMapper.MapToPunching) ?? finishingOptions.Punching,
            };
        }

        private static T? Get<T>(
            this IEnumerable<FinishingsSupported> ippFinishingOptions,
            Func<FinishingsSupported, T?> parser) where T : struct
        {
            // Returns the first mapped non-null value in attribute order, or null when no entry
            // maps to this category.
            return ippFinishingOptions.Select(parser).FirstOrDefault(opt => opt.HasValue);
        }
    }
}
