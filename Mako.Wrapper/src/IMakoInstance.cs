/*
 * Entry-point contract that opens a file in a given format or converts a job stream.
 */
using System;

namespace Mako.Wrapper
{
    public interface IMakoInstance : IDisposable
    {
        IMakoAssembly Open(string assemblyFile, FileFormat fileFormat);
        void Modify(FileFormat inputFileFormat, FileFormat outputFileFormat, ModificationOptions options);
    }
}
