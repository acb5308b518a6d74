/*
 * Reports one job's state as an id, a numeric progress value and a PrintStatus; all three are
 * nullable, so any of them can be absent.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class PrintJobStatus
    {
        public PrintJobStatus()
        {
        }

        public PrintJobStatus(System.Guid? jobId = default(System.Guid?), double? progress = default(double?), PrintStatus? status = default(PrintStatus?))
        {
            JobId = jobId;
            Progress = progress;
            Status = status;
        }

        [JsonProperty(PropertyName = "jobId")]
        public System.Guid? JobId { get; set; }

        /// <summary>
        /// No range is enforced on progress, and the type has no Validate method.
        /// </summary>
        [JsonProperty(PropertyName = "progress")]
        public double? Progress { get; set; }

        [JsonProperty(PropertyName = "status")]
        public PrintStatus? Status { get; set; }
    }
}
