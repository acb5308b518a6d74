/*
 * Describes a 3D print: printer type, print duration in minutes, and the materials used, each with
 * a type and a length in millimetres.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Spooler.Domain
{
    public class Material
    {
        public Material()
        {
        }

        public Material(MaterialType materialType, int lengthInMm)
        {
            MaterialType = materialType;
            LengthInMm = lengthInMm;
        }

        public int LengthInMm { get; set; }
        public MaterialType MaterialType { get; set; }
    }

    public class PrintJobProperties3D
    {
        /// <summary>
        /// Leaves Materials null; only the other constructor and WithDefaults supply a list.
        /// </summary>
        public PrintJobProperties3D()
        {
        }

        public PrintJobProperties3D(PrinterType printerType, int printDurationInMinutes, List<Material> materials)
        {
            PrinterType = printerType;
            PrintDurationInMinutes = printDurationInMinutes;
            Materials = materials;
        }

        /// <summary>
        /// JSON uses the singular name "Material", so renaming the property does not change the
        /// serialized form.
        /// </summary>
        [JsonProperty("Material")] public List<Material> Materials { get; set; }

        /// <summary>
        /// Serialized as "PrintDurationInMins".
        /// </summary>
        [JsonProperty("PrintDurationInMins")] public int PrintDurationInMinutes { get; set; }

        public PrinterType PrinterType { get; set; }

        /// <summary>
        /// Defaults are DeeGreen, zero minutes and no materials.
        /// </summary>
        public static PrintJobProperties3D WithDefaults() => new(PrinterType.DeeGreen, 0, new List<Material>());
    }
}
