using Spooler.Processes.Async;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using System.Management;
using System.Text;
using Spooler.Options;

namespace Spooler.Queues.Management.Windows;

internal class WindowsQueueManager : IQueueManager
{
    private readonly IAsyncProcessExecutor asyncProcessExecutor;
    private readonly ILogger<WindowsQueueManager> logger;
    private readonly IOptionsModifiedMonitor<JobReceivingOptions> receivingOptionsMonitor;
    private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;
    private readonly IWindowsQueuesFinder windowsQueuesFinder;

    public WindowsQueueManager(
        IWindowsQueuesFinder windowsQueuesFinder,
        IAsyncProcessExecutor asyncProcessExecutor,
        IOptionsModifiedMonitor<JobReceivingOptions> receivingOptionsMonitor,
        IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
        ILogger<WindowsQueueManager> logger)
    {
        this.windowsQueuesFinder = windowsQueuesFinder;
        this.asyncProcessExecutor = asyncProcessExecutor;
        this.receivingOptionsMonitor = receivingOptionsMonitor;
        this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        this.logger = logger;
    }

    public async Task<bool> DeployPrintQueue(string username, PrintQueueDescriptor printQueueDescriptor, CancellationToken cancellationToken)
    {
        // Backslashes and commas are stripped before the display name is placed in the printui
        // command below.
        SanitizeDisplayName(printQueueDescriptor);

        // The receiving port number from the current job-receiving options, converted to text for
        // the WMI PortNumber property.
        string portNumber = receivingOptionsMonitor.CurrentValue.SQLPRPrt.ToString();
        string queueName = printQueueDescriptor.QueueName;
        printQueueDescriptor.DisplayName ??= printQueueDescriptor.QueueName;

        // For username "alice" and queue "Sales", the port name is "Q-alice-Sales".
        string portName = QueueNameHelpers.PrefixedQueueName(username, printQueueDescriptor.QueueName);

        // The port must exist before the queue is created, because printui binds the new printer
        // to this port by name. If port creation fails, nothing else is attempted.
        if (!TryCreatePort(queueName, portNumber, portName))
        {
            return false;
        }

        logger.LogInformation("Successfully created printer port with name {PortName} on port number {PortNumber}", portName, portNumber);

        // If this step fails, the port created above stays in place. A later deploy overwrites it
        // because the port is written with UpdateOrCreate.
        if (!await TryCreateQueue(username, printQueueDescriptor, portName, cancellationToken))
        {
            logger.LogWarning("Print queue {DisplayName} could not be created", printQueueDescriptor.DisplayName);
            return false;
        }

        logger.LogInformation("Successfully created print queue {DisplayName}", printQueueDescriptor.DisplayName);

        // A null or empty configuration means the deployment is complete once the queue exists.
        string? nativeConfiguration = GetNativeConfiguration(printQueueDescriptor.Driver);
        if (string.IsNullOrEmpty(nativeConfiguration))
        {
            return true;
        }

        logger.LogInformation("Applying native configuration {NativeConfiguration}", nativeConfiguration);
        // The outcome of applying the configuration becomes the overall result, even though the
        // port and the queue already exist at this point.
        return await TryApplyNativeConfiguration(printQueueDescriptor.DisplayName, nativeConfiguration, cancellationToken);
    }

    /// <summary>
    /// Existence is checked by resolving the display name through the user's port, which is named
    /// after the prefixed queue name.
    /// </summary>
    public Task<bool> IsPrintQueueDeployed(string username, string queueName, CancellationToken cancellationToken)
    {
        // The WMI lookup runs synchronously on the caller's thread, and the returned task is
        // already completed.
        return Task.FromResult(!string.IsNullOrEmpty(GetDisplayNameForPort(QueueNameHelpers.PrefixedQueueName(username, queueName))));
    }

    /// <summary>
    /// Returns the Name of the first printer bound to the port. It returns an empty string when no
    /// printer matches, when Name is not a string, or when the query throws (the exception is
    /// logged). Callers treat an empty result as "not deployed".
    /// </summary>
    private string GetDisplayNameForPort(string portName)
    {
        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT Name FROM Win32_Printer WHERE PortName = '{WindowsQueuesFinder.EscapeWqlValue(portName)}'");
            foreach (ManagementBaseObject printer in searcher.Get())
            {
                return printer["Name"] as string ?? string.Empty;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to get queue with port name {PortName}.", portName);
        }

        return string.Empty;
    }

    public Task<IEnumerable<PrintQueueDescriptor>> GetDeployedPrintQueues(string username, CancellationToken cancellationToken)
    {
        // "%" is the WQL LIKE wildcard, so for "alice" the pattern "Q-alice-%" matches every
        // printer whose port name starts with that user's prefix.
        return Task.FromResult(windowsQueuesFinder.LoadWindowsQueues($"{QueueNameHelpers.QueuePrefix(username)}%"));
    }

    public Task<bool> DeleteDeployedPrintQueue(string username, string queueName, CancellationToken cancellationToken)
    {
        string portName = QueueNameHelpers.PrefixedQueueName(username, queueName);
        // When no printer uses the port, displayName is empty. The delete query below then matches
        // nothing and still succeeds, so the method goes on to remove the port.
        string displayName = GetDisplayNameForPort(portName);

        logger.LogInformation("Corresponding display name {DisplayName} found for queue {QueueName}", displayName, queueName);

        // The printer is removed before its port, which reverses the order of creation. A failure
        // here stops the method and leaves the port untouched.
        if (!TryDeleteQueue(displayName))
        {
            logger.LogWarning("Queue {DisplayName} could not be deleted", displayName);
            return Task.FromResult(false);
        }

        if (!TryRemovePort(portName))
        {
            logger.LogWarning("Port for queue {QueueName} and display name {DisplayName} could not be deleted", queueName, displayName);
            // A failed port removal still reports success, because the queue itself is already
            // gone.
            return Task.FromResult(true);
        }

        logger.LogInformation("Successfully removed deployed print queue {QueueName} with display name {DisplayName}", queueName, displayName);
        return Task.FromResult(true);
    }

    /// <summary>
    /// Changes the descriptor in place, for example "Sales\Floor,2" becomes "SalesFloor2". A null
    /// display name is left as it is.
    /// </summary>
    private static void SanitizeDisplayName(PrintQueueDescriptor printQueueDescriptor)
    {
        if (printQueueDescriptor.DisplayName != null && (printQueueDescriptor.DisplayName.Contains('\\') || printQueueDescriptor.DisplayName.Contains(',')))
        {
            printQueueDescriptor.DisplayName = printQueueDescriptor.DisplayName!.Replace("\\", string.Empty)
                .Replace(",", string.Empty);
        }
    }

    /// <summary>
    /// Inside a single-quoted PowerShell string, the ASCII apostrophe and the listed Unicode single
    /// quotes all act as delimiters, and doubling one yields it literally. For example, "O'Neil"
    /// becomes "O''Neil". A null value becomes an empty string.
    /// </summary>
    private static string EscapePowerShellValue(string? value)
    {
        return (value ?? string.Empty)
            .Replace("'", "''")
            .Replace("\u2018", "\u2018\u2018")
            .Replace("\u2019", "\u2019\u2019")
            .Replace("\u201A", "\u201A\u201A")
            .Replace("\u201B", "\u201B\u201B");
    }

    private string? GetNativeConfiguration(DriverDescriptor? driver)
    {
        // The driver's own configuration takes priority. The options file name is used only when
        // the driver or its NativeConfiguration is null. An empty string from the driver does not
        // fall back, so configuration is skipped.
        return driver?.NativeConfiguration ?? spoolerOptionsMonitor.CurrentValue.DriverConfigurationFileName;
    }

    /// <summary>
    /// Any exception is logged and reported as false. On success the port sends to the local host
    /// at the receiving port number, and its Queue property holds the unprefixed queue name.
    /// </summary>
    private bool TryCreatePort(string queueName, string portNumber, string portName)
    {
        logger.LogDebug("Creating printer port with name {PortName} on port number {PortNumber}", portName, portNumber);

        try
        {
            using ManagementObject port = new ManagementClass(new ManagementPath("Win32_TCPIPPrinterPort")).CreateInstance()!;
            if (port != null!)
            {
                port.Properties["Name"].Value = portName;
                port.Properties["Protocol"].Value = 2;
                port.Properties["HostAddress"].Value = "127.0.0.1";
                port.Properties["PortNumber"].Value = portNumber;
                port.Properties["Queue"].Value = queueName;
                port.Properties["ByteCount"].Value = true;
                // UpdateOrCreate overwrites an existing port with the same name instead of
                // failing, so deploying the same queue again succeeds.
                port.Put(new PutOptions { Type = PutType.UpdateOrCreate });
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, @"An exception occured during print port creation {PortName}", portName);
            return false;
        }

        return true;
    }

    private async Task<bool> TryCreateQueue(string username, PrintQueueDescriptor printQueueDescriptor, string portName, CancellationToken cancellationToken)
    {
        // A driver is required because printui is given it through /m.
        string? driver = GetDriver(printQueueDescriptor);
        if (string.IsNullOrEmpty(driver))
        {
            logger.LogError("The driver name was not provided. Unable to create print queue without driver");
            return false;
        }

        logger.LogInformation("Creating print queue {DisplayName} with driver {DriverName}", printQueueDescriptor.DisplayName, driver);

        // Each value is single-quoted and escaped, so display names, port names or driver names
        // containing spaces or quotes stay single arguments.
        string psCommand = $@"rundll32 printui.dll,PrintUIEntry /q /if /z /b '{EscapePowerShellValue(printQueueDescriptor.DisplayName)}' /r '{EscapePowerShellValue(portName)}' /m '{EscapePowerShellValue(driver)}' /u";
        ProcessResult result = await ExecuteQueueProcess(psCommand, cancellationToken);

        // Empty standard error and exit code 0 are not enough on their own. The printer must also
        // be found on the user's port afterwards.
        bool queueCreatedSucessfully = result.StandardError.Length == 0 && result.ExitCode == 0;
        if (queueCreatedSucessfully)
        {
            queueCreatedSucessfully = await IsPrintQueueDeployed(username, printQueueDescriptor.QueueName, cancellationToken);
        }

        return queueCreatedSucessfully;
    }

    private async Task<bool> TryApplyNativeConfiguration(string displayName, string nativeConfigurationFile, CancellationToken cancellationToken)
    {
        // A relative file name is combined with the configured folder, while a rooted file name
        // replaces it. For example, with folder C:\App\cfg and file "a.dat", the path is
        // C:\App\cfg\a.dat.
        string absoluteOntCfgFilePath = Path.GetFullPath(Path.Combine(GetPathToFolder(), nativeConfigurationFile));

        logger.LogInformation("Trying to apply native configuration {ConfigurationFilePath}", absoluteOntCfgFilePath);

        string psCommand = $@"rundll32 printui.dll PrintUIEntry /q /Sr /n '{EscapePowerShellValue(displayName)}' /a '{EscapePowerShellValue(absoluteOntCfgFilePath)}' g d u p r";
        ProcessResult result = await ExecuteQueueProcess(psCommand, cancellationToken);
        // Success uses the same test as queue creation, but without checking the printer
        // afterwards.
        return result.StandardError.Length == 0 && result.ExitCode == 0;
    }

    private async Task<ProcessResult> ExecuteQueueProcess(string psCommand, CancellationToken cancellationToken)
    {
        // PowerShell's -EncodedCommand expects Base64 of UTF-16LE text, which Encoding.Unicode
        // produces. This means the command needs no quoting inside the process arguments.
        string encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(psCommand));

        ProcessStartInfo processStartInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = @"-NoProfile -ExecutionPolicy unrestricted -EncodedCommand " + encodedCommand,
            UseShellExecute = false,
            RedirectStandardError = true
        };

        // Each printui call is limited to one minute.
        ProcessResult result = await asyncProcessExecutor.ExecuteProcess(processStartInfo, TimeSpan.FromMinutes(1), cancellationToken);

        // The standard error lines are logged together as one error, while callers separately
        // treat any standard error output as failure.
        if (result.StandardError.Length != 0)
        {
            logger.LogError(string.Join(Environment.NewLine, result.StandardError));
        }

        return result;
    }

    /// <summary>
    /// If a driver is present but its Name is null, the method returns null rather than falling
    /// back to the configured driver name, and queue creation then fails.
    /// </summary>
    private string? GetDriver(PrintQueueDescriptor printQueueDescriptor)
    {
        if (printQueueDescriptor.Driver != null)
        {
            return printQueueDescriptor.Driver.Name;
        }

        return spoolerOptionsMonitor.CurrentValue.DriverName;
    }

    /// <summary>
    /// A relative folder is resolved against the parent of the directory that holds this assembly.
    /// For example, with the assembly in C:\App\bin and folder "cfg", the result is C:\App\cfg. A
    /// rooted folder is returned unchanged.
    /// </summary>
    private string GetPathToFolder()
    {
        bool isPathRooted = Path.IsPathRooted(spoolerOptionsMonitor.CurrentValue.DriverConfigurationFolderPath);
        var path = Path.GetDirectoryName(typeof(WindowsQueueManager).Assembly.Location) ?? "";

        if (!isPathRooted)
        {
            return Path.Combine(Directory.GetParent(path)!.FullName, spoolerOptionsMonitor.CurrentValue.DriverConfigurationFolderPath);
        }

        return spoolerOptionsMonitor.CurrentValue.DriverConfigurationFolderPath;
    }

    /// <summary>
    /// Deletes every printer whose name matches exactly. When nothing matches, it still returns
    /// true, and only an exception makes it return false.
    /// </summary>
    private bool TryDeleteQueue(string displayName)
    {
        logger.LogInformation("Trying to remove queue {DisplayName}", displayName);

        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT * FROM Win32_Printer WHERE Name = '{WindowsQueuesFinder.EscapeWqlValue(displayName)}'");

            foreach (ManagementBaseObject printerWithDisplayName in searcher.Get())
            {
                (printerWithDisplayName as ManagementObject)?.Delete();
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to remove queue {DisplayName}", displayName);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Deletes every TCP/IP port with this exact name, returning true when none exist. The log
    /// messages label the port name as the queue.
    /// </summary>
    private bool TryRemovePort(string portName)
    {
        logger.LogDebug("Trying to remove corresponding port for queue {QueueName}", portName);

        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT * FROM Win32_TCPIPPrinterPort WHERE Name = '{WindowsQueuesFinder.EscapeWqlValue(portName)}'");

            foreach (ManagementBaseObject queue in searcher.Get())
            {
                (queue as ManagementObject)?.Delete();
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to remove port for queue {QueueName}", portName);
            return false;
        }

        return true;
    }
}
