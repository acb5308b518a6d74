/*
 * Returns the parser executable's path together with its directory, as one tuple.
 */
namespace Spooler.ParserProcessWrapper
{
    internal interface IParserExecutableSelector
    {
        (string ExecutablePath, string ExecutableDirectory) GetParserExecutable();
    }
}
