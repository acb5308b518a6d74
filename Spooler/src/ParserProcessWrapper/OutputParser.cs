/*
 * Pulls the JSON object out of the parser's standard output and turns it into print job
 * properties. Whenever the text holds no usable JSON, it falls back to default properties.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Spooler.Domain;

namespace Spooler.ParserProcessWrapper;

internal class OutputParser : IOutputParser
{
    private readonly ILogger logger;

    public OutputParser(ILogger<OutputParser> logger)
    {
        this.logger = logger;
    }

    public PrintJobProperties Parse(string output)
    {
        try
        {
            // With no '{' the index is -1, so building the range throws and the catch runs. For
            // example, "log {\"a\":1} done" becomes "{\"a\":1}" after both cuts.
            var json = output[output.IndexOf('{')..];
            json = json[..(json.LastIndexOf('}') + 1)];
            return DeserializeJsonOutput(json);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Output {Output} from parser does not contain valid JSON metadata. Returning empty values.", output);
            return PrintJobProperties.WithDefaults();
        }
    }

    private static PrintJobProperties DeserializeJsonOutput(string output)
    {
        // The string is empty when no '}' follows the first '{': LastIndexOf gives -1, so the cut
        // keeps zero characters.
        return output == string.Empty
            ? PrintJobProperties.WithDefaults()
            : JsonConvert.DeserializeObject<PrintJobProperties>(output, new StringEnumConverter());
    }
}
