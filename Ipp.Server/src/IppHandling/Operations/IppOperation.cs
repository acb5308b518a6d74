/*
 * Base class for IPP request handlers. It holds the printer and job metadata repositories and the
 * request validator. Its Execute validates a request against the current printer and returns a
 * response that echoes the request's version and request id, with charset and natural-language
 * operation attributes. Subclasses call base.Execute and then adjust the resulting status. They
 * use the static Parse helpers to read typed values from attribute groups, falling back to caller
 * defaults when a group or attribute is absent. The lock helpers set the printer state that the
 * print and send-document handlers check before accepting work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ipp.Converter;
using Ipp.Core;
using Ipp.Core.Helpers;
using Ipp.Core.Jobs;
using Ipp.Core.Jobs.Enums;
using Ipp.Core.Printers.Attributes;
using Job = Ipp.Core.Jobs.Job;

namespace Ipp.Server.IppHandling.Operations
{
    public abstract class IppOperation
    {
        private readonly MessageValidation.IRequestMessageValidator requestMessageValidator;
        protected IPrinterRepository printerRepository;
        protected JobRepository.IJobIppMetadataRepository jobIppMetadataRepository;

        protected IppOperation()
        {
        }

        internal IppOperation(IPrinterRepository printerRepository, JobRepository.IJobIppMetadataRepository jobIppMetadataRepository, MessageValidation.IRequestMessageValidator requestMessageValidator)
        {
            this.printerRepository = printerRepository;
            this.jobIppMetadataRepository = jobIppMetadataRepository;
            this.requestMessageValidator = requestMessageValidator;
        }

        public virtual OperationId OperationId { get; }

        /// <summary>
        /// The validator's status replaces the SuccessfulOk default set by PrepareResponseMessage,
        /// so callers see the validation result even though the response is built regardless of it.
        /// </summary>
        public virtual IIppMessage Execute(IIppMessage requestMessage)
        {
            StatusCode statusCode = requestMessageValidator.Validate(requestMessage, printerRepository.GetPrinter());
            var responseMessage = PrepareResponseMessage(requestMessage);
            responseMessage.StatusCode = statusCode;
            return responseMessage;
        }

        public IIppMessage PrepareResponseMessage(IIppMessage requestMessage)
        {
            // An absent attribute yields string.Empty, which selects "en-us" below; otherwise the
            // client's language is echoed back.
            var attributesNaturalLanguageValue = ParseStringAttribute(requestMessage.OperationAttributes, "attributes-natural-language");

            var responseMessage = new IppMessage
            {
                VersionMajor = requestMessage.VersionMajor,
                VersionMinor = requestMessage.VersionMinor,
                RequestId = requestMessage.RequestId,
                OperationAttributes = new IppGroup
                {
                    Attributes = new List<IppAttribute>
                    {
                        new IppAttribute
                        {
                            Name = "attributes-charset",
                            Tag = IppTag.CharsetTag,
                            Values = new List<byte[]> { Encoding.UTF8.GetBytes("utf-8") },
                        },
                        new IppAttribute
                        {
                            Name = "attributes-natural-language",
                            Tag= IppTag.NaturalLanguageTag,
                            Values = new List<byte[]> { attributesNaturalLanguageValue == string.Empty ? Encoding.UTF8.GetBytes("en-us") : Encoding.UTF8.GetBytes(attributesNaturalLanguageValue) },
                        }
                    }
                }
            };

            // Set only when the new message carries no status, so Execute and subclasses can treat
            // SuccessfulOk as the starting point.
            if (!responseMessage.StatusCode.HasValue)
            {
                responseMessage.StatusCode = StatusCode.SuccessfulOk;
            }

            return responseMessage;
        }

        /// <summary>
        /// Marks the job as aborted by the system in the job store and sets the cancellation error
        /// on the given message, which is the same object returned.
        /// </summary>
        protected IIppMessage SendServerErrorMessage(IIppMessage message, Job job)
        {
            message.StatusCode = StatusCode.ServerErrorJobCanceled;
            jobIppMetadataRepository.UpdateJobState(job.JobId, JobState.JobAborted, JobStateReasons.JobAbortedBySystem);
            return message;
        }

        /// <summary>
        /// Reads the first byte of the first matching value as a boolean, where nonzero means true.
        /// Null is returned when the group or attribute is missing, letting callers tell absence
        /// from false.
        /// </summary>
        public static bool? ParseBooleanAttribute(IppGroup attributeGroup, string attributeName)
        {
            return ParseAttribute<bool?>(attributeGroup, attributeName, (x) => BitConverter.ToBoolean(x, 0), null);
        }

        /// <summary>
        /// Values are decoded as four-byte big-endian integers; the default of -1 lets callers
        /// detect a missing attribute, as the job-id lookup does.
        /// </summary>
        public static int ParseIntegerAttribute(IppGroup attributeGroup, string attributeName, int defaultValue = -1)
        {
            return ParseAttribute(attributeGroup, attributeName, x => EndianParser.ParseInt32BigEndian(x, 0), defaultValue);
        }

        public static string ParseStringAttribute(IppGroup attributeGroup, string attributeName)
        {
            return ParseAttribute(attributeGroup, attributeName, Encoding.UTF8.GetString, string.Empty);
        }

        public static string ParseStringAttribute(IppGroup attributeGroup, string attributeName, string defaulValue)
        {
            return ParseAttribute(attributeGroup, attributeName, Encoding.UTF8.GetString, defaulValue);
        }

        public static Ipp.Core.Jobs.Range ParseRangeAttribute(IppGroup attributeGroup, string attributeName)
        {
            return ParseAttribute<Ipp.Core.Jobs.Range>(attributeGroup, attributeName, Utility.ConvertRangeFromByte, null);
        }

        /// <summary>
        /// Unlike ParseAttribute, this returns every value of the attribute. The projection is
        /// lazy, so values are decoded only when the result is enumerated. Unboxing each int to T
        /// needs T's underlying type to be int.
        /// </summary>
        public static IEnumerable<T> ParseEnumSet<T>(IppGroup attributesGroup, string attributeName, IEnumerable<T> defaultValue) where T : Enum
        {
            if (attributesGroup == null)
                return defaultValue;

            var attribute = attributesGroup.Attributes.SingleOrDefault(x => x.Name == attributeName);

            var values = attribute?.Values?.Select(y => (T)(object)EndianParser.ParseInt32BigEndian(y, 0));

            return values ?? defaultValue;
        }

        /// <summary>
        /// Only the first value of the first attribute with the given name is converted; later
        /// duplicates and extra values are ignored. Example: two "copies" attributes with values 2
        /// and 5 give 2.
        /// </summary>
        protected static T ParseAttribute<T>(IppGroup attributesGroup, string attributeName, Func<byte[], T> converter, T defaultValue)
        {
            if (attributesGroup == null)
            {
                return defaultValue;
            }

            // there's not classic linq-only way to do this
            // there's plenty going on in here that we want to trap early and ensure the shape of the values are as we expect
            var values =
                attributesGroup
                    .Attributes
                    .Where(x => x.Name == attributeName)
                    .Select(y => y.Values.FirstOrDefault());

            IList<byte[]> valueList = values as IList<byte[]> ?? values.ToList();
            if (valueList.Any())
            {
                return converter(valueList.FirstOrDefault());
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Looks only at the first page-ranges attribute and reports true when it holds two or more
        /// values. A missing group or attribute gives false.
        /// </summary>
        protected bool ContainsMultiplePageRanges(IppGroup attributesGroup)
        {
            if (attributesGroup == null)
            {
                return false;
            }

            // If the group doesn't conatin the field, no problem
            if (!attributesGroup.Attributes.Any(x => x.Name == "page-ranges"))
                return false;

            // more than one page range: not supported
            return attributesGroup.Attributes.Where(x => x.Name == "page-ranges").Select(y => y.Values).FirstOrDefault()?.Count > 1;

        }

        /// <summary>
        /// Returns true only when every compression value is something other than "none": ["gzip"]
        /// gives true, ["none"] or ["gzip", "none"] give false, and a missing attribute gives
        /// false.
        /// </summary>
        protected bool IsCompressionRequested(IIppMessage requestMessage)
        {
            var attribute = requestMessage.OperationAttributes?.Attributes.FirstOrDefault(x => x.Name == "compression");

            if (attribute?.Values.Count > 0)
            {
                return attribute.Values.All(x => Encoding.UTF8.GetString(x) != "none");
            }

            return false;
        }

        /// <summary>
        /// Expects a media-col collection containing media-size with exactly two attributes, read
        /// in order as length then width. Any other shape, including a missing group, falls back to
        /// A4.
        /// </summary>
        protected PageSize ParsePageSize(IppGroup ippGroup)
        {
            // get Media-Col and Media-Size from the requets conainer attributes
            var mediaSize =
                ippGroup
                    ?.Collections
                    ?.FirstOrDefault(j => j.Name == "media-col")
                    ?.IppCollections
                    ?.FirstOrDefault(i => i.Name == "media-size")
                    ?.Attributes;

            // if we find exactly two elements in Media-Size, Media-Length and Media-With,
            // we look up the enum
            if (mediaSize != null && mediaSize.Count == 2)
            {
                // Position, not name, decides which value is length and which is width, so the
                // attribute order in the request matters.
                var length = EndianParser.ParseInt32BigEndian(mediaSize.ElementAt(0).Values.First(), 0);
                var width = EndianParser.ParseInt32BigEndian(mediaSize.ElementAt(1).Values.First(), 0);
                return PaperSizes.GetPaperSize(length, width);
            }

            return PageSize.A4; // default is A4, so we return it here when we don't find a valid value

        }

        /// <summary>
        /// State 4 is the value PrintJobOperation and SendDocumentOperation compare against to
        /// reply ServerErrorDeviceBusy; UnlockPrinter puts state 3 back and clears the reason.
        /// </summary>
        protected void LockPrinter()
        {
            printerRepository.GetPrinter().PrinterState = 4;
            printerRepository.GetPrinter().PrinterStateReasons = PrinterStateReasons.ServerErrorBusy;
        }

        protected void UnlockPrinter()
        {
            printerRepository.GetPrinter().PrinterState = 3;
            printerRepository.GetPrinter().PrinterStateReasons = PrinterStateReasons.None;
        }
    }
}
