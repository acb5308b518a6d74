/*
 * Builds a PostScript resource that forces duplex, simplex, grayscale and collation, but only when
 * finishing options are applied in PJL mode. The whole resource is added as the group's one entry.
 * InsertionLinePrefix "%%BeginProlog" names the line before which HeaderModifier emits pending
 * insertions.
 */
using System.Collections.Generic;
using System.Text;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    public class BasicPsModifications : IHeaderModificationGroup
    {
        public BasicPsModifications(PrintRequest request)
        {
            Modifications = new List<Spooler.JobModification.HeaderModification.HeaderModification>();

            if (request.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl)
            {
                AddFinishingOptions(request);
            }
        }

        public List<Spooler.JobModification.HeaderModification.HeaderModification> Modifications { get; }

        public string InsertionLinePrefix => "%%BeginProlog";

        private void AddFinishingOptions(PrintRequest request)
        {
            var finishingOptions = request.PrintJob.FinishingOptions;

            var resource = new StringBuilder();
            resource.Append("\n%%BeginResource: Forcing options \n");
            // Booleans are lowercased because .NET prints True/False while PostScript expects
            // true/false.
            resource.Append($"/NNForceDuplex {finishingOptions.Side.IsDuplex().ToString().ToLowerInvariant()} def \n");
            resource.Append($"/NNForceSimplex {finishingOptions.Side.IsSimplex().ToString().ToLowerInvariant()} def \n");
            resource.Append($"/NNForceGray {finishingOptions.ForceBw.ToString().ToLowerInvariant()} def \n");
            resource.Append($"/NNForceCollate {finishingOptions.CopiesCount.HasValue.ToString().ToLowerInvariant()} def \n");

            // Each forced setting is applied once here with setpagedevice, before the operator is
            // redefined below.
            resource.Append("   NNForceCollate { <</Collate true>> setpagedevice } if\n");
            resource.Append("   NNForceGray { <</ProcessColorModel /DeviceGray>> setpagedevice } if\n");
            resource.Append("   NNForceSimplex { <</Duplex false>> setpagedevice } if\n");
            resource.Append("   NNForceDuplex { <</Duplex true>> setpagedevice } if\n");

            // The original setpagedevice is saved in NoahDict. The redefinition deletes the forced
            // keys from each later request so the job cannot undo them. It calls the saved
            // operator, with NoahDict open, only when at least one key is left; for example, with
            // NNForceDuplex true a later <</Duplex false /Collate true>> becomes <</Collate
            // true>>.
            resource.Append("                /NoahDict 5 dict def \n");
            resource.Append("    NoahDict /setpagedevice /setpagedevice load put \n");
            resource.Append("   /setpagedevice { \n");
            resource.Append("       /tempDict exch def \n");
            resource.Append("       NNForceGray tempDict /ProcessColorModel known and { tempDict /ProcessColorModel undef } if \n");
            resource.Append("       NNForceSimplex tempDict /Duplex known and { tempDict /Duplex undef } if\n");
            resource.Append("       NNForceDuplex tempDict /Duplex known and { tempDict /Duplex undef } if\n");
            resource.Append("       NNForceCollate tempDict /Collate known and { tempDict /Collate undef } if\n");
            resource.Append("       tempDict length 1 ge { NoahDict begin tempDict setpagedevice end} if\n");
            resource.Append("   } bind def\n");
            resource.Append("   %%EndResource\n");

            Modifications.Add(resource.ToString());
        }
    }
}
