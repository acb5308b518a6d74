/*
 * Handles a Get-Jobs request. It queries the repository by which-jobs, printer URI and requesting
 * user name, then builds one attribute group for each job it finds. If the request has
 * requested-attributes, each name is decoded as UTF-8 and matched against the job's attributes,
 * and "all" copies every attribute. Without requested-attributes, only the job id and job URI are
 * returned. The base operation must return SuccessfulOk first, and an empty result returns that
 * message with no job groups.
 */
namespace Ipp.Server.IppHandling.Operations
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Ipp.Server.IppHandling.MessageValidation;
    using Ipp.Server.JobRepository;
    using Ipp.Core;
    using Ipp.Core.Jobs;
    using Ipp.Core.Jobs.Attributes;
    using Ipp.Core.Jobs.Enums;

    internal class GetJobsOperation : IppOperation
    {
        public GetJobsOperation(
            IPrinterRepository printerRepository,
            IJobIppMetadataRepository jobIppMetadataRepository,
            IRequestMessageValidator requestMessageValidator)
            : base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
        }

        public override OperationId OperationId => OperationId.GetJobs;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            IIppMessage ippMessage = base.Execute(requestMessage);
            if (ippMessage.StatusCode != StatusCode.SuccessfulOk)
            {
                return ippMessage;
            }

            var username = ParseStringAttribute(requestMessage.OperationAttributes, OperationAttributes.RequestingUserName);
            var whichJobs = ParseStringAttribute(requestMessage.OperationAttributes, OperationAttributes.WhichJobs);
            var printerUri = ParseStringAttribute(requestMessage.OperationAttributes, OperationAttributes.PrinterUri);

            // A null here means the client asked for no particular attributes, which is different
            // from an empty list.
            var requestedAttributesAttr = requestMessage?.OperationAttributes?.Attributes
                .Find(x => x.Name == OperationAttributes.RequestedAttributes)
                ?.Values;
            ICollection<string> requestedAttributes = null;
            if (requestedAttributesAttr != null)
            {
                // Each requested attribute name arrives as raw bytes and is decoded as UTF-8
                // before it is compared with attribute names.
                requestedAttributes = requestedAttributesAttr.Select(a => Encoding.UTF8.GetString(a)).ToList();
            }

            Job[] jobs = jobIppMetadataRepository.GetJobs(whichJobs, printerUri, username).ToArray();
            if (!jobs.Any())
            {
                return ippMessage;
            }

            ICollection<IppGroup> jobAttributesList = ippMessage.JobAttributesList;
            foreach (var job in jobs)
            {
                // CreateAttributesDictionary is called on each job before its Attributes are read
                // in the loops below.
                job.CreateAttributesDictionary();
                IppGroup currGroup = new IppGroup();
                if (requestedAttributes != null)
                {
                    foreach (var attrName in requestedAttributes)
                    {
                        // "all" adds every job attribute, so asking for "all" together with
                        // specific names adds those attributes twice.
                        if (attrName == "all")
                        {
                            foreach (var attribute in job.Attributes)
                            {
                                currGroup.Attributes.Add(attribute);
                            }

                            continue;
                        }

                        // Names that match no job attribute add nothing, so a group can end up
                        // empty.
                        currGroup.Attributes.AddRange(job.Attributes.Where(x => x.Name == attrName));
                    }
                }
                else
                {
                    // These two attributes are the default set when requested-attributes is
                    // absent.
                    currGroup.Attributes.Add(job.JobIdAttribute);
                    currGroup.Attributes.Add(job.JobUriAttribute);
                }

                jobAttributesList.Add(currGroup);
            }

            // Groups were appended to the collection read from the message, and it is assigned
            // back so the message carries the final list.
            ippMessage.JobAttributesList = jobAttributesList;

            return ippMessage;
        }
    }
}
