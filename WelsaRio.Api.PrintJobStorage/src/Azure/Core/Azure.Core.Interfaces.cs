/*
 * Declares internal contracts for operations that report their state, for sources that build a
 * typed result from a service Response, and for models that write themselves to JSON or XML
 * writers.
 */
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Azure.Core
{
    internal interface IOperation
    {
        ValueTask<OperationState> UpdateStateAsync(bool async, CancellationToken cancellationToken);
    }

    internal interface IOperationSource<T>
    {
        /// <summary>
        /// Sync and async forms come as a pair, so an implementer builds T from the same Response
        /// on either call path.
        /// </summary>
        T CreateResult(Response response, CancellationToken cancellationToken);

        ValueTask<T> CreateResultAsync(Response response, CancellationToken cancellationToken);
    }

    internal interface IOperation<T>
    {
        ValueTask<OperationState<T>> UpdateStateAsync(bool async, CancellationToken cancellationToken);
    }

    internal interface IUtf8JsonSerializable
    {
        void Write(Utf8JsonWriter writer);
    }

    internal interface IXmlSerializable
    {
        void Write(XmlWriter writer, string nameHint);
    }

    internal enum OperationFinalStateVia
    {
        AzureAsyncOperation = 0,
        Location = 1,
        OriginalUri = 2,
    }
}
