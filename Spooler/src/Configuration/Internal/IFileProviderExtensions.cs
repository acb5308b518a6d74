/*
 * Adds a helper that reads a whole file from an IFileProvider as text, disposing the stream and
 * reader when the method returns.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.Extensions.FileProviders;

namespace Spooler.Configuration.Internal;

internal static class IFileProviderExtensions
{
    public static string ReadFileToEnd(this IFileProvider fileProvider, string path)
    {
        using Stream stream = fileProvider.GetFileInfo(path).CreateReadStream();
        using StreamReader streamReader = new StreamReader(stream);
        return streamReader.ReadToEnd();
    }
}
