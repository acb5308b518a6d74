/*
 * Adds correlation data to Serilog events and formats them for output. ActivityScope sets the
 * ambient Trace.CorrelationManager.ActivityId for a block and puts the previous id back when
 * disposed. The enrichers then copy that id, the top logical operation, or a fixed-width
 * SourceContext onto each event. Two formatters write events, either as one JSON object per line
 * or as a pipe-separated text line that reads the ActivityId and SourceContextAligned properties.
 * Those enrichers must be registered, through LoggerConfigurationExtensions, before that text
 * formatter can fill its columns.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;
using Serilog.Parsing;
using Serilog.Sinks.File.Archive;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace TorleTec.Logging.Scope
{
    /// <summary>
    /// Scopes must be disposed in reverse order of creation, because each one writes back the id it
    /// captured, so an outer scope disposed first would be undone by an inner one.
    /// </summary>
    public sealed class ActivityScope: IDisposable
    {
        /// <summary>
        /// The ambient id that was current at construction, written back by Dispose.
        /// </summary>
        private readonly Guid oldGuid;
        public ActivityScope(Guid? activityId = null)
        {
            oldGuid = Trace.CorrelationManager.ActivityId;
            // A fresh id is used only when no id is passed.
            ActivityId = activityId.GetValueOrDefault(Guid.NewGuid()); 
            Trace.CorrelationManager.ActivityId = ActivityId;
        }

        /// <summary>
        /// Shares the other scope's id but captures the current ambient id for itself, so disposing
        /// this copy does not end the other scope.
        /// </summary>
        public ActivityScope(ActivityScope activityScope)
            : this(activityScope.ActivityId)
        {
        }

        public Guid ActivityId { get; }

        /// <summary>
        /// There is no disposed flag, so a second call writes the captured id again.
        /// </summary>
        public void Dispose()
        {
            Trace.CorrelationManager.ActivityId = oldGuid;
        }
    }

    /// <summary>
    /// Adds the ambient Trace activity id as the ActivityId property that CustomJsonFormatter writes.
    /// </summary>
    internal class ActivityIdEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddOrUpdate lets the ambient id replace any ActivityId already on the event.
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("ActivityId", Trace.CorrelationManager.ActivityId));
        }
    }

    /// <summary>
    /// Adds the name of the program that writes the log as the ComponentName property.
    /// </summary>
    public class ComponentNameEnricher : ILogEventEnricher
    {
        private readonly string componentName;

        public ComponentNameEnricher(string componentName)
        {
            this.componentName = componentName;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // A ComponentName already on the event is kept.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ComponentName", componentName));
        }
    }

    /// <summary>
    /// Writes under the same SourceContextAligned name as SourceContextAlignedEnricher. This one
    /// overwrites and the other only adds if absent, so a logical operation wins in either
    /// registration order whenever the stack is non-empty.
    /// </summary>
    internal class LogicalOperationEnricher : PaddedEnricher
    {
        public override void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            var logicalOperationStack = Trace.CorrelationManager.LogicalOperationStack;
            // Peek is guarded because Stack.Peek throws on an empty stack. Events logged with no
            // operation pushed are left unchanged.
            var logicalOperation = logicalOperationStack.Count > 0 ? logicalOperationStack.Peek() : null;
            if (logicalOperation != null)
            {
                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("SourceContextAligned", PadContent(logicalOperation), false));
            }
        }
    }

    internal abstract class PaddedEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Width of the aligned column; neither subclass here changes it.
        /// </summary>
        protected int SpaceLength { get; set; } = 65;

        public abstract void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory);

        /// <summary>
        /// A string scalar's ToString is quoted, hence the Trim. Short values are padded, so "Api"
        /// becomes "Api" plus 62 spaces. A 70-character value is not padded, and Substring(5, 65)
        /// keeps its last 65 characters, dropping the leading part.
        /// </summary>
        protected string PadContent(object content)
        {
            var paddedContent = content.ToString().Trim('"').PadRight(SpaceLength);
            if (paddedContent.Length <= SpaceLength)
            {
                return paddedContent;
            }
            return paddedContent.Substring(paddedContent.Length - SpaceLength, SpaceLength);
        } 
    }

    /// <summary>
    /// Writes each event as one JSON object, with its fields always in the same order and the
    /// message text already rendered.
    /// </summary>
    public class RenderedJsonFormatter : ITextFormatter
    {
        private const string timestampFieldName = "Timestamp";
        private const string messageFieldName = "Message";
        private const string logLevelFieldName = "Level";
        private const string exceptionFieldName = "Exception";
        private const string propertiesFieldName = "Properties";

        private readonly JsonValueFormatter valueFormatter;

        public RenderedJsonFormatter()
        {
            // Structured values that carry a type name get it under "$type".
            this.valueFormatter = new JsonValueFormatter("$type");
        }

        public void Format(LogEvent logEvent, TextWriter output)
        {
            FormatEvent(logEvent, output, this.valueFormatter);
            // One event per line gives newline-delimited JSON.
            output.WriteLine();
        }

        private static void FormatEvent(LogEvent logEvent, TextWriter output, JsonValueFormatter valueFormatter)
        {
            if (logEvent == null)
                throw new ArgumentNullException(nameof(logEvent));

            if (output == null) throw new ArgumentNullException(nameof(output));

            if (valueFormatter == null) throw new ArgumentNullException(nameof(valueFormatter));

            WriteOpeningCurlyBracket();
            // Converted to UTC and written in the round-trip "O" form with seven fractional
            // digits.
            WriteField(timestampFieldName, logEvent.Timestamp.UtcDateTime.ToString("O"));

            WriteComma();
            // Property values are substituted into the template, then the whole text is
            // JSON-escaped.
            WriteField(messageFieldName, logEvent.MessageTemplate.Render(logEvent.Properties));

            WriteComma();
            WriteField(logLevelFieldName, logEvent.Level.ToString());

            // Exception is omitted when absent. ToString includes the type, message and stack
            // trace.
            if (logEvent.Exception != null)
            {
                WriteComma();
                WriteField(exceptionFieldName, logEvent.Exception.ToString());
            }

            // No Properties field at all when the event has none.
            if(logEvent.Properties.Count != 0)
            {
                WriteComma();
                WriteProperties();
            }
            
            WriteClosingCurlyBracket();
            
            void WriteField(string fieldName, string value)
            {
                JsonValueFormatter.WriteQuotedJsonString(fieldName, output);
                WriteColon();
                JsonValueFormatter.WriteQuotedJsonString(value, output);
            }

            void WriteProperties()
            {
                JsonValueFormatter.WriteQuotedJsonString(propertiesFieldName, output);
                WriteColon();
                WriteOpeningCurlyBracket();
                // index places commas between entries but not after the last; with 3 properties,
                // commas follow entries 0 and 1.
                var index = 0;
                foreach (var property in logEvent.Properties)
                {
                    JsonValueFormatter.WriteQuotedJsonString(property.Key, output);
                    WriteColon();
                    valueFormatter.Format(property.Value, output);
                    if (index != logEvent.Properties.Count - 1)
                    {
                        WriteComma();
                    }

                    index++;
                }

                WriteClosingCurlyBracket();
            }

            void WriteOpeningCurlyBracket() => output.Write("{");
            void WriteClosingCurlyBracket() => output.Write("}");
            void WriteComma() => output.Write(",");
            void WriteColon() => output.Write(":");
        }
    }

    /// <summary>
    /// Fails with KeyNotFoundException if the event has no SourceContext property, such as an event
    /// from a logger not created with ForContext.
    /// </summary>
    internal class SourceContextAlignedEnricher : PaddedEnricher
    {
        public override void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("SourceContextAligned", PadContent(logEvent.Properties["SourceContext"]), false));
        }
    }
}

namespace TorleTec.Logging.Scope.Extensions
{
    /// <summary>
    /// Writes "timestamp | level | activity id | context | message" on one line, with any exception
    /// on the following lines. Each template hole becomes a one-key JSON object, so "Processed
    /// {Count} items" with Count=3 gives Processed {"Count":3} items.
    /// </summary>
    public class CustomJsonFormatter : ITextFormatter
    {
        /// <summary>
        /// Covers all six LogEventLevel values, so the lookup in WriteLogLevel finds every defined
        /// level.
        /// </summary>
        private static readonly Dictionary<LogEventLevel, string> level = new Dictionary<LogEventLevel, string>
        {
            {LogEventLevel.Debug, "DBG"},
            {LogEventLevel.Error, "ERR"},
            {LogEventLevel.Fatal, "FTL"},
            {LogEventLevel.Information, "INF"},
            {LogEventLevel.Verbose, "VRB"},
            {LogEventLevel.Warning, "WRN"}
        };

        private static readonly JsonValueFormatter valueFormatter = new JsonValueFormatter("_typeTag");

        public void Format(LogEvent logEvent, TextWriter output)
        {
            FormatContent(logEvent, output);
        }

        private static void FormatContent(LogEvent logEvent, TextWriter output)
        {
            WriteTimestamp(logEvent, output);
            WriteLogLevel(logEvent, output);
            WriteActivityId(logEvent, output);
            WriteSourceContextAligned(logEvent, output);

            foreach (var token in logEvent.MessageTemplate.Tokens)
            {
                // Literal template text is written as it is.
                if (token is TextToken)
                {
                    token.Render(logEvent.Properties, output);
                }
                else
                {
                    // The property is matched by token name. Alignment and format specifiers on
                    // the token are not applied.
                    var keyValuePair = logEvent.Properties.FirstOrDefault(t => t.Key == ((PropertyToken) token).PropertyName);
                    WriteProperties(keyValuePair, output);
                }
            }

            // Ends the message line so that exception text starts on a line of its own.
            output.WriteLine();

            if (logEvent.Exception != null)
            {
                output.Write(logEvent.Exception);
                output.WriteLine();
            }
        }

        private static void WriteProperties(KeyValuePair<string, LogEventPropertyValue> keyValuePair, TextWriter output)
        {
            output.Write('{');
            JsonValueFormatter.WriteQuotedJsonString(keyValuePair.Key, output);
            output.Write(':');
            valueFormatter.Format(keyValuePair.Value, output);
            output.Write('}');
        }

        private static void WriteTimestamp(LogEvent logEvent, TextWriter output)
        {
            // Uses the event's own offset rather than UTC, with millisecond precision and a
            // 24-hour clock.
            output.Write(logEvent.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            output.Write(" | ");
        }

        private static void WriteLogLevel(LogEvent logEvent, TextWriter output)
        {
            output.Write(level[logEvent.Level]);
            output.Write(" | ");
        }

        private static void WriteActivityId(LogEvent logEvent, TextWriter output)
        {
            // When the property is missing, a notice is written here instead, and the null result
            // writes nothing further.
            output.Write(GetPropertyByName(logEvent, output, "ActivityId"));
            output.Write(" | ");
        }

        private static void WriteSourceContextAligned(LogEvent logEvent, TextWriter output)
        {
            // Quotes are trimmed but padding is kept, so the message column lines up.
            output.Write(GetPropertyByName(logEvent, output, "SourceContextAligned")?.ToString().Trim('"'));
            output.Write(" | ");
        }

        /// <summary>
        /// Has the side effect of writing a notice into output when the property is absent.
        /// </summary>
        private static object GetPropertyByName(LogEvent logEvent, TextWriter output, string propertyName)
        {
            if (logEvent.Properties.ContainsKey(propertyName))
            {
                return logEvent.Properties[propertyName];
            }

            output.Write($"<{propertyName}> property not found in log event!");
            return null;
        }
    }

    public static class LoggerConfigurationExtensions
    {
        /// <summary>
        /// Use as .Enrich.WithActivityId(). It returns the LoggerConfiguration for chaining, as do
        /// the other two methods.
        /// </summary>
        public static LoggerConfiguration WithActivityId(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            if (enrichmentConfiguration == null)
                throw new ArgumentNullException(nameof(enrichmentConfiguration));

            return enrichmentConfiguration.With<ActivityIdEnricher>();
        }

        public static LoggerConfiguration WithSourceContextAligned(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            if (enrichmentConfiguration == null)
                throw new ArgumentNullException(nameof(enrichmentConfiguration));

            return enrichmentConfiguration.With<SourceContextAlignedEnricher>();
        }

        public static LoggerConfiguration WithLogicalOperation(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            if (enrichmentConfiguration == null)
                throw new ArgumentNullException(nameof(enrichmentConfiguration));

            return enrichmentConfiguration.With<LogicalOperationEnricher>();
        }
    }

    public class LogsArchiver
    {
        /// <summary>
        /// Each read creates a new ArchiveHooks set to CompressionLevel.Optimal.
        /// </summary>
        public static ArchiveHooks ZipArchiveHooks => new ArchiveHooks(CompressionLevel.Optimal);
    }
}
