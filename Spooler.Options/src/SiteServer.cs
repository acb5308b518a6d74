/*
 * Describes one server endpoint: scheme, host and ports, with the constructor defaulting to https,
 * job service port 5000 and spooler port 5002. The commands port and alias fall back to derived
 * values when unset, and both address forms are built from scheme, host and job service port.
 */
namespace Spooler.Options;

public sealed record SiteServer
{
    #region Members

    private string? alias;
    private int? jobServiceCommandsPort;
    private string scheme;
    private string host;
    private int jobServicePort;
    private int serverSpoolerPort;

    #endregion

    public string Scheme
    {
        get => scheme;
        set => scheme = value;
    }

    public string Host
    {
        get => host;
        set => host = value;
    }

    public int JobServicePort
    {
        get => jobServicePort;
        set => jobServicePort = value;
    }

    public int ServerSpoolerPort
    {
        get => serverSpoolerPort;
        set => serverSpoolerPort = value;
    }

    public int JobServiceCommandsPort
    {
        // An unset commands port reads as JobServicePort, so with the default 5000 it also returns
        // 5000.
        get => jobServiceCommandsPort ?? JobServicePort;
        set => jobServiceCommandsPort = value;
    }

    public string Alias
    {
        get => string.IsNullOrEmpty(alias) ? GetJobServiceAddress() : alias;
        set => alias = value;
    }

    public SiteServer()
    {
        scheme = "https";
        jobServicePort = 5000;
        serverSpoolerPort = 5002;
    }

    public string GetJobServiceAddress() => $"{Scheme}://{Host}:{JobServicePort}";

    public Uri GetJobServiceUri()
    {
        var uriBuilder = new UriBuilder(Scheme, Host, JobServicePort);
        return uriBuilder.Uri;
    }
}
