/*
 * Represents one DHCP option as a code plus optional value bytes, with content-based equality,
 * binary serialization and parsing. Codes 0 and 255 occupy one byte with no length or value. Every
 * other code is laid out as the code, a length byte, then that many value bytes. ParseIpAddresses
 * reads a value as consecutive 4-byte addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Spooler.Configuration.Remote.Dhcp;

public sealed record DhcpOption(byte Code, byte[]? Value = null) : ISerializable
{
    public bool Equals(DhcpOption? other)
    {
        if (other is null)
        {
            return false;
        }

        if (GetType() != other.GetType())
        {
            return false;
        }

        // The record's default equality would compare array references, so the bytes are compared
        // instead. Two null values are also equal.
        return Code == other.Code
               && (Value == other.Value || (Value != null && other.Value != null && Value.SequenceEqual(other.Value)));
    }

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Code);
        if (Value != null)
        {
            // The bytes are hashed so that options equal under Equals get equal hashes.
            hash.AddBytes(Value);
        }

        return hash.ToHashCode();
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(Code);
        if (Code != 0 && Code != 255)
        {
            writer.Write((byte)Value!.Length);
            writer.Write(Value.AsSpan());
        }
    }

    public static DhcpOption Parse(Span<byte> rawDhcpOption)
    {
        var code = rawDhcpOption[0];

        return code switch
        {
            0 or 255 => new DhcpOption(code),
            _ => new DhcpOption(code, rawDhcpOption.Slice(2, rawDhcpOption[1] + 2 - 2).ToArray())
        };
    }

    public static ICollection<IPAddress> ParseIpAddresses(DhcpOption dhcpOption)
    {
        try
        {
            // An 8-byte value yields two addresses, while a 6-byte value throws here.
            if (dhcpOption.Value!.Length % 4 != 0)
            {
                throw new InvalidOperationException("DHCP Option value is not divisible by 4 which means it does not contain valid IP addresses");
            }

            var result = new List<IPAddress>();
            for (var i = 0; i < dhcpOption.Value.Length; i += 4)
            {
                result.Add(new IPAddress(dhcpOption.Value.AsSpan()[i..(i + 4)]));
            }

            return result;
        }
        catch (Exception exception)
        {
            // Any failure, including a null value, is rethrown carrying the option code.
            throw new DhcpPacketParseException($"Parsing DHCP option {dhcpOption.Code} failed", exception);
        }
    }
}
