/*
 * Maps the spooler's start and stop requests on Windows onto IWindowsServiceManager for one fixed
 * service name, passing its bool results straight through.
 */
namespace SpoolerUpdater.SpoolerLifecycle.Windows
{
	internal class WindowsSpoolerManager: ISpoolerManager
	{
		private const string spoolerServiceName = "TorleTecSQ-SPOOLER";

		private readonly IWindowsServiceManager windowsServiceManager;

		public WindowsSpoolerManager(IWindowsServiceManager windowsServiceManager)
		{
			this.windowsServiceManager = windowsServiceManager;
		}

		public bool StartSpooler() => windowsServiceManager.Start(spoolerServiceName);

		public bool StopSpooler() => windowsServiceManager.Stop(spoolerServiceName);
	}
}
