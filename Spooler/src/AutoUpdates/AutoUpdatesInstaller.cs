/*
 * Registers the auto-update services as singletons in a dependency-injection container. The
 * process factory, update executor and zip extractor are chosen by the operating system at
 * registration time. SpoolerUpdater sits on top: it uses the package, which downloads, verifies
 * and extracts, and the executor, which runs the extracted update.
 */
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Spooler.AutoUpdates.Internal;
using Spooler.AutoUpdates.Internal.Unix;
using Spooler.AutoUpdates.Internal.Windows;

namespace Spooler.AutoUpdates
{
    public static class AutoUpdatesInstaller
    {
        public static void InstallAutoUpdates(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IFileSystem, FileSystem>();
            serviceCollection.AddSingleton<IPackage, UpdatePackage>();
            serviceCollection.AddSingleton<IFileSignatureVerifier, FileSignatureVerifier>();
            serviceCollection.AddSingleton<ICertificateSubjectParser, BouncyCastleCertificateSubjectParser>();

            // The check runs once, when services are registered, so every later resolution gets
            // the implementations chosen here; any operating system other than Windows gets the
            // Unix set.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                serviceCollection.AddSingleton<IProcessFactory, WindowsProcessFactory>();
                serviceCollection.AddSingleton<IUpdateExecutor, WindowsUpdateExecutor>();
                serviceCollection.AddSingleton<IZipExtractor, ZipExtractor>();
            }
            else
            {
                serviceCollection.AddSingleton<IProcessFactory, UnixProcessFactory>();
                serviceCollection.AddSingleton<IUpdateExecutor, UnixUpdateExecutor>();
                serviceCollection.AddSingleton<IZipExtractor, ShellZipExtractor>();
            }

            serviceCollection.AddSingleton<ISpoolerUpdater, SpoolerUpdater>();
        }
    }
}
