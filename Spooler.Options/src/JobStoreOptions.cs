/*
 * Holds where jobs are stored and whether free disk space is monitored, along with a minimum-space
 * setting. Equality and hashing rest only on Path.
 */
using System;
using Spooler.Domain;

namespace Spooler.Options
{
    public sealed class JobStoreOptions : IEquatable<JobStoreOptions>
    {
        public string Path { get; set; } = @"../../JobStore";
        public long MinimumDiskSpaceRequired { get; set; } = 500;
        public bool DiskSpaceMonitoringEnabled { get; set; } = true;

        public bool Equals(JobStoreOptions other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // string.Equals is ordinal and null-safe, so two null paths are equal.
            // MinimumDiskSpaceRequired and DiskSpaceMonitoringEnabled are not compared.
            return string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check, and since the class is sealed only another JobStoreOptions passes.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((JobStoreOptions)obj);
        }

        public override int GetHashCode()
        {
            return Path?.GetHashCode() ?? 0;
        }
    }
}
