/*
 * OIDC credentials carrying a username and password, each of which validation requires to be
 * non-empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Spooler.Options.CloudServiceAccount;

public record OidcPasswordCredentials : AbstractOidcCredentials
{
    [Required(ErrorMessage = "Username cannot be empty")]
    public required string Username { get; set; }

    [Required(ErrorMessage = "Password cannot be empty")]
    public required string Password { get; set; }
}
