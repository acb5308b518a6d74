/*
 * Reads a context item only when it exists and has the expected type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Pipeline.Context
{
    public static class IPipelineContextExtensions
    {
        public static bool TryGetKeyAndCheckType<TType>(this IPipelineContext context, object key, out TType value)
        {
            // A key holding null or a value of another type yields false and default, just like a
            // missing key.
            var result = context.Items.TryGetValue(key, out var rawValue) && rawValue is TType;
            value = result ? (TType)rawValue : default;
            return result;
        }
    }
}
