/*
 * Exposes locally held site server options, with methods to obtain the local options and save
 * them.
 */
using Spooler.Options;

namespace Spooler.Configuration
{
    public interface ILocalOptions
    {
        SiteServerOptions SiteServerOptions { get; }
        
        ILocalOptions GetLocalOptions();
        void SaveLocalOptions();
    }
}
