/*
 * Starts and stops Windows services by name with ServiceController, waiting up to timeouts read
 * from current options on each call. Outcomes are reported as a bool, and failures are logged
 * rather than thrown. Stop escalates to killing the service's process when a stop request does not
 * finish in time.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;

namespace SpoolerUpdater.SpoolerLifecycle.Windows
{
	internal class WindowsServiceManager: IWindowsServiceManager
	{
		private readonly ILogger logger;
		private readonly IOptionsMonitor<SpoolerUpdaterOptions> spoolerUpdaterOptions;

		public WindowsServiceManager(IOptionsMonitor<SpoolerUpdaterOptions> spoolerUpdaterOptions, ILogger<WindowsServiceManager> logger)
		{
			this.spoolerUpdaterOptions = spoolerUpdaterOptions;
			this.logger = logger;
		}

		public bool Start(string serviceName)
		{
			try
			{
				var timeout = spoolerUpdaterOptions.CurrentValue.SpoolerWindowsServiceStartTimeout;
				var controller = new ServiceController(serviceName);
				controller.Start();
				// WaitForStatus throws System.ServiceProcess.TimeoutException when the timeout
				// passes, and the outer catch logs that and returns false.
				controller.WaitForStatus(ServiceControllerStatus.Running, timeout);

				if (controller.Status != ServiceControllerStatus.Running)
				{
					logger.LogError("Windows service {ServiceName} has not started in given timeout {ServiceTimeout}. It might be stuck.", serviceName, timeout);
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				logger.LogError(e, "Windows service {ServiceName} could not be started.", serviceName);
				return false;
			}
		}

		public bool Stop(string serviceName)
		{
			try
			{
				var timeout = spoolerUpdaterOptions.CurrentValue.SpoolerWindowsServiceStopTimeout;
				var controller = new ServiceController(serviceName);

				// A service that is already stopped counts as success, so stopping twice is
				// harmless.
				if (controller.Status == ServiceControllerStatus.Stopped)
				{
					return true;
				}

				if (!controller.CanStop)
				{
					logger.LogError("Windows service {ServiceName} cannot be stopped because it looks like it does not accept STOP command. Windows service might be incorrectly configured.", serviceName);
					return false;
				}

				controller.Stop();

				try
				{
					controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
				}
				catch (Exception e)
				{
					// A timeout is only logged, so the kill fallback below can still run. Any
					// other exception is rethrown to the outer catch, which returns false.
					if (e is System.ServiceProcess.TimeoutException)
					{
						logger.LogError("Windows service {ServiceName} has not stopped in given timeout {ServiceTimeout}. It might be stuck.", serviceName, timeout);
					}
					else
					{
						logger.LogError(e, "Unknown exception while waiting for Windows service {ServiceName} to stop.", serviceName);
						throw;
					}
				}

				if (controller.Status != ServiceControllerStatus.Stopped)
				{
					logger.LogInformation("Trying to kill the Windows service {ServiceName}.", serviceName);
					try
					{
						//the only way to get the pid of a process is by querying wmi, unfortunately..
						string wmiPath = "Win32_service.Name='" + serviceName + "'";
						ManagementObject wmiObject = new ManagementObject(wmiPath);
						// WMI returns ProcessId as a boxed unsigned integer, so it is unboxed as
						// UInt32 before it is converted to int.
						int processPid = (int)(UInt32)wmiObject.GetPropertyValue("ProcessId");
						Process process = Process.GetProcessById(processPid);
						logger.LogInformation("Service: {serviceName}, Process ID: {processId}", serviceName, processPid);
						process.Kill();
					}
					catch (Exception ex)
					{
						logger.LogError(ex, "Couldn't kill the Windows service {ServiceName}.", serviceName);
						return false;
					}
					// Success is reported as soon as Kill returns, without waiting for the process
					// to exit or for the service status to change.
					return true;
				}

				return true;
			}
			catch (Exception e)
			{
				logger.LogError(e, "Windows service {ServiceName} could not be stopped.", serviceName);
				return false;
			}
		}
	}
}
