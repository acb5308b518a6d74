 /*
  * Assembles the PJL header rules for this group. The vendor-specific user code is always written.
  * Stapling, punching, folding and binding are translated only when the request applies finishing
  * through PJL. Each Apply step maps one finishing enum onto fixed PJL keys and values and records
  * its rules in the shared Modifications list, in the order stapling, punching, folding, binding.
  * In every step, an Unset value adds no rule.
  */
 using System.Collections.Generic;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class RicohPjlModifications : IHeaderModificationGroup
     {
         public RicohPjlModifications(PrintRequest printRequest)
         {
             Modifications = new List<HeaderModification>();

             Modifications.ReplaceQuotedValue("USERCODE", printRequest.PrintJob.VendorSpecifics.RicohUserCode);

             if (printRequest.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl)
             {
                 var finishingOptions = printRequest.PrintJob.FinishingOptions;
                 ApplyStapling(finishingOptions.Stapling);
                 ApplyPunching(finishingOptions.Punching);
                 ApplyFolding(finishingOptions.Folding);
                 ApplyBinding(finishingOptions.Binding);
             }
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";

         /// <summary>
         /// Five stapling values map onto STAPLE; any other value, Unset included, adds no rule.
         /// </summary>
         private void ApplyStapling(Stapling stapling)
         {
             switch (stapling)
             {
                 case Stapling.TopLeftOneStaple:
                     Modifications.ReplaceValue("STAPLE", "LEFTTOP");
                     break;

                 case Stapling.TopRightOneStaple:
                     Modifications.ReplaceValue("STAPLE", "RIGHTTOP");
                     break;

                 case Stapling.LeftTwoStaples:
                     Modifications.ReplaceValue("STAPLE", "LEFT2PORT");
                     break;

                 case Stapling.RightTwoStaples:
                     Modifications.ReplaceValue("STAPLE", "RIGHT2PORT");
                     break;

                 case Stapling.TopTwoStaples:
                     Modifications.ReplaceValue("STAPLE", "TOP2PORT");
                     break;
             }
         }

         /// <summary>
         /// Writes the position and the hole code as two separate rules, both derived from the same
         /// Punching value; for example, RightSixHoles gives PUNCH=RIGHTPORT and PUNCHHOLE=JP3.
         /// </summary>
         private void ApplyPunching(Punching punching)
         {
             // Unset stops here, so neither PUNCH nor PUNCHHOLE is touched.
             if (punching == Punching.Unset)
                 return;
             Modifications.ReplaceValue("PUNCH", GetPunchingPosition(punching));
             Modifications.ReplaceValue("PUNCHHOLE", GetPunchingHoles(punching));
         }

         /// <summary>
         /// Collapses the nine side-and-count values to their side. A value outside those nine
         /// returns an empty string, which ApplyPunching still passes on as the PUNCH value.
         /// </summary>
         private string GetPunchingPosition(Punching punching)
         {
             switch (punching)
             {
                 case Punching.LeftSixHoles:
                 case Punching.LeftEightHoles:
                 case Punching.LeftFourHoles:
                     return "LEFTPORT";

                 case Punching.RightFourHoles:
                 case Punching.RightSixHoles:
                 case Punching.RightEightHoles:
                     return "RIGHTPORT";

                 case Punching.TopFourHoles:
                 case Punching.TopSixHoles:
                 case Punching.TopEightHoles:
                     return "TOPPORT";
             }

             return "";
         }

         /// <summary>
         /// Maps hole counts to codes regardless of side: four holes give JP2, six give JP3 and
         /// eight give EU4. Other values return an empty string.
         /// </summary>
         private string GetPunchingHoles(Punching punching)
         {
             switch (punching)
             {
                 case Punching.LeftFourHoles:
                 case Punching.RightFourHoles:
                 case Punching.TopFourHoles:
                     return "JP2";

                 case Punching.LeftSixHoles:
                 case Punching.RightSixHoles:
                 case Punching.TopSixHoles:
                     return "JP3";

                 case Punching.LeftEightHoles:
                 case Punching.RightEightHoles:
                 case Punching.TopEightHoles:
                     return "EU4";
             }

             return "";
         }

         /// <summary>
         /// Three of the four folds also set FOLDOPENSIDE to TOP; ZShaped sets only FOLD.
         /// </summary>
         private void ApplyFolding(Folding folding)
         {
             switch (folding)
             {
                 case Folding.MFolding:
                     Modifications.ReplaceValue("FOLDOPENSIDE", "TOP");
                     // This value and the HalfFold one below contain a newline, so the text
                     // written for FOLD runs onto a second line beginning with SET FOLD=.
                     Modifications.ReplaceValue("FOLD", "TWO @PJL\nSET FOLD=OUTSIDE2");
                     break;

                 case Folding.HalfFold:
                     Modifications.ReplaceValue("FOLDOPENSIDE", "TOP");
                     Modifications.ReplaceValue("PILINGFOLD", "ON");
                     Modifications.ReplaceValue("FOLD", "TWO @PJL\nSET FOLD=SUPERIMPOSE2");
                     break;

                 case Folding.PFolding:
                     Modifications.ReplaceValue("FOLDOPENSIDE", "TOP");
                     Modifications.ReplaceValue("FOLD", "INSIDE3");
                     break;

                 case Folding.ZShaped:
                     Modifications.ReplaceValue("FOLD", "ZRIGHT");
                     break;
             }
         }

         /// <summary>
         /// The uppercased enum name becomes the value, so Binding.LongEdge is written as LONGEDGE;
         /// Unset adds no rule.
         /// </summary>
         private void ApplyBinding(Binding binding)
         {
             if (binding == Binding.Unset)
                 return;
             Modifications.ReplaceValue("BINDING", binding.ToString().ToUpperInvariant());
         }
     }
 }
