using System;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    [Newtonsoft.Json.JsonObject("NotifyUserCommand")]
    public partial class NotifyUserCommand : Command
    {
        /// <summary>
        /// Initializes a new instance of the NotifyUserCommand class.
        /// </summary>
        public NotifyUserCommand()
        {
            // Username and NotificationMessage stay null here, so Validate will throw until both
            // are set.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the NotifyUserCommand class.
        /// </summary>
        /// <param name="username">Username specifing the receipient</param>
        /// <param name="notificationMessage">Notification message</param>
        /// <param name="notificationType">Type of the message</param>
        /// <param name="correlationId">An identifier for correlating a command
        /// with its execution result</param>
        public NotifyUserCommand(string username, string notificationMessage, System.Guid? correlationId = default(System.Guid?), NotificationType? notificationType = default(NotificationType?))
            : base(correlationId)
        {
            // Only null is checked by Validate, so an empty username or message passes.
            Username = username;
            NotificationMessage = notificationMessage;
            // NotificationType is optional; null means no type was given.
            NotificationType = notificationType;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets username specifing the receipient
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets notification message
        /// </summary>
        [JsonProperty(PropertyName = "notificationMessage")]
        public string NotificationMessage { get; set; }

        /// <summary>
        /// Gets or sets type of the message
        /// </summary>
        [JsonProperty(PropertyName = "notificationType")]
        public NotificationType? NotificationType { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // Checks stop at the first failure, so only Username is reported when both fields are
            // missing.
            if (Username == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "Username");
            }
            if (NotificationMessage == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "NotificationMessage");
            }
        }
    }
}
