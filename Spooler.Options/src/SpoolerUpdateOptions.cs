/*
 * Defines update checking settings (certificate and signature requirements, auto update, and the
 * required common names and countries) with value equality, plus an empty options class and a
 * status reporting interval with jitter. Equality and hashing cover the same five properties, so
 * equal instances produce equal hash codes. The obsolete RequireMatchingCertificateFields is
 * excluded from both.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Cirrus.Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Spooler.Options;

public sealed class SpoolerUpdateOptions : IEquatable<SpoolerUpdateOptions>
{
    public bool RequireTrustedCertificate { get; set; } = true;

    [Obsolete("Has no effect.", false)]
    public bool RequireMatchingCertificateFields { get; set; } = true;

    public bool RequireValidSignature { get; set; } = true;

    public bool AutoUpdateEnabled { get; set; } = true;

    public ICollection<string> RequiredCommonNames { get; set; } = ClearOnFirstAddList<string>.Create("Northwind Traders Ltd.");

    public ICollection<string> RequiredCountries { get; set; } = ClearOnFirstAddList<string>.Create("CZ");

    public bool Equals(SpoolerUpdateOptions? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Collections are compared with static object.Equals, which treats two nulls as equal and
        // otherwise defers to the collection's own Equals.
        return RequireTrustedCertificate == other.RequireTrustedCertificate &&
               RequireValidSignature == other.RequireValidSignature &&
               AutoUpdateEnabled == other.AutoUpdateEnabled &&
               Equals(RequiredCommonNames, other.RequiredCommonNames) &&
               Equals(RequiredCountries, other.RequiredCountries);
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The type must match exactly, so an argument of another type returns false instead of
        // throwing on the cast.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((SpoolerUpdateOptions) obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Multiply-xor mixing with 397, where unchecked lets overflow wrap: with all three
            // flags true (hash 1), the value goes 1, then 396, then 157213 before the collections
            // are mixed in.
            int hashCode = RequireTrustedCertificate.GetHashCode();
            hashCode = (hashCode * 397) ^ RequireValidSignature.GetHashCode();
            hashCode = (hashCode * 397) ^ AutoUpdateEnabled.GetHashCode();
            hashCode = (hashCode * 397) ^ (RequiredCommonNames != null ? RequiredCommonNames.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (RequiredCountries != null ? RequiredCountries.GetHashCode() : 0);
            return hashCode;
        }
    }
}

public class UncategorizedOptions
{ }

public class StatusReportingOptions
{
    public TimeSpan ReportingInterval { get; set; } = TimeSpan.FromHours(3);

    public TimeSpan MaxJitter { get; set; } = TimeSpan.FromMinutes(15);
}
