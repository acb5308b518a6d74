/*
 * Runs the spooler as an operating-system service: OnStart creates a bootstrapper, initializes its
 * web host and awaits Run, logging and rethrowing any failure.
 */
using Serilog;
using System;
using System.ServiceProcess;

namespace Spooler.Host
{
    public class SpoolerWindowsService : ServiceBase
    {
        /// <summary>
        /// Because this method is async void, it returns to the service controller at the first
        /// incomplete await. The bootstrapper is disposed only when Run finishes.
        /// </summary>
        protected override async void OnStart(string[] args)
        {
            Log.Information("Starting service.");
            try
            {
                using var bootstrapper = new SpoolerBootstrapper();
                bootstrapper.InitializeWebHost();
                await bootstrapper.Run();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error occurred during starting Spooler service");
                throw;
            }
        }

        protected override void OnStop()
        {
            // Only logs; no shutdown is requested from here.
            Log.Information("Stopping service.");
        }
    }
}
