/*
 * Builds the HP PJL header edits: user name, job name, job accounting, optional DMINFO commenting,
 * and finishing for folding, stapling, punching and binding. Three lookup tables map finishing
 * enum values to HP option strings. The Apply methods add ReplaceValue or ReplaceQuotedValue
 * entries in a fixed order. HeaderModifier applies the first matching modification to each line,
 * so when several finishing types share keys such as PROCESSINGTYPE, the entry added earlier is
 * tried first.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Spooler.Domain;
using Spooler.Options;
using Microsoft.Extensions.Options;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    public class HpPjlModifications : IHeaderModificationGroup
    {
        /// <summary>
        /// Only long and short edge are mapped; any other binding value adds no BINDING entry.
        /// </summary>
        private readonly ImmutableDictionary<Binding, string> bindingOptions = new Dictionary<Binding, string>
        {
            { Binding.LongEdge, "LONGEDGE" },
            { Binding.ShortEdge, "SHORTEDGE" },
        }.ToImmutableDictionary();

        /// <summary>
        /// Letter and C5P share V_IN_TOP and differ only in SHEETSPERSET.
        /// </summary>
        private readonly ImmutableDictionary<Folding, string> foldingOptions = new Dictionary<Folding, string>
        {
            { Folding.ZShaped, "C_IN_TOP" },
            { Folding.Letter, "V_IN_TOP" },
            { Folding.C5P, "V_IN_TOP" },
            { Folding.Unset, "NONE" },
        }.ToImmutableDictionary();

        /// <summary>
        /// A stapling value missing here still sets the action, type and boundary, just without
        /// PROCESSINGOPTION.
        /// </summary>
        private readonly ImmutableDictionary<Stapling, string> staplingOptions = new Dictionary<Stapling, string>
        {
            { Stapling.TopLeftOneStaple, "LEFT_1PT_ANGLED" },
            { Stapling.TopRightOneStaple, "RIGHT_1PT_ANGLED" },
            { Stapling.LeftTwoStaples, "LEFT_2PT" },
            { Stapling.RightTwoStaples, "RIGHT_2PT" },
            { Stapling.TopTwoStaples, "TOP_2PT" },
            { Stapling.Unset, "NONE" },
        }.ToImmutableDictionary();

        /// <summary>
        /// The constructor builds a new list each time, so removals made by HeaderModifier while
        /// applying one group leave other instances untouched.
        /// </summary>
        public HpPjlModifications(IOptionsModifiedMonitor<JobDeliveryOptions> jobDeliverOptionsMonitor,
            PrintRequest request)
        {
            Modifications = new List<Spooler.JobModification.HeaderModification.HeaderModification>();

            var userName = ToPjlText(request.User.UserName);
            Modifications.ReplaceQuotedValue("USERNAME", userName);
            // JOBNAME carries the job id, not the title.
            Modifications.ReplaceQuotedValue("JOBNAME", request.PrintJob.JobId);
            Modifications.ReplaceValue("JOBATTR=\"JobAcct1", userName + "\"");

            // The option is read once, while the group is built, so a changed setting affects only
            // groups built afterwards.
            if (jobDeliverOptionsMonitor.CurrentValue.RemovePjlDminfoForHp)
            {
                // Turning DMINFO into a PJL COMMENT keeps the line but makes it a comment.
                Modifications.Replace("@PJL DMINFO", "@PJL COMMENT DMINFO");
            }

            var finishingOptions = request.PrintJob.FinishingOptions;

            ApplyFolding(finishingOptions.Folding);
            ApplyStapling(finishingOptions.Stapling);
            ApplyPunching(finishingOptions.Punching);
            ApplyBinding(finishingOptions.Binding);
        }

        public List<Spooler.JobModification.HeaderModification.HeaderModification> Modifications { get; }

        public string InsertionLinePrefix => "@PJL ENTER";

        /// <summary>
        /// Removes double quotes and control characters so values stay inside their quotes and on
        /// one line.
        /// </summary>
        private static string ToPjlText(string value) =>
            new string(value.Where(c => c != '"' && !char.IsControl(c)).ToArray());

        private void ApplyStapling(Stapling stapling)
        {
            if (stapling == Stapling.Unset)
            {
                return;
            }

            Modifications.ReplaceValue("PROCESSINGACTION", "APPEND");
            Modifications.ReplaceQuotedValue("PROCESSINGTYPE", "STAPLING");
            
            if (staplingOptions.TryGetValue(stapling, out var postscript))
            {
                Modifications.ReplaceQuotedValue("PROCESSINGOPTION", postscript);
            }

            Modifications.ReplaceValue("PROCESSINGBOUNDARY", "MOPY");
        }

        /// <summary>
        /// A mapped fold sets its option with boundary SET; an unmapped one falls back to boundary
        /// MOPY with no option. SHEETSPERSET is 5 for C5P and 1 otherwise, so Letter gives
        /// V_IN_TOP, SET and 1.
        /// </summary>
        private void ApplyFolding(Folding folding)
        {
            if (folding == Folding.Unset)
            {
                return;
            }

            Modifications.ReplaceValue("PROCESSINGACTION", "APPEND");
            Modifications.ReplaceQuotedValue("PROCESSINGTYPE", "FOLDING");

            if (foldingOptions.TryGetValue(folding, out var postscript))
            {
                Modifications.ReplaceQuotedValue("PROCESSINGOPTION", postscript);
                Modifications.ReplaceValue("PROCESSINGBOUNDARY", "SET");
            }
            else
            {
                Modifications.ReplaceValue("PROCESSINGBOUNDARY", "MOPY");
            }

            Modifications.ReplaceQuotedValue("SHEETSPERSET", folding == Folding.C5P ? "5" : "1");
        }

        /// <summary>
        /// Binding has no Unset check; the table lookup alone filters out unmapped values.
        /// </summary>
        private void ApplyBinding(Binding binding)
        {
            if (bindingOptions.TryGetValue(binding, out var postscript))
            {
                Modifications.ReplaceQuotedValue("BINDING", postscript);
            }
        }

        private void ApplyPunching(Punching punching)
        {
            if (punching == Punching.Unset)
            {
                return;
            }

            Modifications.ReplaceValue("PROCESSINGACTION", "APPEND");
            Modifications.ReplaceQuotedValue("PROCESSINGTYPE", "PUNCH");
            
            // Position and holes combine, e.g. LeftThreeHoles gives "LEFT_3PT_US"; an unmapped value
            // gives "" and is sent as NONE.
            var formattedPunching = GetPunchingPosition(punching) + GetPunchingHoles(punching);
            Modifications.ReplaceQuotedValue("PROCESSINGOPTION", formattedPunching != string.Empty ? formattedPunching : "NONE");
            Modifications.ReplaceValue("PROCESSINGBOUNDARY", "MOPY");
        }

        private string GetPunchingPosition(Punching punching) => punching switch
        {
            Punching.LeftTwoHoles or Punching.LeftThreeHoles or Punching.LeftFourHoles => "LEFT",
            Punching.RightTwoHoles or Punching.RightThreeHoles or Punching.RightFourHoles => "RIGHT",
            Punching.TopTwoHoles or Punching.TopThreeHoles or Punching.TopFourHoles => "TOP",
            _ => string.Empty
        };

        /// <summary>
        /// Two and four holes use DIN suffixes and three holes the US one; for example,
        /// TopFourHoles gives TOP_4PT_DIN.
        /// </summary>
        private string GetPunchingHoles(Punching punching) => punching switch
        {
            Punching.LeftTwoHoles or Punching.RightTwoHoles or Punching.TopTwoHoles => "_2PT_DIN",
            Punching.LeftThreeHoles or Punching.RightThreeHoles or Punching.TopThreeHoles => "_3PT_US",
            Punching.LeftFourHoles or Punching.RightFourHoles or Punching.TopFourHoles => "_4PT_DIN",
            _ => string.Empty
        };
    }
}
