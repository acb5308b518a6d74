/*
 * Entry point of the command-line tool. It builds the dependency-injection container, resolves
 * itself from it and dispatches on the parsed verb to parsing, rendering or modification. Each
 * path returns a process exit code: 0 for success, 1 for a failed operation and 2 when the
 * arguments cannot be parsed. Parsing writes its JSON result to stdout, while logs go to stderr
 * and a file.
 */
using CommandLine;
using System;
using System.Collections.Generic;
using System.Linq;
using Parser.InputParameters;
using Parser.Renderers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using TorleTec.Logging.Scope;

namespace Parser
{
    internal partial record Program(IServiceProvider ServiceProvider, ILogger<Program> Logger)
    {
        private static int Main(string[] args)
        {
            ServiceCollection serviceCollection = new ServiceCollection();
            serviceCollection.InstallParser();
            // This registration lets the container supply the record's IServiceProvider and logger
            // constructor parameters.
            serviceCollection.AddSingleton<Program>();
            using ServiceProvider scopedProvider = serviceCollection.BuildServiceProvider();
            // DoWork completes before the using scope ends, so the provider and its Serilog logger
            // are disposed only after the exit code has been computed.
            return scopedProvider.GetRequiredService<Program>().DoWork(args);
        }

        private int DoWork(string[] args)
        {
            Logger.LogInformation("Parser started with {Parameters}", args.ToList());
            // Each options type is a verb. MapResult calls the lambda for whichever verb matched,
            // or the error handler when the arguments do not parse.
            return CommandLine.Parser.Default.ParseArguments<ParserParameters, RendererParameters, ModificationParams>(args)
                .MapResult(
                (ParserParameters opts) => StartParsing(opts),
                (RendererParameters opts) => StartRendering(opts),
                (ModificationParams opts) => ModifyDocumentSize(opts),
                (IEnumerable<Error> errs) => HandleParserError(errs));
        }

        private int StartParsing(ParserParameters parameters)
        {
            IJobParser jobParser = ServiceProvider.GetService<IJobParser>();
            try
            {
                // The work runs inside an ActivityScope built from the request's Guid, and the
                // scope is disposed on every return path.
                using (new ActivityScope(parameters.Guid))
                {
                    string? result = jobParser.Run(parameters.InputFile, parameters.JobLanguages, parameters.SkipColorAnalysis);

                    if (result != null)
                    {
                        Console.WriteLine(result);
                        return 0;
                    }

                    return 1;
                }
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is mapped to exit code 1 here; other exceptions escape
                // DoWork.
                Logger.LogError(ex, "Error parsing the program arguments");
                return 1;
            }
        }

        private int StartRendering(RendererParameters parameters)
        {
            IRendererFactory rendererFactory = ServiceProvider.GetService<IRendererFactory>();
            // The renderer is created outside the try. The factory falls back to NullRenderer on
            // its own, and that renderer's false result becomes exit code 1.
            IRenderer renderer = rendererFactory.CreateRenderer(parameters.JobLanguages);

            try
            {
                using (new ActivityScope(parameters.Guid))
                {
                    return renderer.Render(parameters.InputFile, parameters.OutputFile, parameters.Dpi) ? 0 : 1;
                }
            }
            catch (ArgumentException ex)
            {
                Logger.LogError(ex, "Error creating job preview.");
                return 1;
            }
        }

        private int HandleParserError(IEnumerable<Error> errs)
        {
            Logger.LogError("Error occured when parsing input parameters. Preview rendering is was terminated.");
            return 2;
        }
    }
}
