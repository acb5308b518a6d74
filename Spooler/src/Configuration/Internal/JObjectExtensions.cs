/*
 * Reshapes a flat JSON configuration object into one grouped by options section. Each top-level
 * key is matched, ignoring case, against the public property names of the options types. It is
 * copied into the first matching section, or into UncategorizedOptions if none matches. A
 * SiteServerOptions key is instead handled by a separate pass that runs afterwards and copies only
 * its SiteServers list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Spooler.Options;
using System;

namespace Spooler.Configuration.Internal;

internal static class JObjectExtensions
{
    private const string SiteServerOptionsName = nameof(SiteServerOptions);

    /// <summary>
    /// Names are lowercased so the category checks can compare them against optionName.ToLower().
    /// </summary>
    private static IEnumerable<string> GetPropertyNames(Type type)
    {
        return type.GetProperties()
                   .Select((info, i) => info.Name.ToLower());
    }

    /// <summary>
    /// Each field holds a deferred LINQ query, so every Contains call below enumerates the type's
    /// properties again.
    /// </summary>
    private static readonly IEnumerable<string> jobReceivingOptionsProperties = GetPropertyNames(typeof(JobReceivingOptions));
    private static readonly IEnumerable<string> jobDeliveryOptionsProperties = GetPropertyNames(typeof(JobDeliveryOptions));
    private static readonly IEnumerable<string> spoolerOptionsProperties = GetPropertyNames(typeof(SpoolerOptions));
    private static readonly IEnumerable<string> authenticationOptionsProperties = GetPropertyNames(typeof(AuthenticationOptions));
    private static readonly IEnumerable<string> identityProviderOptions = GetPropertyNames(typeof(IdentityProviderOptions));

    private static readonly IEnumerable<string> structuredOptions = new[] { SiteServerOptionsName };

    /// <summary>
    /// The sections are created first so every category indexed with ! below already exists, even
    /// when the input has no matching key.
    /// </summary>
    public static JObject StructurizeFlatOptions(this JObject jObject)
    {
        var transformedConfiguration = InitializeJObject();

        PickUpAndCategorizeUnstructuredOptions(jObject, transformedConfiguration);
        PickUpStructuredOptions(jObject, transformedConfiguration);

        return transformedConfiguration;
    }

    private static void PickUpAndCategorizeUnstructuredOptions(JObject jObject, JObject transformedConfiguration)
    {
        // This check uses the default case-sensitive comparison, unlike the category checks, so
        // only a key spelled exactly SiteServerOptions skips the flat pass.
        foreach ((string? optionName, JToken? optionValue) in jObject)
            if (!structuredOptions.Contains(optionName))
            {
                string category = "UncategorizedOptions";

                // The order of the checks settles ties: a name that is a property of both
                // JobReceivingOptions and SpoolerOptions lands in JobReceivingOptions.
                if (jobReceivingOptionsProperties.Contains(optionName.ToLower()))
                    category = "JobReceivingOptions";
                else if (jobDeliveryOptionsProperties.Contains(optionName.ToLower()))
                    category = "JobDeliveryOptions";
                else if (spoolerOptionsProperties.Contains(optionName.ToLower()))
                    category = "SpoolerOptions";
                else if (authenticationOptionsProperties.Contains(optionName.ToLower()))
                    category = "AuthenticationOptions";
                else if (identityProviderOptions.Contains(optionName.ToLower()))
                    category = "IdentityProviderOptions";
                else if (nameof(SiteServerOptions.RemoteEdgeSiteServerConfigUrl).ToLower().Equals(optionName.ToLower()))
                    category = SiteServerOptionsName;

                // The key keeps its original spelling inside the chosen section.
                transformedConfiguration[category]![optionName] = optionValue;
            }
    }

    private static void PickUpStructuredOptions(JObject jObject, JObject transformedConfiguration)
    {
        CollectSiteServerOptions(jObject, transformedConfiguration);
    }

    private static void CollectSiteServerOptions(JObject jObject, JObject transformedConfiguration)
    {
        if (!jObject.ContainsKey(SiteServerOptionsName))
        {
            return;
        }

        // Example: {"SiteServerOptions": {"SiteServers": [...]}} becomes {"SiteServerOptions":
        // {"SiteServersFromJobService": [...]}}; other keys under SiteServerOptions are not
        // copied.
        if (jObject[SiteServerOptionsName]![nameof(SiteServerOptions.SiteServers)] is not null)
        {
            transformedConfiguration[SiteServerOptionsName] = new JObject();
            transformedConfiguration[SiteServerOptionsName]![nameof(SiteServerOptions.SiteServersFromJobService)]
                = jObject[SiteServerOptionsName]![nameof(SiteServerOptions.SiteServers)];
        }
    }

    /// <summary>
    /// All seven sections are always present in the result, left empty when nothing was assigned to
    /// them.
    /// </summary>
    private static JObject InitializeJObject()
    {
        return new JObject
        {
            ["JobReceivingOptions"] = new JObject(),
            ["UncategorizedOptions"] = new JObject(),
            ["JobDeliveryOptions"] = new JObject(),
            ["SpoolerOptions"] = new JObject(),
            ["AuthenticationOptions"] = new JObject(),
            ["IdentityProviderOptions"] = new JObject(),
            [SiteServerOptionsName] = new JObject()
        };
    }
}
