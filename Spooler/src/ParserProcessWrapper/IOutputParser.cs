/*
 * Converts a parser's output text into PrintJobProperties.
 */
using Spooler.Domain;

namespace Spooler.ParserProcessWrapper
{
    internal interface IOutputParser
    {
        PrintJobProperties Parse(string parserOutput);
    }
}
