using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    [Newtonsoft.Json.JsonObject("JobProperties3D")]
    public partial class JobProperties3D : BaseJobProperties
    {
        /// <summary>
        /// Initializes a new instance of the JobProperties3D class.
        /// </summary>
        public JobProperties3D()
        {
            // PrinterType stays null here, which the property comment treats as the job having no
            // 3D properties.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the JobProperties3D class.
        /// </summary>
        /// <param name="printerType">Printer type required for printing job. If
        /// null - no 3D properties exists for job</param>
        /// <param name="printDurationInMins">Estimated time required for
        /// printing</param>
        /// <param name="materials">Material/s required to print 3D job</param>
        public JobProperties3D(PrinterType? printerType = default(PrinterType?), int? printDurationInMins = default(int?), IList<Material> materials = default(IList<Material>))
        {
            // All values are optional, and the class has no Validate method, so no field is ever
            // required.
            PrinterType = printerType;
            // Holds minutes; no range check is made, so zero or negative values are stored
            // unchanged.
            PrintDurationInMins = printDurationInMins;
            Materials = materials;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets printer type required for printing job. If null - no 3D
        /// properties exists for job
        /// </summary>
        [JsonProperty(PropertyName = "printerType")]
        public PrinterType? PrinterType { get; set; }

        /// <summary>
        /// Gets or sets estimated time required for printing
        /// </summary>
        [JsonProperty(PropertyName = "printDurationInMins")]
        public int? PrintDurationInMins { get; set; }

        /// <summary>
        /// Gets or sets material/s required to print 3D job
        /// </summary>
        [JsonProperty(PropertyName = "materials")]
        public IList<Material> Materials { get; set; }
    }
}
