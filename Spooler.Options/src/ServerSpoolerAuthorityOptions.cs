/*
 * Holds a client id and client secret pair, with no defaults.
 */
namespace Spooler.Options
{
    public class ServerSpoolerAuthorityOptions
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
