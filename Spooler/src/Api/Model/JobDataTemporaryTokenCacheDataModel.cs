/*
 * Holds a job id, user name and display name for caching under a temporary token, with helpers for
 * the cache key and new tokens.
 */
using System;

namespace Spooler.Api.Model;

[Serializable]
internal sealed class JobDataTemporaryTokenCacheDataModel {
    public JobDataTemporaryTokenCacheDataModel(Guid jobId, string userName, string displayName) {
        JobId = jobId;
        UserName = userName;
        DisplayName = displayName;
    }

    public Guid JobId { get; }
    public string UserName { get; }
    public string DisplayName { get; }

    public static string GetMemoryCacheKey(string token) {
        return $"JobDataTemporaryToken_{token}";
    }

    public static string GenerateNewToken() {
        // Two GUIDs in N format give a 64-character hex token without hyphens.
        return $"{Guid.NewGuid():N}{Guid.NewGuid():N}";
    }
}
