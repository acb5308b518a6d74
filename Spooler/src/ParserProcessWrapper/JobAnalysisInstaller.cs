/*
 * Registers the job-analysis services in the DI container, starting with the process executor that
 * the parser process runs on.
 */
using System.IO.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Processes;

namespace Spooler.ParserProcessWrapper
{
    public static class JobAnalysisInstaller
    {
        public static void InstallJobAnalysis(this IServiceCollection serviceCollection)
        {
            serviceCollection.InstallProcesses();
            // Transient, so each resolve yields a new ParserProcess; every other registration here
            // is one shared instance.
            serviceCollection.AddTransient<IParserProcess, ParserProcess>();
            serviceCollection.AddSingleton<IFileSystem, FileSystem>();
            serviceCollection.AddSingleton<IOutputParser, OutputParser>();
            serviceCollection.AddSingleton<IParserExecutableSelector, ParserExecutableSelector>();
            serviceCollection.AddSingleton<IParserProcessFactory, ParserProcessFactory>();
        }
    }
}
