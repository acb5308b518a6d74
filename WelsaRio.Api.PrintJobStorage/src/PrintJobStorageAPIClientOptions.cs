using System;
using Azure;
using Azure.Core;

namespace WelsaRio.Api.PrintJobStorage
{
    /// <summary> Client options for PrintJobStorageAPIClient. </summary>
    public class PrintJobStorageAPIClientOptions : ClientOptions
    {
        /// <summary>
        /// Not referenced in this file; the constructor default names the version directly.
        /// </summary>
        private const ServiceVersion LatestVersion = ServiceVersion.V1_0_0;

        /// <summary> The version of the service to use. </summary>
        public enum ServiceVersion
        {
            /// <summary> Service version "1.0.0". </summary>
            V1_0_0 = 1,
        }

        /// <summary> The version of the service to use. </summary>
        internal string Version { get; }

        /// <summary> Initializes new instance of PrintJobStorageAPIClientOptions. </summary>
        public PrintJobStorageAPIClientOptions(ServiceVersion version = ServiceVersion.V1_0_0)
        {
            // An enum value cast from an undefined integer lands in the default arm and throws
            // NotSupportedException.
            Version = version switch
            {
                ServiceVersion.V1_0_0 => "1.0.0",
                _ => throw new NotSupportedException()
            };
        }
    }
}
