/*
 * Exception for a failed native call that carries the non-zero result code in its message.
 */
using System;

namespace Mako.Wrapper
{
    public class MakoDllException : Exception
    {
        public MakoDllException(string message, int errorCode) : base($"An unexpected error occurred in Mako: {message}, error: {errorCode}")
        {
        }
    }
}
