/*
 * Defines a serializable exception that carries a message and can wrap an underlying exception as
 * its cause.
 */
using System;
using System.Runtime.Serialization;

namespace Spooler.Configuration.Remote.Dhcp;

[Serializable]
public class DhcpPacketParseException : Exception
{
    public DhcpPacketParseException(string message) : base(message)
    {

    }

    /// <summary>
    /// The wrapped exception becomes InnerException.
    /// </summary>
    public DhcpPacketParseException(string message, Exception innerException) : base(message, innerException)
    {

    }

    /// <summary>
    /// Rebuilds the exception from serialized data.
    /// </summary>
    protected DhcpPacketParseException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {

    }
}
