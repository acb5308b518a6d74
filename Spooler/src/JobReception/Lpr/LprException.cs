/*
 * Exception for LPR-specific failures, with message, inner-exception and serialization
 * constructors that pass straight through to Exception.
 */
namespace Spooler.JobReception.Lpr;

[Serializable]
public class LprException : Exception
{
    public LprException(string message) : base(message)
    {
    }

    public LprException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected LprException(
        System.Runtime.Serialization.SerializationInfo serializationInfo,
        System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {
    }
}
