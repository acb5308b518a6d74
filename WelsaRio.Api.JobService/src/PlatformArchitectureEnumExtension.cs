/*
 * Converts PlatformArchitecture to and from "X64" and "Arm64"; each of these strings round-trips
 * to its member, and anything else becomes null.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PlatformArchitectureEnumExtension
    {
        internal static string ToSerializedValue(this PlatformArchitecture? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this PlatformArchitecture value)
        {
            switch( value )
            {
                case PlatformArchitecture.X64:
                    return "X64";
                case PlatformArchitecture.Arm64:
                    return "Arm64";
            }
            return null;
        }

        internal static PlatformArchitecture? ParsePlatformArchitecture(this string value)
        {
            // Matching is case-sensitive, so "x64" or "ARM64" returns null. A caller receiving
            // null cannot tell a null input from an unsupported one.
            switch( value )
            {
                case "X64":
                    return PlatformArchitecture.X64;
                case "Arm64":
                    return PlatformArchitecture.Arm64;
            }
            return null;
        }
    }
}
