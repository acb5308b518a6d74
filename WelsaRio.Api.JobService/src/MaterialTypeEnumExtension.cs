/*
 * Converts MaterialType values to strings equal to their member names and parses those strings
 * back. The ten cases in each switch mirror one another, so MaterialType.Petg becomes "Petg" and
 * "Petg" returns MaterialType.Petg.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class MaterialTypeEnumExtension
    {
        /// <summary>
        /// A null MaterialType gives null, so an unset material type stays unset; otherwise the
        /// non-nullable overload below does the lookup.
        /// </summary>
        internal static string ToSerializedValue(this MaterialType? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this MaterialType value)
        {
            switch( value )
            {
                case MaterialType.Pla:
                    return "Pla";
                case MaterialType.Pva:
                    return "Pva";
                case MaterialType.Abs:
                    return "Abs";
                case MaterialType.Hips:
                    return "Hips";
                case MaterialType.PlaMax:
                    return "PlaMax";
                case MaterialType.PlaLite:
                    return "PlaLite";
                // Capitalization follows the member name exactly, for example "PlaHtpro", so a
                // sender must use the same casing for parsing to succeed.
                case MaterialType.PlaHtpro:
                    return "PlaHtpro";
                case MaterialType.NonOilen:
                    return "NonOilen";
                case MaterialType.PlaExtfil:
                    return "PlaExtfil";
                case MaterialType.Petg:
                    return "Petg";
            }
            // Any value without a case here, such as an integer cast to MaterialType, serializes
            // to null.
            return null;
        }

        internal static MaterialType? ParseMaterialType(this string value)
        {
            // Comparison is whole-string and case-sensitive: "Pla" matches, but "PLA" and "PlaMax
            // " do not and reach return null.
            switch( value )
            {
                case "Pla":
                    return MaterialType.Pla;
                case "Pva":
                    return MaterialType.Pva;
                case "Abs":
                    return MaterialType.Abs;
                case "Hips":
                    return MaterialType.Hips;
                case "PlaMax":
                    return MaterialType.PlaMax;
                case "PlaLite":
                    return MaterialType.PlaLite;
                case "PlaHtpro":
                    return MaterialType.PlaHtpro;
                case "NonOilen":
                    return MaterialType.NonOilen;
                case "PlaExtfil":
                    return MaterialType.PlaExtfil;
                case "Petg":
                    return MaterialType.Petg;
            }
            return null;
        }
    }
}
