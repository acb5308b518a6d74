using System;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public partial class Material
    {
        /// <summary>
        /// Initializes a new instance of the Material class.
        /// </summary>
        public Material()
        {
            // Both fields stay null, and the class has no Validate method, so an empty material is
            // accepted.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the Material class.
        /// </summary>
        /// <param name="lengthInMm">Length of the source material in
        /// millimeters</param>
        /// <param name="materialType">Type of the material</param>
        public Material(long? lengthInMm = default(long?), MaterialType? materialType = default(MaterialType?))
        {
            // Length is in millimetres; no range check is made, so zero or negative values are
            // stored unchanged.
            LengthInMm = lengthInMm;
            MaterialType = materialType;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets length of the source material in millimeters
        /// </summary>
        [JsonProperty(PropertyName = "lengthInMm")]
        public long? LengthInMm { get; set; }

        /// <summary>
        /// Gets or sets type of the material
        /// </summary>
        [JsonProperty(PropertyName = "materialType")]
        public MaterialType? MaterialType { get; set; }
    }
}
