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

    /// <summary>
    /// Builds the header changes for a request in order: vendor groups first, then basic groups,
    /// then the PjlReplace group.
    /// </summary>
    public List<IHeaderModificationGroup> Create(PrintRequest request)
    {
        List<IHeaderModificationGroup> modifications = new();

        switch (request.Printer.Vendor)
        {
            // These vendors share one PJL change set.
            case PrinterVendor.SYVOZA:
            case PrinterVendor.SYVOZA_TE:
            case PrinterVendor.OKIDATA:
            case PrinterVendor.MITA:
                modifications.AddPjlModification(request, new SyvozaPjlModifications(request));
                break;
            case PrinterVendor.XEROX:
                modifications.AddPjlModification(request, new XeroxPjlModifications(request));
                modifications.AddPostScriptModification(request, new XeroxPsModifications(request));
                break;
            case PrinterVendor.FUJIXEROX:
            case PrinterVendor.FUJIXEROX_NC:
            case PrinterVendor.FUJIXEROX_NC_WWW:
            case PrinterVendor.FUJIXEROX_DISCOVERY:
                modifications.AddPjlModification(request, new FujiXeroxPjlModifications(request));
                break;
            case PrinterVendor.TOSHIBA:
            case PrinterVendor.TOSHIBA_WWW:
            case PrinterVendor.TOSHIBADYNAMICPORT:
                modifications.AddPjlModification(request, new ToshibaPjlModifications(jobDeliverOptionsMonitor, request));
                break;
            case PrinterVendor.SHARP:
                modifications.AddPjlModification(request, new SharpPjlModifications(request));
                break;
            case PrinterVendor.RICOH:
                modifications.AddPjlModification(request, new RicohPjlModifications(request));
                modifications.AddPostScriptModification(request, new RicohPsModifications(request));
                break;
            case PrinterVendor.RICOH_SOP:
                modifications.AddPjlModification(request, new RicohSopPjlModifications(request));
                break;
            case PrinterVendor.SAMSUNG:
                modifications.AddPjlModification(request, new SamsungPjlModifications(request));
                break;
            case PrinterVendor.LEXMARK:
            case PrinterVendor.LEXMARK_WWW:
                modifications.AddPjlModification(request, new LexmarkPjlModifications(request));
                break;
            case PrinterVendor.HP:
                modifications.AddPjlModification(request, new HpPjlModifications(jobDeliverOptionsMonitor, request));
                break;
            case PrinterVendor.EPSON:
                modifications.AddPjlModification(request, new EpsonPjlModifications(request));
                modifications.AddPostScriptModification(request, new EpsonPsModifications(request));
                break;
            case PrinterVendor.BROTHER:
            case PrinterVendor.BROTHER_DYNAMICPORT:
                modifications.AddPjlModification(request, new BrotherPjlModifications(request));
                break;
            default:
                // Unknown vendors get no vendor group, but the basic and PjlReplace groups below
                // still apply.
                logger.LogInformation("Printer vendor [{0}] - no vendor specific PJL modifications will be applied.", request.Printer.Vendor);
                break;
        }

        // Added on top of any vendor group, not in place of it.
        if(request.PrintJob.FinishingOptions.ForceBasic)
        {
            modifications.AddPjlModification(request, new BasicPjlModifications(request));
            modifications.AddPostScriptModification(request, new BasicPsModifications(request));
        }

        // Added last so its changes come after the vendor and basic groups.
        if (request.PrintJob.FinishingOptions.PjlReplace != null)
        {
            modifications.AddPjlModification(request, new RbePjlModifications(request));
        }

        return modifications;
    }
}
