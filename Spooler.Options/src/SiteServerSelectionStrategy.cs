/*
 * Enums for how a site server is selected and for which source supplies site servers.
 */
using System.ComponentModel.DataAnnotations;
using Cirrus.Extensions.Configuration.Binder.DataAnnotations;

namespace Spooler.Options;

public enum SiteServerSelectionStrategy
{
    Random,
    RoundRobin,
    Latency
}

public enum SiteServerSource
{
    Local,
    JobService,
    RESSC
}
