using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Spooler.Configuration
{
    /// <summary>
    /// Contains methods providing functionality for <see cref="KeyValuePair{TKey,TValue}"/>.
    /// </summary>
    public static class KeyValuePairExtensions
    {
        /// <summary>
        /// Substring match with no word boundaries. "pin" also masks keys like "Spinner" or
        /// "Mapping".
        /// </summary>
        private static readonly IEnumerable<string> BadWordsAnywhere = ImmutableList.Create<string>(
            "password", "credentials", "pin", "pass");

        /// <summary>
        /// Matched only as a suffix of the lowercased key, e.g. "Tls:Pem:Key" is masked.
        /// </summary>
        private static readonly IEnumerable<string> BadWordsAtTheEnd = ImmutableList.Create<string>(
            "pem:key");

        /// <summary>
        /// Provides a value to be used for configuration logging.
        /// </summary>
        /// <param name="kvp">KeyValuePair to operate on.</param>
        /// <returns>Either the value of the key-value pair, or a masked string, if the key contains a forbidden expression.</returns>
        public static string ObfuscatedValue(this KeyValuePair<string, string> kvp)
        {
            // A null key throws in IsKeyBad. The value itself is never inspected, only the key.
            if (IsKeyBad(kvp.Key))
            {
                return "***";
            }

            return kvp.Value;
        }

        private static bool IsKeyBad(string key)
        {
            // ToLower uses the current culture, so matching can vary by culture for non-ASCII
            // keys.
            var lowercaseKey = key.ToLower();

            return BadWordsAnywhere.Any(badWord => lowercaseKey.Contains(badWord)) ||
                   BadWordsAtTheEnd.Any(badWord => lowercaseKey.EndsWith(badWord));
        }
    }
}
