/*
 * Holds an authentication type and username and gives the pair value equality, so two instances
 * with the same type and username compare equal and hash alike.
 */
using System;

namespace Spooler.Options;

public class AuthenticationOptions : IEquatable<AuthenticationOptions>
{
    public AuthenticationType? AuthenticationType { get; set; }

    public string Username { get; set; } = string.Empty;

    public bool Equals(AuthenticationOptions? other)
    {
        if (other is null)
        {
            return false;
        }

        return ReferenceEquals(this, other)
               || (AuthenticationType == other.AuthenticationType && Username == other.Username);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((AuthenticationOptions)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // A null type counts as 0 and a null username as hash 0. Multiplying by 397 keeps the
            // type's bits apart before the XOR, and unchecked lets the product wrap instead of
            // throwing.
            return ((AuthenticationType.HasValue ? (int)AuthenticationType.Value : 0) * 397) ^ (Username != default ? Username.GetHashCode() : 0);
        }
    }
}
