/*
 * Reads printer and TCP/IP port data through WMI queries on root\CIMV2 to map between Windows
 * printers and queue names. A queue name is stored as the Queue property of a port, a printer
 * refers to its port by PortName, and the printer's Name is the display name. The methods follow
 * these links in both directions, sometimes chaining two queries. Query failures are logged and
 * turned into empty, null or false results instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using System.Management;

namespace Spooler.Queues.Management.Windows;

internal class WindowsQueuesFinder : IWindowsQueuesFinder
{
    private readonly ILogger<WindowsQueuesFinder> logger;

    public WindowsQueuesFinder(ILogger<WindowsQueuesFinder> logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped. The reverse order would double the
    /// backslash added for each quote. For example, a\b'c becomes a\\b\'c, and null becomes an
    /// empty string.
    /// </summary>
    internal static string EscapeWqlValue(string? value)
    {
        return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// Quotes and backslashes in the pattern are escaped, but "%" stays a LIKE wildcard. For each
    /// printer found, a second query reads the queue name from its port.
    /// </summary>
    public IEnumerable<PrintQueueDescriptor> LoadWindowsQueues(string searchPattern)
    {
        List<PrintQueueDescriptor> listOfQueuesWithNameLikeSearchPattern = new List<PrintQueueDescriptor>();

        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT * FROM Win32_Printer WHERE PortName LIKE '" + EscapeWqlValue(searchPattern) + "'");

            foreach (ManagementBaseObject queue in searcher.Get())
            {
                using (queue)
                {
                    string queueDisplayName = queue["Name"].ToString()!;
                    string portName = queue["PortName"].ToString()!;
                    // This is null when no TCP/IP port with that name is found or the lookup
                    // fails, and the null is stored in QueueName as it is.
                    string queueName = GetQueueName(portName)!;

                    listOfQueuesWithNameLikeSearchPattern.Add(new PrintQueueDescriptor
                    {
                        QueueName = queueName,
                        DisplayName = queueDisplayName,
                        Driver = new DriverDescriptor { Name = queue["DriverName"].ToString() }
                    });
                }
            }
        }
        catch (Exception exception)
        {
            // Descriptors added before the failure are still returned.
            logger.LogError(exception, "Failed to retrieve queues.");
        }

        logger.LogDebug("Found {QueueCount} queues.", listOfQueuesWithNameLikeSearchPattern.Count);

        return listOfQueuesWithNameLikeSearchPattern;
    }

    /// <summary>
    /// Resolves the display name through the port, then checks that a printer with that name
    /// exists. A failed or empty lookup ends in false.
    /// </summary>
    public bool QueueExists(string queueName)
    {
        try
        {
            string displayName = GetDisplayName(queueName);

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT * FROM Win32_Printer WHERE Name = '{EscapeWqlValue(displayName)}'");
            if (searcher.Get().Count > 0)
            {
                return true;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to verify if queue {QueueName} exists.", queueName);
        }

        logger.LogDebug("Queue {QueueName} does not exist.", queueName);
        return false;
    }

    /// <summary>
    /// When several ports carry the same queue name, the display name found for the last port wins.
    /// When none match, the method returns null despite its non-nullable return type.
    /// </summary>
    public string GetDisplayName(string queueName)
    {
        string? queue = null;
        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT * FROM Win32_TCPIPPrinterPort WHERE Queue = '{EscapeWqlValue(queueName)}'");
            foreach (ManagementObject port in searcher.Get().Cast<ManagementObject>().Where(port => port != null!))
            {
                queue = GetQueue(port["Name"].ToString()!);
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to get queue with queue name {QueueName}.", queueName);
        }

        return queue!;
    }

    /// <summary>
    /// Returns the Queue property of the last port with this exact name, or null when there is none
    /// or the query fails.
    /// </summary>
    private string? GetQueueName(string portName)
    {
        string? queue = null;
        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT * FROM Win32_TCPIPPrinterPort WHERE Name = '{EscapeWqlValue(portName)}'");
            foreach (ManagementObject port in searcher.Get().Cast<ManagementObject>().Where(port => port != null!))
            {
                queue = port["Queue"].ToString();
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to get queue with port {PortName}.", portName);
        }

        return queue;
    }

    /// <summary>
    /// Matches printers with LIKE on the escaped port name. When several match, the last printer's
    /// Name is returned, and null when none match.
    /// </summary>
    private string? GetQueue(string portName)
    {
        string? queue = null;
        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT * FROM Win32_Printer WHERE PortName LIKE '{EscapeWqlValue(portName)}'");
            foreach (ManagementBaseObject port in searcher.Get())
            {
                queue = port["Name"].ToString();
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to get queue with port name {PortName}.", portName);
        }

        return queue;
    }
}
