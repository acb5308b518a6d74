/*
 * Maps the eight SpoolerMode values to and from their member-name strings. The nullable overload
 * forwards to the plain one, and ParseSpoolerMode undoes that mapping, so each listed value
 * survives a round trip unchanged.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class SpoolerModeEnumExtension
    {
        /// <summary>
        /// Returns null for a null input.
        /// </summary>
        internal static string ToSerializedValue(this SpoolerMode? value)
        {
            return value == null ? (string)null : value.Value.ToSerializedValue();
        }

        /// <summary>
        /// Any value without a case here returns null, the same result as a null input, so a caller
        /// cannot tell the two apart from the string alone.
        /// </summary>
        internal static string ToSerializedValue(this SpoolerMode value)
        {
            switch(value)
            {
                case SpoolerMode.Server:
                    return "Server";
                case SpoolerMode.Cloud:
                    return "Cloud";
                case SpoolerMode.ClientSpooling:
                    return "ClientSpooling";
                case SpoolerMode.ClientNonSpooling:
                    return "ClientNonSpooling";
                case SpoolerMode.Production:
                    return "Production";
                case SpoolerMode.Development:
                    return "Development";
                case SpoolerMode.Simulator:
                    return "Simulator";
                case SpoolerMode.Debug:
                    return "Debug";
            }
            return null;
        }

        /// <summary>
        /// Only exact matches parse: "ClientSpooling" gives SpoolerMode.ClientSpooling, while
        /// "clientspooling" or "Client Spooling" returns null, as does a null string.
        /// </summary>
        internal static SpoolerMode? ParseSpoolerMode(this string value)
        {
            switch(value)
            {
                case "Server":
                    return SpoolerMode.Server;
                case "Cloud":
                    return SpoolerMode.Cloud;
                case "ClientSpooling":
                    return SpoolerMode.ClientSpooling;
                case "ClientNonSpooling":
                    return SpoolerMode.ClientNonSpooling;
                case "Production":
                    return SpoolerMode.Production;
                case "Development":
                    return SpoolerMode.Development;
                case "Simulator":
                    return SpoolerMode.Simulator;
                case "Debug":
                    return SpoolerMode.Debug;
            }
            return null;
        }
    }
}
