/*
 * Web server settings: port 5002 over https by default, with host, certificate and request body
 * limit left null unless configured.
 */
using Cirrus.Certificates.Extensions;

namespace Spooler.Options;

public class HttpServerOptions
{
    public int Port { get; set; } = 5002;

    public string Host { get; set; }

    public CertificateConfigurationRecord CertificateOptions { get; set; }

    public string Scheme { get; set; } = "https";

    public long? MaxRequestBodySize { get; set; }
}
