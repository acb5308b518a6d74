/*
 * Builds a ProcessStartInfo for the parser from any number of arguments.
 */
using System.Diagnostics;
using Spooler.Domain;

namespace Spooler.ParserProcessWrapper
{
    internal interface IParserProcessFactory
    {
        public ProcessStartInfo CreateParserProcess(params string[] arguments);
    }
}
