/*
 * Checks a username and password asynchronously, separately for ordinary users and administrators.
 */
namespace Ipp.Server
{
    public interface IUserAuthenticator
    {
        Task<bool> Authenticate(string username, string password);
        Task<bool> AuthenticateAdmin(string username, string password);
    }
}
