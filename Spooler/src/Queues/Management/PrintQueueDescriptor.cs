/*
 * Plain data holders that describe a print queue by its queue name, an optional display name and
 * an optional driver with its native configuration.
 */
namespace Spooler.Queues.Management;

public class PrintQueueDescriptor
{
    public string? DisplayName { get; set; }

    public string QueueName { get; set; } = null!;

    public DriverDescriptor? Driver { get; set; }
}

public class DriverDescriptor
{
    public string? Name { get; set; } = null!;

    public string? NativeConfiguration { get; set; } = null!;
}
