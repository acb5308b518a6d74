/*
 * Process entry point: registers type converters, then either runs the spooler as a Windows
 * service or builds and runs the web host in the console through SpoolerBootstrapper, logging any
 * startup failure before Serilog is flushed.
 */
using Destructurama;
using Serilog;
using Serilog.Extensions.Logging;
using Spooler.Options;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using TorleTec.Logging.Scope;

namespace Spooler.Host
{
    public static class Program
    {
        private const string RunAsServiceFlag = "--run-as-service";

        public static async Task Main(string[] args)
        {
            using var activityScope = new ActivityScope();
            var isService = false;
            
            try
            {
                ConfigureTypeConverters();
                
                // The flag counts only on Windows; on other platforms it is ignored and the host
                // runs in the console.
                isService = args.Contains(RunAsServiceFlag) &&
                            RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
                
                if (isService)
                {
                    // The working directory moves to the executable's folder because the
                    // bootstrapper resolves its configuration files and content root from the
                    // current directory.
                    System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location)!);
                    var spoolerWindowsService = new SpoolerWindowsService();
                    ServiceBase.Run(spoolerWindowsService);
                }
                else
                {
                    using var bootstrapper = new SpoolerBootstrapper();
                    bootstrapper.InitializeWebHost();
                    await bootstrapper.Run();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error occurred during starting Spooler");
                // The exception leaves Main only in service mode; in console mode it is logged and
                // Main returns normally.
                if (isService)
                {
                    throw;
                }
            }
            
            Log.CloseAndFlush();
        }

        private static void ConfigureTypeConverters()
        {
            // Registering the code page provider makes legacy code page encodings available. The
            // converters let TypeDescriptor-based conversion, as used by configuration binding,
            // build Encoding and IPAddress values from strings.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            TypeDescriptor.AddAttributes(typeof(Encoding), new TypeConverterAttribute(typeof(EncodingTypeConverter)));
            TypeDescriptor.AddAttributes(typeof(IPAddress), new TypeConverterAttribute(typeof(IpAddressTypeConverter)));
        }
    }
}
