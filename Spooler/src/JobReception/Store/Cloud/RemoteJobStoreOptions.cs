/*
 * Holds the base address that every remote job store request is built on.
 */
namespace Spooler.JobReception.Store.Cloud;

public class RemoteJobStoreOptions
{
    public Uri Uri { get; set; }
}
