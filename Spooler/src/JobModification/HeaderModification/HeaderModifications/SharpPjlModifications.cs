 /*
  * Builds the PJL header rules for this group. Identity values (job name, user, login, host name)
  * are always written. Binding, stapling, punching and folding are translated only when finishing
  * is applied through PJL, in that order. ApplySpecificCombinations runs last, so its rules come
  * after the earlier ones for the same keys. Punching reuses the Binding mapping, so a punched job
  * records a BINDING rule for the punch side in addition to any rule from the requested binding.
  */
 using System.Collections.Generic;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class SharpPjlModifications : IHeaderModificationGroup
     {
         /// <summary>
         /// Limit, in bytes under the printer's job encoding, for the whole job name, prefix
         /// included.
         /// </summary>
         internal const int pjlJobNameMaxByteCount = 27;
         /// <summary>
         /// Written to both PCNAME and PCNAMEW.
         /// </summary>
         private const string pcName = "WelsaRio";

         public SharpPjlModifications(PrintRequest printRequest)
         {
             Modifications = new List<HeaderModification>();

             ApplyBasicModification(printRequest);

             if (printRequest.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl)
             {
                 ApplyBinding(printRequest.PrintJob.FinishingOptions.Binding);
                 ApplyStapling(printRequest.PrintJob.FinishingOptions.Stapling);
                 ApplyPunching(printRequest.PrintJob.FinishingOptions.Punching);
                 ApplyFolding(printRequest.PrintJob.FinishingOptions.Folding);
                 ApplySpecificCombinations(printRequest.PrintJob.FinishingOptions);
             }
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";

         /// <summary>
         /// Builds the job name as job id, then "__", then the title truncated to the bytes that
         /// remain. It writes this name and the user details to the plain and W-suffixed keys
         /// alike.
         /// </summary>
         private void ApplyBasicModification(PrintRequest printRequest)
         {
             var jobNamePrefix = printRequest.PrintJob.JobId + "__";
             // The prefix is measured in encoded bytes, not characters: job id "1234" gives
             // "1234__", which is 6 bytes in a single-byte encoding, leaving 27 - 6 = 21 bytes for
             // the title.
             var jobNameMaxByteLength = pjlJobNameMaxByteCount - printRequest.Printer.JobEncoding.GetByteCount(jobNamePrefix);
             // The same encoding that measured the prefix is passed to Truncate.
             var restOfName = printRequest.PrintJob.JobTitle.Truncate(jobNameMaxByteLength, printRequest.Printer.JobEncoding);
             var newJobName = jobNamePrefix + restOfName;

             //Sharp MFPs earlier than 72-72xx, doesn't utilize global job header USERNAME at all, keep to be sure
             Modifications.Replace(@"@PJL\s+JOB\s+NAME", $"@PJL JOB NAME=\"{newJobName}\"");
             // USERNAME and USERNAMEW carry the display name, while the PCLOGINID and ACCOUNTLOGIN
             // pairs carry the login user name.
             Modifications.ReplaceQuotedValue("USERNAMEW", printRequest.User.DisplayName);
             Modifications.ReplaceQuotedValue("USERNAME", printRequest.User.DisplayName);
             Modifications.ReplaceQuotedValue("PCLOGINID", printRequest.User.UserName);
             Modifications.ReplaceQuotedValue("PCLOGINIDW", printRequest.User.UserName);
             Modifications.ReplaceQuotedValue("PCNAME", pcName);
             Modifications.ReplaceQuotedValue("PCNAMEW", pcName);
             Modifications.ReplaceQuotedValue("JOBNAMEW", newJobName);
             Modifications.ReplaceQuotedValue("JOBNAME", newJobName);
             Modifications.ReplaceValue("ASTYPE", "PL");
             Modifications.ReplaceQuotedValue("ACCOUNTLOGIN", printRequest.User.UserName);
             Modifications.ReplaceQuotedValue("ACCOUNTLOGINW", printRequest.User.UserName);
         }

         /// <summary>
         /// Five Binding values map to edge names; Unset and any other value add no rule. This
         /// method is also reached from the Punching overload below.
         /// </summary>
         private void ApplyBinding(Binding binding)
         {
             switch (binding)
             {
                 case Binding.Top:
                     Modifications.ReplaceValue("BINDING", "UPPEREDGE");
                     break;
                 case Binding.Left:
                     Modifications.ReplaceValue("BINDING", "LEFTEDGE");
                     break;
                 case Binding.Right:
                     Modifications.ReplaceValue("BINDING", "RIGHTEDGE");
                     break;
                 case Binding.LongEdge:
                     Modifications.ReplaceValue("BINDING", "LONGEDGE");
                     break;
                 case Binding.ShortEdge:
                     Modifications.ReplaceValue("BINDING", "SHORTEDGE");
                     break;
             }
         }

         /// <summary>
         /// Only three stapling values are handled. Each sets the staple mode and count, marks
         /// FINISH as STAPLE and turns JOBOFFSET off. TopLeftOneStaple and TopTwoStaples both use
         /// STAPLELEFT and differ only in STAPLEOPTION. Other values, such as RightTwoStaples, add
         /// no rule here.
         /// </summary>
         private void ApplyStapling(Stapling stapling)
         {
             switch (stapling)
             {
                 case Stapling.TopLeftOneStaple:
                     Modifications.ReplaceValue("JOBSTAPLE", "STAPLELEFT");
                     Modifications.ReplaceValue("STAPLEOPTION", "ONE");
                     Modifications.ReplaceValue("FINISH", "STAPLE");
                     Modifications.ReplaceValue("JOBOFFSET", "OFF");
                     break;

                 case Stapling.TopTwoStaples:
                     Modifications.ReplaceValue("JOBSTAPLE", "STAPLELEFT");
                     Modifications.ReplaceValue("STAPLEOPTION", "TWO");
                     Modifications.ReplaceValue("FINISH", "STAPLE");
                     Modifications.ReplaceValue("JOBOFFSET", "OFF");
                     break;

                 case Stapling.LeftTwoStaples:
                     Modifications.ReplaceValue("JOBSTAPLE", "STAPLEBOTH");
                     Modifications.ReplaceValue("STAPLEOPTION", "TWO");
                     Modifications.ReplaceValue("FINISH", "STAPLE");
                     Modifications.ReplaceValue("JOBOFFSET", "OFF");
                     break;
             }
         }

         /// <summary>
         /// Unset returns before PUNCH is switched on. Hole counts map to PUNCH-NUMBER as four to
         /// TWO, six to THREE and eight to FOUR. Each case then records the punch side as a
         /// binding.
         /// </summary>
         private void ApplyPunching(Punching punching)
         {
             if (punching == Punching.Unset)
                 return;

             Modifications.ReplaceValue("PUNCH", "ON");

             switch (punching)
             {
                 case Punching.LeftFourHoles:
                 case Punching.RightFourHoles:
                 case Punching.TopFourHoles:
                     Modifications.ReplaceValue("PUNCH-NUMBER", "TWO");
                     ApplyBinding(punching);
                     break;

                 case Punching.LeftSixHoles:
                 case Punching.RightSixHoles:
                 case Punching.TopSixHoles:
                     Modifications.ReplaceValue("PUNCH-NUMBER", "THREE");
                     ApplyBinding(punching);
                     break;

                 case Punching.LeftEightHoles:
                 case Punching.RightEightHoles:
                 case Punching.TopEightHoles:
                     Modifications.ReplaceValue("PUNCH-NUMBER", "FOUR");
                     ApplyBinding(punching);
                     break;
             }
         }

         /// <summary>
         /// Overload that reduces a Punching value to its side and hands it to
         /// ApplyBinding(Binding), so TopSixHoles records BINDING=UPPEREDGE. Overload resolution
         /// picks this method because the argument is a Punching.
         /// </summary>
         private void ApplyBinding(Punching punching)
         {
             switch (punching)
             {
                 case Punching.LeftEightHoles:
                 case Punching.LeftSixHoles:
                 case Punching.LeftFourHoles:
                     ApplyBinding(Binding.Left);
                     break;

                 case Punching.RightEightHoles:
                 case Punching.RightSixHoles:
                 case Punching.RightFourHoles:
                     ApplyBinding(Binding.Right);
                     break;

                 case Punching.TopEightHoles:
                 case Punching.TopSixHoles:
                 case Punching.TopFourHoles:
                     ApplyBinding(Binding.Top);
                     break;
             }
         }

         /// <summary>
         /// Each fold writes a quoted FOLD code and a JOBBUNDLE setting. HalfFold leaves FOLD
         /// empty, with bundling on and the print side inside. ZShaped and HalfFold also set
         /// OUTFACEMODE to FACEDOWN.
         /// </summary>
         private void ApplyFolding(Folding folding)
         {
             switch (folding)
             {
                 case Folding.MFolding:
                     Modifications.ReplaceQuotedValue("FOLD", "#1%1");
                     Modifications.ReplaceValue("JOBBUNDLE", "OFF");
                     break;
                 case Folding.HalfFold:
                     Modifications.ReplaceQuotedValue("FOLD", string.Empty);
                     Modifications.ReplaceValue("JOBBUNDLE", "ON");
                     Modifications.ReplaceValue("JOBBUNDLEPRINTSIDE", "INSIDE");
                     Modifications.ReplaceValue("OUTFACEMODE", "FACEDOWN");
                     break;
                 case Folding.PFolding:
                     Modifications.ReplaceQuotedValue("FOLD", "#2%0$1");
                     Modifications.ReplaceValue("JOBBUNDLE", "OFF");
                     break;
                 case Folding.ZShaped:
                     Modifications.ReplaceQuotedValue("FOLD", "#0");
                     Modifications.ReplaceValue("JOBBUNDLE", "OFF");
                     Modifications.ReplaceValue("OUTFACEMODE", "FACEDOWN");
                     break;
             }
         }

         /// <summary>
         /// Runs after the separate stapling and folding steps. For a half fold with any stapling
         /// value other than Unset, it adds rules for the same keys, describing a SADDLE staple
         /// with two staples and bundling on.
         /// </summary>
         private void ApplySpecificCombinations(FinishingOptions finishingOptions)
         {
             // Sharp MFP cannot do fold + staples in one version
             if (finishingOptions.Folding == Folding.HalfFold && finishingOptions.Stapling != Stapling.Unset)
             {
                 Modifications.ReplaceValue("FOLD", string.Empty);
                 Modifications.ReplaceValue("JOBBUNDLE", "ON");
                 Modifications.ReplaceValue("JOBBUNDLEPRINTSIDE", "INSIDE");
                 Modifications.ReplaceValue("OUTFACEMODE", "FACEDOWN");
                 Modifications.ReplaceValue("JOBSTAPLE", "SADDLE");
                 Modifications.ReplaceValue("STAPLEOPTION", "TWO");
                 Modifications.ReplaceValue("JOBOFFSET", "OFF");
             }
         }
     }
 }
