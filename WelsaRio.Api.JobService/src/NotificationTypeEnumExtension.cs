/*
 * Converts NotificationType to and from text. Only Window has a case, so "Window" round-trips, and
 * any other value or string, including null, yields null.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class NotificationTypeEnumExtension
    {
        internal static string ToSerializedValue(this NotificationType? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this NotificationType value)
        {
            switch( value )
            {
                case NotificationType.Window:
                    return "Window";
            }
            return null;
        }

        internal static NotificationType? ParseNotificationType(this string value)
        {
            switch( value )
            {
                case "Window":
                    return NotificationType.Window;
            }
            // An unknown notification type string is reported as null rather than as an error.
            return null;
        }
    }
}
