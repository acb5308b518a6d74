/*
 * Record pairing a paper size with its sheet count and page groups.
 */
using System.Collections.Generic;

namespace Spooler.Domain
{
    public record PaperFormat(PaperSize Size, int SheetCount, List<PageGroup> PageGroups);
}
