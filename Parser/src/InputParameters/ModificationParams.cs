/*
 * Binds the command-line options of the modify verb on top of the shared base options; page size,
 * orientation and page range are all optional.
 */
using CommandLine;
using LegacyParser;
using Mako.Wrapper;

namespace Parser.InputParameters
{
    /// <summary>
    /// The false argument keeps this from being the default verb, so modify must be named
    /// explicitly on the command line.
    /// </summary>
    [Verb("modify", false, HelpText = "Set application to document modification mode. In this mode the parser expects job data to be piped via standard input, while the modified data is sent to standard output.")]
    public record ModificationParams : BaseParameters
    {
        /// <summary>
        /// Null when the option is omitted, as are ShortEdge and PageOrientation.
        /// </summary>
        [Option('n', "long-edge", Required = false, HelpText = "Desired length of the long edge of each page of the document.")]
        public double? LongEdge { get; set; } = null;
        
        [Option('s', "short-edge", Required = false, HelpText = "Desired length of the short edge of each page in the document.")]
        public double? ShortEdge { get; set; } = null;
        
        [Option("orientation", Required = false, HelpText = "Desired page orientation of each page in the document")]
        public PageOrientation? PageOrientation { get; set; } = null;

        /// <summary>
        /// Defaults to -69 when omitted, which lies below the one-based page numbering; PageTo uses
        /// the same default.
        /// </summary>
        [Option("page-from", HelpText = "Emit only pages starting with this number, inclusive. The first page is page #1.")]
        public int PageFrom { get; set; } = -69;

        [Option("page-to", HelpText = "Emit only pages until the page with this number, inclusive. The first page is page #1.")]
        public int PageTo { get; set; } = -69;
    }
}
