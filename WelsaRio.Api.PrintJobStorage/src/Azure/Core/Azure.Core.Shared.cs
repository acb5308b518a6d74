using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

// The helpers that a generated Azure.Core client carries in its own assembly, because the
// public Azure.Core package keeps them internal.
namespace Azure.Core.Pipeline
{
    /// <summary>
    /// Opens a tracing activity per client operation and turns unexpected responses into
    /// RequestFailedException.
    /// </summary>
    internal class ClientDiagnostics
    {
        private static readonly ActivitySource Source = new ActivitySource("WelsaRio.Api.PrintJobStorage");

        private readonly bool _tracingEnabled;

        public ClientDiagnostics(ClientOptions options)
        {
            _tracingEnabled = options.Diagnostics.IsDistributedTracingEnabled;
        }

        public DiagnosticScope CreateScope(string name, DiagnosticScope.ActivityKind kind = DiagnosticScope.ActivityKind.Internal)
            => new DiagnosticScope(_tracingEnabled ? Source : null, name, kind);

        public ValueTask<RequestFailedException> CreateRequestFailedExceptionAsync(Response response)
            => new ValueTask<RequestFailedException>(CreateRequestFailedException(response));

        public RequestFailedException CreateRequestFailedException(Response response) => new RequestFailedException(response);
    }

    internal sealed class DiagnosticScope : IDisposable
    {
        public enum ActivityKind
        {
            Internal, Server, Client, Producer, Consumer
        }

        private readonly ActivitySource _source;
        private readonly string _name;
        private readonly ActivityKind _kind;
        private Activity _activity;

        public DiagnosticScope(ActivitySource source, string name, ActivityKind kind)
        {
            _source = source;
            _name = name;
            _kind = kind;
        }

        public void Start() => _activity = _source?.StartActivity(_name, (System.Diagnostics.ActivityKind)_kind);

        public void Failed(Exception e) => _activity?.SetStatus(ActivityStatusCode.Error, e.Message);

        public void Dispose() => _activity?.Dispose();
    }
}

namespace Azure.Core
{
    internal class RawRequestUriBuilder : RequestUriBuilder
    {
    }

    /// <summary>
    /// Request body that is written through JsonWriter and sent as it stands.
    /// </summary>
    internal class Utf8JsonRequestContent : RequestContent
    {
        private readonly MemoryStream _stream = new MemoryStream();

        public Utf8JsonRequestContent()
        {
            JsonWriter = new Utf8JsonWriter(_stream);
        }

        public Utf8JsonWriter JsonWriter { get; }

        public override async Task WriteToAsync(Stream stream, CancellationToken cancellation)
        {
            await JsonWriter.FlushAsync(cancellation).ConfigureAwait(false);
            _stream.Position = 0;
            await _stream.CopyToAsync(stream, cancellation).ConfigureAwait(false);
        }

        public override void WriteTo(Stream stream, CancellationToken cancellation)
        {
            JsonWriter.Flush();
            _stream.Position = 0;
            _stream.CopyTo(stream);
        }

        public override bool TryComputeLength(out long length)
        {
            JsonWriter.Flush();
            length = _stream.Length;
            return true;
        }

        public override void Dispose()
        {
            JsonWriter.Dispose();
            _stream.Dispose();
        }
    }

    internal static class Utf8JsonWriterExtensions
    {
        public static void WriteObjectValue(this Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case IUtf8JsonSerializable serializable:
                    serializable.Write(writer);
                    break;
                default:
                    JsonSerializer.Serialize(writer, value, value.GetType());
                    break;
            }
        }
    }

    internal readonly struct OperationState
    {
    }

    internal readonly struct OperationState<T>
    {
    }
}
