/*
 * Chooses which header-modification groups apply to a print request. The printer vendor selects at
 * most one vendor-specific PJL group and, for some vendors, a PostScript group. Then the basic
 * groups are appended when basic finishing is forced, and a PJL-replacement group is appended when
 * PjlReplace is set. Every group passes through the language-checking Add helpers, so a group is
 * dropped when the job will not contain the matching language. The returned list is new on each
 * call and keeps this order: vendor groups, then basic groups, then the replacement group.
 */
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.JobModification.HeaderModification.HeaderModifications;
using Spooler.Options;

namespace Spooler.JobModification.HeaderModification;

public class HeaderModificationFactory : IHeaderModificationFactory
{
    private readonly IOptionsModifiedMonitor<JobDeliveryOptions> jobDeliverOptionsMonitor;
    private readonly ILogger<HeaderModificationFactory> logger;

    public HeaderModificationFactory(IOptionsModifiedMonitor<JobDeliveryOptions> jobDeliverOptionsMonitor,
        ILogger<HeaderModificationFactory> logger)
    {
        this.jobDeliverOptionsMonitor = jobDeliverOptionsMonitor;
        this.logger = logger;
    }

    public List<IHeaderModificationGroup> Create(PrintRequest request)
    {
        List<IHeaderModificationGroup> modifications = new();

        // Several vendor enum values share one group class. For example, Oki and Mita jobs get the
        // same SyvozaPjlModifications as the two Syvoza values.
        switch (request.Printer.Vendor)
        {
            case PrinterVendor.SyvozaJalnevo:
            case PrinterVendor.SYVOZA_TE:
            case PrinterVendor.Oki:
            case PrinterVendor.Mita:
                modifications.AddPjlModification(request, new SyvozaPjlModifications(request));
                break;
            case PrinterVendor.Xerox:
                modifications.AddPjlModification(request, new XeroxPjlModifications(request));
                // Xerox, Ricoh and Epson get a second group for PostScript. A PostScript job that
                // the request reports will not contain PJL gets only the PostScript group.
                modifications.AddPostScriptModification(request, new XeroxPsModifications(request));
                break;
            case PrinterVendor.FujiXerox:
            case PrinterVendor.FUJIXEROX_NC:
            case PrinterVendor.FUJIXEROX_NC_WWW:
            case PrinterVendor.FUJIXEROX_DISCOVERY:
                modifications.AddPjlModification(request, new FujiXeroxPjlModifications(request));
                break;
            case PrinterVendor.Toshiba:
            case PrinterVendor.TOSHIBA_WWW:
            case PrinterVendor.TOSHIBADYNAMICPORT:
                // Toshiba and HP groups also receive the delivery options monitor, so their edits
                // can depend on current delivery settings.
                modifications.AddPjlModification(request, new ToshibaPjlModifications(jobDeliverOptionsMonitor, request));
                break;
            case PrinterVendor.Sharp:
                modifications.AddPjlModification(request, new SharpPjlModifications(request));
                break;
            case PrinterVendor.Ricoh:
                modifications.AddPjlModification(request, new RicohPjlModifications(request));
                modifications.AddPostScriptModification(request, new RicohPsModifications(request));
                break;
            case PrinterVendor.RicohSop:
                modifications.AddPjlModification(request, new RicohSopPjlModifications(request));
                break;
            case PrinterVendor.Samsung:
                modifications.AddPjlModification(request, new SamsungPjlModifications(request));
                break;
            case PrinterVendor.Lexmark:
            case PrinterVendor.LEXMARK_WWW:
                modifications.AddPjlModification(request, new LexmarkPjlModifications(request));
                break;
            case PrinterVendor.HP:
                modifications.AddPjlModification(request, new HpPjlModifications(jobDeliverOptionsMonitor, request));
                break;
            case PrinterVendor.Epson:
                modifications.AddPjlModification(request, new EpsonPjlModifications(request));
                modifications.AddPostScriptModification(request, new EpsonPsModifications(request));
                break;
            case PrinterVendor.Brother:
            case PrinterVendor.BROTHER_DYNAMICPORT:
                modifications.AddPjlModification(request, new BrotherPjlModifications(request));
                break;
            default:
                // An unknown vendor adds nothing here, but the basic and PjlReplace steps below
                // still run for it.
                logger.LogInformation("Printer vendor [{0}] - no vendor specific PJL modifications will be applied.", request.Printer.Vendor);
                break;
        }

        // This runs after the vendor switch, so basic groups follow any vendor group in the list.
        if(request.PrintJob.FinishingOptions.ForceBasic)
        {
            modifications.AddPjlModification(request, new BasicPjlModifications(request));
            modifications.AddPostScriptModification(request, new BasicPsModifications(request));
        }

        if (request.PrintJob.FinishingOptions.PjlReplace != null)
        {
            modifications.AddPjlModification(request, new RbePjlModifications(request));
        }

        return modifications;
    }
}
