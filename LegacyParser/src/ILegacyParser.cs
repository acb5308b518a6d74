/*
 * Disposable contract to list a job stream's page properties or render it to a file.
 */
namespace LegacyParser
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public interface ILegacyParser : IDisposable
    {
        IEnumerable<PageProperties> Parse(Stream input);

        void Render(Stream input, string outputPath, int dpi);
    }
}
