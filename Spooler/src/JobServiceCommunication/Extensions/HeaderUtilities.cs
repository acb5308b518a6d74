using System.Collections.Generic;
using Microsoft.Net.Http.Headers;

namespace Spooler.JobServiceCommunication.Extensions
{
    /// <summary>
    /// Utility class for header management.
    /// </summary>
    public static class HeaderUtilities
    {
        /// <summary>
        /// Create Authorization header from string.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        /// <returns>The header or null.</returns>
        public static Dictionary<string, List<string>> CreateAuthorizationHeader(string accessToken)
        {
            // Null, empty or whitespace tokens give null headers, so the request is sent without
            // Authorization and is not rejected here.
            if (string.IsNullOrWhiteSpace(accessToken) == false)
            {
                return new Dictionary<string, List<string>>
                {
                    { HeaderNames.Authorization, new List<string> { $"Bearer {accessToken}" } },
                };
            }

            return null;
        }
    }
}
