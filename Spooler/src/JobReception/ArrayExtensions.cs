/*
 * Truncates an array to at most maxLength elements and returns the same instance when it already
 * fits.
 */
namespace Spooler.JobReception;

public static class ArrayExtensions
{
    public static T[] SelfOrSubArray<T>(this T[] data, int maxLength)
    {
        if (data.Length <= maxLength)
            return data;

        var result = new T[maxLength];
        Array.Copy(data, result, maxLength);
        return result;
    }
}
