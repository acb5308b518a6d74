/*
 * Defines the exception raised when an access token or the token endpoint cannot be obtained, with
 * the usual constructor set including serialization support.
 */
using System.Runtime.Serialization;

namespace Spooler.JobReception.Store.Cloud;

[Serializable]
public class TokenManagerException : Exception
{
    public TokenManagerException()
    {
    }

    protected TokenManagerException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public TokenManagerException(string message) : base(message)
    {
    }

    public TokenManagerException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
