/*
 * Describes a print device for Newtonsoft.Json to bind under camelCase names: a numeric id, a
 * printing endpoint, a display name and location, a preferred job encoding and a nullable vendor.
 * It also translates the vendor enum to and from its text form. The two converters in
 * DeviceVendorEnumExtension mirror each other: each of the 23 listed vendor members maps to a
 * string identical to its member name, and parsing maps those strings back. Both directions return
 * null outside that list, so a new vendor needs a case in both switches or it will serialize and
 * parse as null.
 */
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Id is a non-nullable long, so a Device built with the parameterless constructor or read from
    /// JSON without an "id" property carries 0. Validate has an empty body, so calling it accepts
    /// any combination of values.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Initializes a new instance of the Device class.
        /// </summary>
        public Device()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Device class.
        /// </summary>
        public Device(long id, string printingEndpoint = default(string), string name = default(string), string location = default(string), string jobEncoding = default(string), DeviceVendor? vendor = default(DeviceVendor?))
        {
            // Only id is required; every other argument defaults to null. For example, new
            // Device(5) leaves Name, Location, JobEncoding and Vendor null.
            Id = id;
            PrintingEndpoint = printingEndpoint;
            Name = name;
            Location = location;
            JobEncoding = jobEncoding;
            Vendor = vendor;
        }

        /// <summary>
        /// Gets or sets unique ID of the device.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets IP address of device and port or DNS name.
        /// </summary>
        [JsonProperty(PropertyName = "printingEndpoint")]
        public string PrintingEndpoint { get; set; }

        /// <summary>
        /// Gets or sets descriptive Device name.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets location of device.
        /// </summary>
        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets specifies which format is preferred for sending jobs to device.
        /// </summary>
        [JsonProperty(PropertyName = "jobEncoding")]
        public string JobEncoding { get; set; }

        /// <summary>
        /// Gets or sets specifies device vendor. Possible values include: 'Unknown',
        /// 'SyvozaJalnevo', 'Xerox', 'Epson', 'Toshiba', 'Sharp', 'SharpEsf', 'Ricoh',
        /// 'RicohSop', 'Samsung', 'Develop', 'Olivetti', 'Aurora', 'FujiXerox',
        /// 'FujiXeroxXcp', 'FujifilmBi', 'FujifilmBiAip7', 'Oki', 'Lexmark', 'HP', 'Be3D',
        /// 'OkiSxp', 'Brother'.
        /// </summary>
        [JsonProperty(PropertyName = "vendor")]
        public DeviceVendor? Vendor { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        public virtual void Validate()
        {
        }
    }

    internal static class DeviceVendorEnumExtension
    {
        internal static string ToSerializedValue(this DeviceVendor? value)
        {
            // Null stays null; any other value is unwrapped and passed to the non-nullable
            // overload, so both overloads give the same text for every member.
            return value == null ? null : ((DeviceVendor)value).ToSerializedValue();
        }

        internal static string ToSerializedValue(this DeviceVendor value)
        {
            // Each returned string matches its member name exactly, letter case included, which is
            // the exact form ParseDeviceVendor expects when reading it back.
            switch (value)
            {
                case DeviceVendor.Unknown:
                    return "Unknown";
                case DeviceVendor.SyvozaJalnevo:
                    return "SyvozaJalnevo";
                case DeviceVendor.Xerox:
                    return "Xerox";
                case DeviceVendor.Epson:
                    return "Epson";
                case DeviceVendor.Toshiba:
                    return "Toshiba";
                case DeviceVendor.Sharp:
                    return "Sharp";
                case DeviceVendor.SharpEsf:
                    return "SharpEsf";
                case DeviceVendor.Ricoh:
                    return "Ricoh";
                case DeviceVendor.RicohSop:
                    return "RicohSop";
                case DeviceVendor.Samsung:
                    return "Samsung";
                case DeviceVendor.Develop:
                    return "Develop";
                case DeviceVendor.Olivetti:
                    return "Olivetti";
                case DeviceVendor.Aurora:
                    return "Aurora";
                case DeviceVendor.FujiXerox:
                    return "FujiXerox";
                case DeviceVendor.FujiXeroxXcp:
                    return "FujiXeroxXcp";
                case DeviceVendor.FujifilmBi:
                    return "FujifilmBi";
                case DeviceVendor.FujifilmBiAip7:
                    return "FujifilmBiAip7";
                case DeviceVendor.Oki:
                    return "Oki";
                case DeviceVendor.Lexmark:
                    return "Lexmark";
                case DeviceVendor.HP:
                    return "HP";
                case DeviceVendor.Be3D:
                    return "Be3D";
                case DeviceVendor.OkiSxp:
                    return "OkiSxp";
                case DeviceVendor.Brother:
                    return "Brother";
                // Reached by any DeviceVendor value missing from the cases above, such as an
                // integer cast to the enum that names no member. The caller gets null, not the
                // number as text.
                default:
                    return null;
            }
        }

        internal static DeviceVendor? ParseDeviceVendor(this string value)
        {
            // Matching is ordinal and case-sensitive with no trimming. A name spelled with
            // different capitals, one with a trailing space, and a null input all fall to default
            // and return null rather than throwing.
            switch (value)
            {
                // Unknown is an ordinary member here: the text "Unknown" parses to
                // DeviceVendor.Unknown, which is distinct from the null returned for text that
                // matches no case.
                case "Unknown":
                    return DeviceVendor.Unknown;
                case "SyvozaJalnevo":
                    return DeviceVendor.SyvozaJalnevo;
                case "Xerox":
                    return DeviceVendor.Xerox;
                case "Epson":
                    return DeviceVendor.Epson;
                case "Toshiba":
                    return DeviceVendor.Toshiba;
                case "Sharp":
                    return DeviceVendor.Sharp;
                case "SharpEsf":
                    return DeviceVendor.SharpEsf;
                case "Ricoh":
                    return DeviceVendor.Ricoh;
                case "RicohSop":
                    return DeviceVendor.RicohSop;
                case "Samsung":
                    return DeviceVendor.Samsung;
                case "Develop":
                    return DeviceVendor.Develop;
                case "Olivetti":
                    return DeviceVendor.Olivetti;
                case "Aurora":
                    return DeviceVendor.Aurora;
                case "FujiXerox":
                    return DeviceVendor.FujiXerox;
                case "FujiXeroxXcp":
                    return DeviceVendor.FujiXeroxXcp;
                case "FujifilmBi":
                    return DeviceVendor.FujifilmBi;
                case "FujifilmBiAip7":
                    return DeviceVendor.FujifilmBiAip7;
                case "Oki":
                    return DeviceVendor.Oki;
                case "Lexmark":
                    return DeviceVendor.Lexmark;
                case "HP":
                    return DeviceVendor.HP;
                case "Be3D":
                    return DeviceVendor.Be3D;
                case "OkiSxp":
                    return DeviceVendor.OkiSxp;
                case "Brother":
                    return DeviceVendor.Brother;
                default:
                    return null;
            }
        }
    }
}
