/*
 * Exception raised when a site server alias matches no configured server or matches more than one.
 * The failure from the lookup is kept as the inner exception.
 */
using System;
using System.Runtime.Serialization;
using Spooler.Options;

namespace Spooler.Configuration.SiteServerResolution
{
    [Serializable]
    public class CannotSelectGivenSiteServerException : Exception
    {
        public CannotSelectGivenSiteServerException(string alias, Exception e)
            : base($"Selected alias {alias} does not exist in local.json or is there multiple times", e)
        {

        }

        /// <summary>
        /// Serialization constructor that runtime serialization of a [Serializable] exception uses
        /// to rebuild it.
        /// </summary>
        protected CannotSelectGivenSiteServerException(SerializationInfo serializationInfo, StreamingContext streamingContext) 
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
