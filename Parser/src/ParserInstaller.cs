/*
 * Registers every service the parser executable needs on one service collection and routes logging
 * to Serilog. The factories and the modifier are singletons. Parsers, renderers and the job parser
 * are transient, so each resolution builds a fresh object. The Mako wrapper is shared through its
 * static instance.
 */
using System.IO;
using System.IO.Abstractions;
using LegacyParser;
using Microsoft.Extensions.DependencyInjection;
using Mako.Wrapper;
using Microsoft.Extensions.Logging;
using Parser.Parsers;
using Parser.Renderers;
using Serilog;
using Serilog.Events;
using TorleTec.Logging.Scope.Extensions;

namespace Parser
{
    public static class ParserInstaller
    {
        public static IServiceCollection InstallParser(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddLogging(ConfigureLogger);

            serviceCollection.AddSingleton<IJobStreamModifier, JobStreamModifier>()
                .AddTransient<IJobParser, JobParser>()
                .AddSingleton<IMakoInstance>(_ =>
                {
                    // Reuses the process-wide MakoInstance.Instance instead of constructing one,
                    // so every consumer resolved from this provider works on the same Mako
                    // instance.
                    return MakoInstance.Instance;
                });

            serviceCollection.AddTransient<NullParser>()
                .AddTransient<MakoPdfParser>()
                .AddTransient<MakoXpsParser>()
                .AddTransient<MakoPclXlParser>()
                .AddTransient<MakoPostScriptParser>()
                .AddTransient<LegacyParserAdapter>()
                .AddTransient<ILegacyParser, LegacyParser.LegacyParser>()
                .AddSingleton<IParserFactory, ParserFactory>();

            serviceCollection.AddSingleton<IFileSystem, FileSystem>();
            serviceCollection.AddSingleton<IRendererFactory, RendererFactory>();

            serviceCollection.AddTransient<MakoPdfRenderer>()
                .AddTransient<MakoXpsRenderer>()
                .AddTransient<MakoPostScriptRenderer>()
                .AddTransient<MakoPclXlRenderer>()
                .AddTransient<LegacyRendererAdapter>()
                .AddTransient<NullRenderer>();

            return serviceCollection;
        }

        private static void ConfigureLogger(ILoggingBuilder loggingBuilder)
        {
            // The path is relative to the current working directory, not the executable's folder,
            // so the log location depends on where the process is started.
            string path = Path.Combine(Directory.GetCurrentDirectory(), "logs", "parser.log");

            Serilog.Core.Logger serilogLogger = new LoggerConfiguration()
                .Enrich.WithActivityId()
                .Enrich.WithSourceContextAligned()
                .WriteTo.File(new CustomJsonFormatter(), path)
                .WriteTo.Console(standardErrorFromLevel: LogEventLevel.Verbose)
                .MinimumLevel.Verbose()
                .CreateLogger();

            // Passing true makes the logging provider dispose the Serilog logger when the service
            // provider is disposed.
            loggingBuilder.AddSerilog(serilogLogger, true);
            // Both Serilog and Microsoft logging are set to their lowest level, so no event is
            // filtered before it reaches the sinks.
            loggingBuilder.SetMinimumLevel(LogLevel.Trace);
        }
    }
}
