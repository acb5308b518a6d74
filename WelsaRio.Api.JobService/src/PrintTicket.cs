/*
 * Holds the settings for printing one job: the required job id plus an optional legacy id, spooler
 * id, vendor blocks, sides, color mode, copies, PJL replacements, watermark and finishing options.
 * Tickets travel inside PrintJobCommand and PrintRequest, whose Validate calls this type's
 * Validate for each non-null ticket.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    public class PrintTicket
    {
        public PrintTicket()
        {
        }

        /// <summary>
        /// Only jobId is required; every other setting defaults to null.
        /// </summary>
        public PrintTicket(System.Guid jobId, long? legacyJobId = default(long?), System.Guid? clientV3SpoolerId = default(System.Guid?), VendorSpecifics vendorSpecifics = default(VendorSpecifics), Sides? sides = default(Sides?), PrintColorMode? printColorMode = default(PrintColorMode?), int? copies = default(int?), IList<PjlReplacement> pjlReplacements = default(IList<PjlReplacement>), Watermark watermark = default(Watermark), AdvancedFinishingOptions advancedFinishingOptions = default(AdvancedFinishingOptions))
        {
            JobId = jobId;
            LegacyJobId = legacyJobId;
            ClientV3SpoolerId = clientV3SpoolerId;
            VendorSpecifics = vendorSpecifics;
            Sides = sides;
            PrintColorMode = printColorMode;
            Copies = copies;
            PjlReplacements = pjlReplacements;
            Watermark = watermark;
            AdvancedFinishingOptions = advancedFinishingOptions;
        }

        /// <summary>
        /// Unlike every other property here, this id is non-nullable, so a job id is always
        /// serialized.
        /// </summary>
        [JsonProperty(PropertyName = "jobId")]
        public System.Guid JobId { get; set; }

        [JsonProperty(PropertyName = "legacyJobId")]
        public long? LegacyJobId { get; set; }

        [JsonProperty(PropertyName = "clientV3SpoolerId")]
        public System.Guid? ClientV3SpoolerId { get; set; }

        [JsonProperty(PropertyName = "vendorSpecifics")]
        public VendorSpecifics VendorSpecifics { get; set; }

        [JsonProperty(PropertyName = "sides")]
        public Sides? Sides { get; set; }

        [JsonProperty(PropertyName = "printColorMode")]
        public PrintColorMode? PrintColorMode { get; set; }

        /// <summary>
        /// No range check applies, so a copy count of zero or a negative count is accepted as
        /// given.
        /// </summary>
        [JsonProperty(PropertyName = "copies")]
        public int? Copies { get; set; }

        [JsonProperty(PropertyName = "pjlReplacements")]
        public IList<PjlReplacement> PjlReplacements { get; set; }

        [JsonProperty(PropertyName = "watermark")]
        public Watermark Watermark { get; set; }

        [JsonProperty(PropertyName = "advancedFinishingOptions")]
        public AdvancedFinishingOptions AdvancedFinishingOptions { get; set; }

        /// <summary>
        /// The method is virtual with an empty body, so every ticket passes validation whatever it
        /// contains; a subclass can override it.
        /// </summary>
        public virtual void Validate()
        {
        }
    }
}
