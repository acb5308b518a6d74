/*
 * Carries a job's optional finishing settings (stapling, punching, folding, binding) as nullable
 * values that Newtonsoft.Json binds under lower-case property names, and converts the Binding enum
 * to and from its text form. The converters map each of the six listed Binding members to a string
 * equal to its member name and back, and return null for anything outside that set, so a value
 * survives a round trip only if it is one of those six.
 */
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public class AdvancedFinishingOptions
    {
        /// <summary>
        /// Initializes a new instance of the AdvancedFinishingOptions class.
        /// </summary>
        public AdvancedFinishingOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AdvancedFinishingOptions class.
        /// </summary>
        public AdvancedFinishingOptions(Stapling? stapling = default(Stapling?), Punching? punching = default(Punching?), Folding? folding = default(Folding?), Binding? binding = default(Binding?))
        {
            // Each argument defaults to null, so any finishing step the caller leaves out stays
            // null rather than taking the enum's zero value.
            Stapling = stapling;
            Punching = punching;
            Folding = folding;
            Binding = binding;
        }

        /// <summary>
        /// Gets or sets Stapling options.
        /// </summary>
        [JsonProperty(PropertyName = "stapling")]
        public Stapling? Stapling { get; set; }

        /// <summary>
        /// Gets or sets Punching options.
        /// </summary>
        [JsonProperty(PropertyName = "punching")]
        public Punching? Punching { get; set; }

        /// <summary>
        /// Gets or sets Folding options.
        /// </summary>
        [JsonProperty(PropertyName = "folding")]
        public Folding? Folding { get; set; }

        /// <summary>
        /// Gets or sets Binding options.
        /// </summary>
        [JsonProperty(PropertyName = "binding")]
        public Binding? Binding { get; set; }
    }

    internal static class BindingEnumExtension
    {
        internal static string ToSerializedValue(this Binding? value)
        {
            // A null input returns null at once; any other value is unwrapped and handed to the
            // non-nullable overload below, so both overloads agree on every member.
            return value == null ? null : ((Binding)value).ToSerializedValue();
        }

        internal static string ToSerializedValue(this Binding value)
        {
            switch (value)
            {
                case Binding.Unset:
                    return "Unset";
                case Binding.Top:
                    return "Top";
                case Binding.Left:
                    return "Left";
                case Binding.Right:
                    return "Right";
                case Binding.LongEdge:
                    return "LongEdge";
                case Binding.ShortEdge:
                    return "ShortEdge";
                // Any Binding value not listed above, such as a number cast to Binding that names
                // no member, yields null rather than a string.
                default:
                    return null;
            }
        }

        internal static Binding? ParseBinding(this string value)
        {
            // Matching is exact and case-sensitive, so "top" or " Top" falls to default and
            // returns null, as does a null string.
            switch (value)
            {
                case "Unset":
                    return Binding.Unset;
                case "Top":
                    return Binding.Top;
                case "Left":
                    return Binding.Left;
                case "Right":
                    return Binding.Right;
                case "LongEdge":
                    return Binding.LongEdge;
                case "ShortEdge":
                    return Binding.ShortEdge;
                default:
                    return null;
            }
        }
    }
}
