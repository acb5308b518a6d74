using WelsaRio.Api.JobService;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// The JsonObject id names this type for Newtonsoft.Json. It has no properties, so it
    /// serializes as an empty object.
    /// </summary>
    [Newtonsoft.Json.JsonObject("BaseJobProperties")]
    public class BaseJobProperties
    {
        /// <summary>
        /// Initializes a new instance of the BaseJobProperties class.
        /// </summary>
        public BaseJobProperties()
        {
        }

    }
}
