/*
 * Fetches the client configuration from a site server over HTTP and merges it into a local JSON
 * cache file. Load, which the constructor also registers with the load notifier, resets error
 * logging and retrieves the configuration through two nested retry policies wrapped around a pass
 * over every site server. On success it hands the parsed JSON to Save. Update takes configuration
 * pushed by the update notifier and saves it the same way. Save writes the file only when the
 * remote content differs from the cache. The provider never sets its own Data here.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Polly;
using Serilog;
using Serilog.Events;
using Spooler.Configuration.Internal;

namespace Spooler.Configuration.Remote;

public class WelsaRioConfigurationProvider : ConfigurationProvider
{
    private const string ConfigurationResourcePath = "/configuration/CLIENT_V3";

    /// <summary>
    /// Pause between attempts, both between servers within one pass and between passes.
    /// </summary>
    private readonly TimeSpan retryDelay = TimeSpan.FromSeconds(5);

    private readonly WelsaRioConfigurationSource source;
    private readonly ILogger logger;

    /// <summary>
    /// Base address of the most recent request, used only in log messages.
    /// </summary>
    private Uri? lastUri;
    /// <summary>
    /// Lets only the first download error of a Load be logged; Load turns it back on.
    /// </summary>
    private bool shouldLogError = true;

    public WelsaRioConfigurationProvider(WelsaRioConfigurationSource source, ILogger logger)
    {
        this.source = source;
        this.logger = logger;

        source.ConfigurationUpdateNotifier.RegisterCallbackForNotifications(Update);
        source.ConfigurationLoadNotifier.RegisterCallbackForNotifications(Load);
    }

    #region Overrides of ConfigurationProvider

    public override void Load()
    {
        shouldLogError = true;
        var result = RetrieveConfiguration();
        // A fallback to the cache leaves the result failed, so nothing is saved and the existing
        // cache file stays as it is.
        if (result.Outcome == OutcomeType.Successful && result.Result is not null)
        {
            var remoteConfiguration = JObject.Parse(result.Result.Content.ReadAsStringAsync().GetAwaiter().GetResult()).StructurizeFlatOptions();

            Save(remoteConfiguration);
        }
    }

    #endregion

    private void Update(JObject configuration)
    {
        logger.Information("Configuration in WelsaRio has been updated. Updating configuration.");
        var remoteConfiguration = configuration.StructurizeFlatOptions();
        Save(remoteConfiguration);
    }

    private void Save(JObject remoteConfiguration)
    {
        var localConfiguration = source.FileProvider.GetFileInfo(source.CachePath).Exists
            ? JObject.Parse(source.FileProvider.ReadFileToEnd(source.CachePath))
            : new JObject();

        // Equal content means no write, so the file is left untouched when nothing changed.
        if (JToken.DeepEquals(localConfiguration, remoteConfiguration))
        {
            logger.Information("Cached configuration is the same as remote configuration. Using cached configuration");
            return;
        }

        // Remote values win, keys found only in the cache survive, and arrays are replaced whole:
        // cache {a:1, b:[1,2]} merged with remote {b:[3]} gives {a:1, b:[3]}.
        localConfiguration.Merge(remoteConfiguration, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        // The write goes to CachePath through File directly, not through the FileProvider used for
        // the reads above.
        File.WriteAllText(source.CachePath, localConfiguration.ToString());
        if (logger.IsEnabled(LogEventLevel.Information))
        {
            logger.Information("Configuration cache saved to {@CachedConfigurationPathsource}", source.CachePath);
        }
    }

    private PolicyResult<HttpResponseMessage> RetrieveConfiguration()
    {
        if (logger.IsEnabled(LogEventLevel.Information))
        {
            logger.Information("Configuration retrieval. Will keep retrying until successful. List of potential site servers {@SiteServers}", source.BaseAddressProvider.RetrieveAll());
        }

        // Read once, so every retry decision below depends on whether a cache existed when
        // retrieval began.
        var cachedConfigurationExists = source.FileProvider.GetFileInfo(source.CachePath).Exists;

        // Retries a pass that failed with an exception the per-server policy handled, such as a
        // timeout. A pass that ended on error status codes is retried only while no cache exists.
        // A pass ending in an exception that policy did not handle is returned as it is.
        var policyBuilder = Policy.HandleResult<PolicyResult<HttpResponseMessage>>(result => result is { Outcome: OutcomeType.Failure, ExceptionType: ExceptionType.HandledByThisPolicy }
            || (result is { Outcome: OutcomeType.Failure, FaultType: FaultType.ResultHandledByThisPolicy } && !cachedConfigurationExists));

        // Runs only after the limited policy gives up. It raises the load-failed notification,
        // logs the server list again when that notification returns true, and starts another round
        // after the delay.
        var forever = policyBuilder
            .WaitAndRetryForever(_ =>
            {
                logger.Verbose("Retry attempts for configuration load reached.");
                if (source.ConfigurationLoadFailedNotifier.Notify() && logger.IsEnabled(LogEventLevel.Information))
                {
                    logger.Information("Configuration retrieval. Will keep retrying until successful. List of potential site servers {@SiteServers}", source.BaseAddressProvider.RetrieveAll());
                }

                return retryDelay;
            });

        // With MaxConfigurationLoadRetries 2, a round has up to three passes over all servers
        // before the forever policy takes over.
        var limited = policyBuilder
            .WaitAndRetry(source.BaseAddressProvider.MaxConfigurationLoadRetries, _ => retryDelay);

        // Wrap puts forever outside limited, so the forever policy only sees a result that limited
        // has exhausted.
        var result = Policy.Wrap(forever, limited)
            .Execute(() => RetrieveConfigurationForAllSiteServers(cachedConfigurationExists));

        if (result.Outcome == OutcomeType.Successful)
        {
            if (logger.IsEnabled(LogEventLevel.Information))
            {
                logger.Information("Downloaded Spooler configuration from {@SiteServerEndpoint}", lastUri!);
            }
        }
        else
        {
            // With a cache, an unhandled exception or failed status codes end here without an
            // exception, and Load keeps the cached file.
            if (cachedConfigurationExists)
            {
                if (logger.IsEnabled(LogEventLevel.Information))
                {
                    logger.Information("Site server '{@SiteServerEndpoint}' is inaccessible. Fall back to cached configuration.", lastUri!);
                }
            }
            else
            {
                logger.Verbose("Error during configuration retrieval");
                throw result.FinalException;
            }
        }

        return result;
    }

    private PolicyResult<HttpResponseMessage> RetrieveConfigurationForAllSiteServers(bool cachedConfigurationExists)
    {
        // One pass makes one request per server. With three servers that is one attempt and two
        // retries, each calling RetrieveNext, so the round-robin reaches every server once.
        var maxRetries = source.BaseAddressProvider.RetrieveAll().Count();

        if (maxRetries > 0)
        {
            var policy = Policy.HandleResult<HttpResponseMessage>(message => !message.IsSuccessStatusCode)
                .Or<HttpRequestException>(exception => !(exception.InnerException is AuthenticationException || cachedConfigurationExists) && Log(exception))
                .Or<TaskCanceledException>(Log)
                .WaitAndRetry(maxRetries - 1, _ => retryDelay);

            return policy.ExecuteAndCapture(
                token =>
                {
                    var baseAddress = new Uri(source.BaseAddressProvider.RetrieveNext());
                    lastUri = baseAddress;
                    var uri = new Uri(baseAddress, ConfigurationResourcePath);
                    return source.Client.GetAsync(uri, token).GetAwaiter().GetResult();
                },
                CancellationToken.None
            );
        }

        // An empty server list fails at once with an unhandled result, which the outer policies do
        // not retry.
        var exception = new Exception("No site servers found.");
        Log(exception);
        return PolicyResult<HttpResponseMessage>.Failure(exception, ExceptionType.Unhandled, new Context());
    }

    private bool Log(Exception exception)
    {
        // Always returns true, so it can serve as a filter predicate that logs as a side effect.
        if (shouldLogError)
        {
            logger.Error(exception, "Error during configuration download");
        }

        shouldLogError = false;
        return true;
    }
}
