/*
 * Identifies a user; a null, empty or whitespace display name falls back to the user name.
 */
namespace Spooler.Domain
{
    public class User
    {
        public readonly string DisplayName;
        public readonly string UserName;

        public User(string userName, string? displayName)
        {
            UserName = userName;
            DisplayName = string.IsNullOrWhiteSpace(displayName)
                ? userName
                : displayName;
        }
    }
}
