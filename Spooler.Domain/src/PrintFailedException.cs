/*
 * Exception for a failed print, with the serialization constructor that Serializable exceptions
 * use to be rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace Spooler.Domain
{
    [Serializable]
    public class PrintFailedException : Exception
    {
        public PrintFailedException(string message) : base(message)
        {
        }

        protected PrintFailedException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(
            serializationInfo, streamingContext)
        {
        }
    }
}
