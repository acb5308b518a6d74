/*
 * Holds a username and a display name, both optional strings.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class User
    {
        public User()
        {
        }

        /// <summary>
        /// The type has no Validate method, so null or empty names pass wherever a User is
        /// embedded, as in PrintJobCommand or PrintRequest.
        /// </summary>
        public User(string username = default(string), string displayName = default(string))
        {
            Username = username;
            DisplayName = displayName;
        }

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }
    }
}
