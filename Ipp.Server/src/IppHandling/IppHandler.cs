/*
 * Dispatches each incoming IPP request to the operation object that the injected factory returns
 * for the request's operation id, and returns that operation's response. Any exception thrown
 * while logging, resolving or executing the operation is logged and turned into a
 * server-internal-error reply, so the caller receives a message rather than an exception.
 */
namespace Ipp.Server.IppHandling
{
    using Ipp.Server.IppHandling.Operations;
    using Microsoft.Extensions.Logging;
    using System;
    using Ipp.Core;
    using Ipp.Converter;

    public class IppHandler : IIppHandler
    {
        private readonly Func<OperationId, IppOperation> _getIppOperation;
        private readonly ILogger<IppHandler> _logger;

        public IppHandler(
            ILoggerFactory loggerFactory,
            Func<OperationId, IppOperation> getIppOperation)
        {
            _getIppOperation = getIppOperation;
            _logger = loggerFactory.CreateLogger<IppHandler>();
        }

        public IIppMessage HandleIpp(IIppMessage requestMessage)
        {
            try
            {
                _logger.LogTrace("Received message with operation id {IppOperationId}", requestMessage.OperationId);
                // If the factory cannot map this id, or Execute fails, control ends in the catch
                // below.
                var operation = _getIppOperation(requestMessage.OperationId.Value);
                return operation.Execute(requestMessage);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error when responding to IPP request");
                return ErrorState(requestMessage.RequestId);
            }
        }

        /// <summary>
        /// A minimal reply that echoes the request id so the client can match it to its request,
        /// with version 2.0.
        /// </summary>
        private IIppMessage ErrorState(int requestId) => new IppMessage
        {
            VersionMajor = 2,
            VersionMinor = 0,
            RequestId = requestId,
            StatusCode = StatusCode.ServerInternalError
        };
    }
}
