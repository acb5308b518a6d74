/*
 * Identifies a single token request by its UTC creation time plus a random text part. ToString
 * writes the time's ticks, a dot and the random part, and TryParse splits at the first dot to
 * rebuild an equal instance. A nonce sent to a client and parsed back on return therefore finds
 * the same dictionary key. Equality and hashing use both parts.
 */
using System;
using System.Globalization;
using System.Text;

namespace Spooler.Client.Connections;

internal class Nonce : IEquatable<Nonce>
{
    public DateTime CreatedAt { get; private init; }

    private string RandomPart { get; set; }

    public Nonce()
    {
        CreatedAt = DateTime.UtcNow;
        // Base64 of the UTF-8 text of two GUIDs; Base64 output contains no dot, so the separator
        // written by ToString stays unambiguous.
        RandomPart = Convert.ToBase64String(
            Encoding.UTF8.GetBytes(Guid.NewGuid() + Guid.NewGuid().ToString()));
    }

    public bool Equals(Nonce other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // DateTime.Equals compares ticks and ignores Kind, so a parsed nonce with Unspecified kind
        // still equals its UTC original.
        return CreatedAt.Equals(other.CreatedAt) && RandomPart == other.RandomPart;
    }

    public static bool TryParse(string rawNonce, out Nonce nonce)
    {
        nonce = null;
        try
        {
            var dotIndex = rawNonce.IndexOf('.');
            if (dotIndex == -1)
            {
                return false;
            }

            var rawDateTime = rawNonce.Substring(0, dotIndex);
            // FromBinary on a plain tick count yields that many ticks with Unspecified kind; text
            // that is not a number throws and lands in the catch.
            var dateTime = DateTime.FromBinary(Convert.ToInt64(rawDateTime, CultureInfo.InvariantCulture));

            var randomPart = rawNonce.Substring(dotIndex + 1);

            if (string.IsNullOrEmpty(randomPart))
            {
                return false;
            }

            nonce = new Nonce { CreatedAt = dateTime, RandomPart = randomPart };

            return true;
        }
        catch (Exception)
        {
            // Null input, a malformed number or an out-of-range date all end here as false.
            return false;
        }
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

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((Nonce)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(CreatedAt, RandomPart);
    }

    public override string ToString()
    {
        return CreatedAt.Ticks.ToString(CultureInfo.InvariantCulture) + "." + RandomPart;
    }
}
