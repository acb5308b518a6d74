/*
 * Describes a 2D job's page count, copies, duplex and color settings, paper formats and job
 * languages, and lets header values adjust them.
 */
using System.Collections.Generic;

namespace Spooler.Domain
{
    public class PrintJobProperties
    {
        public List<PaperFormat> PaperFormats { get; set; } = new();
        public List<JobLanguage> JobLanguages { get; set; } = new();

        public PrintJobProperties()
        {
        }

        public PrintJobProperties(int pageCount, int copiesCount, bool isDuplex, bool isColor, List<PaperFormat> paperFormats, List<JobLanguage>? jobLanguages = null)
        {
            PageCount = pageCount;
            CopiesCount = copiesCount;
            IsDuplex = isDuplex;
            IsColor = isColor;
            PaperFormats = paperFormats;
            // A null language list becomes empty, so readers need not check for null.
            JobLanguages = jobLanguages ?? new List<JobLanguage>();
        }

        public int CopiesCount { get; set; }
        public bool IsColor { get; set; }
        public bool IsDuplex { get; set; }
        public int PageCount { get; set; }

        /// <summary>
        /// Defaults are page count 0, one copy, duplex and color on, and empty lists.
        /// </summary>
        public static PrintJobProperties WithDefaults() =>
            new(0, 1, true, true, new List<PaperFormat>(), new List<JobLanguage>());

        /// <summary>
        /// Headers can only narrow the settings: they set copies when a value is given, turn color
        /// off, or turn duplex on. They never turn color on or duplex off.
        /// </summary>
        public void Apply(PrintJobPropertiesFromHeaders jobPropertiesFromHeader)
        {
            if (jobPropertiesFromHeader.Copies != null)
            {
                CopiesCount = jobPropertiesFromHeader.Copies.Value;
            }

            if (jobPropertiesFromHeader.ForceBw || jobPropertiesFromHeader.IsBw)
            {
                IsColor = false;
            }

            if (jobPropertiesFromHeader.IsDuplex)
            {
                IsDuplex = true;
            }
        }
    }
}
