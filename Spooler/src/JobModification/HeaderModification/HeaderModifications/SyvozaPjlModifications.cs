 /*
  * Builds the PJL header rules for this group in a fixed order. First come the job name and string
  * code set. Next, depending on whether the request is offline, the Kmc account values are either
  * set or removed. Then the driver job id is added, and last come the finishing options when they
  * are applied through PJL. Binding, punching and stapling can each record a BINDING rule, so a
  * request using several of them puts more than one BINDING rule in the shared Modifications list,
  * in that order.
  */
 using System.Collections.Generic;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class SyvozaPjlModifications : IHeaderModificationGroup
     {
         public SyvozaPjlModifications(PrintRequest printRequest)
         {
             Modifications = new List<HeaderModification>();

             ApplyBasicModifications(printRequest);

             ApplyDriverJobId(printRequest);

             if (printRequest.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl)
             {
                 ApplyBinding(printRequest.PrintJob.FinishingOptions.Binding);
                 ApplyPunching(printRequest.PrintJob.FinishingOptions.Punching);
                 ApplyStapling(printRequest.PrintJob.FinishingOptions.Stapling);
                 ApplyFolding(printRequest.PrintJob.FinishingOptions.Folding);
             }
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";

         /// <summary>
         /// JOBNAME gets the full job title with no truncation. Only an Offline value equal to
         /// false takes the online path; any other value removes the Kmc keys instead.
         /// </summary>
         private void ApplyBasicModifications(PrintRequest printRequest)
         {
             Modifications.ReplaceQuotedValue("JOBNAME", printRequest.PrintJob.JobTitle);
             Modifications.ReplaceValue("STRINGCODESET", "UTF8");

             if (printRequest.Offline == false)
             {
                 ModifyKmcHeaders(printRequest);

                 // These three patterns turn the matching SET lines into COMMENT lines tagged SQ1
                 // to SQ3; the leading ".*" lets the match start after other text on the line.
                 Modifications.Replace(".*@PJL\\s+SET\\s+KMUSERNAME", "@PJL COMMENT SQ1");
                 Modifications.Replace(".*@PJL\\s+SET\\s+KMUSERKEY2", "@PJL COMMENT SQ2");
                 Modifications.Replace(".*@PJL\\s+SET\\s+KMCERTSERVTYPE", "@PJL COMMENT SQ3");
             }
             else
             {
                 RemoveKmcHeaders();
             }
         }

         /// <summary>
         /// Fills three flexible containers, each with a type, an id and a value: SQLOGIN holds the
         /// user name, SQUNAME the display name and SQJOBID the job id. KMCERTFLEXCONTNUM is set to
         /// 3 to match.
         /// </summary>
         private void ModifyKmcHeaders(PrintRequest printRequest)
         {
             Modifications.ReplaceValue("KMCOETYPE", "0");
             Modifications.ReplaceValue("KMCERTSELECTTYPE", "FLEX");
             Modifications.ReplaceValue("KMCERTFLEXCONTNUM", "3");
             Modifications.ReplaceValue("KMCERTFLEXCONTTYPE1", "STRING");
             Modifications.ReplaceQuotedValue("KMCERTFLEXCONTID1", "SQLOGIN");
             Modifications.ReplaceQuotedValue("KMCERTFLEXSTING1", printRequest.User.UserName);
             Modifications.ReplaceValue("KMCERTFLEXCONTTYPE2", "STRING");
             Modifications.ReplaceQuotedValue("KMCERTFLEXCONTID2", "SQUNAME");
             Modifications.ReplaceQuotedValue("KMCERTFLEXSTING2", printRequest.User.DisplayName);
             Modifications.ReplaceQuotedValue("KMCERTFLEXCONTID3", "SQJOBID");
             Modifications.ReplaceValue("KMCERTFLEXCONTTYPE3", "STRING");
             Modifications.ReplaceQuotedValue("KMCERTFLEXSTING3", printRequest.PrintJob.JobId);
         }

         /// <summary>
         /// Asks for removal of the same twelve keys that ModifyKmcHeaders sets, so a key added to
         /// one list belongs in the other as well.
         /// </summary>
         private void RemoveKmcHeaders()
         {
             Modifications.Remove("KMCOETYPE");
             Modifications.Remove("KMCERTSELECTTYPE");
             Modifications.Remove("KMCERTFLEXCONTNUM");
             Modifications.Remove("KMCERTFLEXCONTTYPE1");
             Modifications.Remove("KMCERTFLEXCONTID1");
             Modifications.Remove("KMCERTFLEXSTING1");
             Modifications.Remove("KMCERTFLEXCONTTYPE2");
             Modifications.Remove("KMCERTFLEXCONTID2");
             Modifications.Remove("KMCERTFLEXSTING2");
             Modifications.Remove("KMCERTFLEXCONTID3");
             Modifications.Remove("KMCERTFLEXCONTTYPE3");
             Modifications.Remove("KMCERTFLEXSTING3");
         }

         /// <summary>
         /// Requires both a non-null VendorSpecifics and a non-empty KmDriverJobId; otherwise
         /// neither DRIVERJOBID nor PULLPRINTJOB is touched.
         /// </summary>
         private void ApplyDriverJobId(PrintRequest printRequest)
         {
             if (printRequest.PrintJob.VendorSpecifics != null && !string.IsNullOrEmpty(printRequest.PrintJob.VendorSpecifics.KmDriverJobId))
             {
                 Modifications.ReplaceQuotedValue("DRIVERJOBID", printRequest.PrintJob.VendorSpecifics.KmDriverJobId);
                 Modifications.ReplaceValue("PULLPRINTJOB", "ON");
             }
         }

         /// <summary>
         /// The uppercased enum name becomes the value, so Binding.Left gives LEFT; Unset adds no
         /// rule.
         /// </summary>
         private void ApplyBinding(Binding binding)
         {
             if (binding == Binding.Unset)
                 return;
             Modifications.ReplaceValue("BINDING", binding.ToString().ToUpperInvariant());
         }

         /// <summary>
         /// Besides PUNCH=ON, writes the hole number and the side as BINDING; for example,
         /// LeftEightHoles gives PUNCHNUM=4 and BINDING=LEFT.
         /// </summary>
         private void ApplyPunching(Punching punching)
         {
             if (punching == Punching.Unset)
                 return;
             Modifications.ReplaceValue("PUNCH", "ON");
             Modifications.ReplaceValue("PUNCHNUM", GetHolesNumber(punching));
             Modifications.ReplaceValue("BINDING", GetPunchingSide(punching));
         }

         /// <summary>
         /// Four holes map to "2", six to "3" and eight to "4", regardless of side; other values
         /// give an empty string.
         /// </summary>
         private string GetHolesNumber(Punching punching)
         {
             switch (punching)
             {
                 case Punching.LeftFourHoles:
                 case Punching.RightFourHoles:
                 case Punching.TopFourHoles:
                     return "2";

                 case Punching.LeftSixHoles:
                 case Punching.RightSixHoles:
                 case Punching.TopSixHoles:
                     return "3";

                 case Punching.LeftEightHoles:
                 case Punching.RightEightHoles:
                 case Punching.TopEightHoles:
                     return "4";
             }

             return "";
         }

         /// <summary>
         /// Sides map directly to TOP, RIGHT or LEFT; an unmatched value gives an empty string that
         /// is still written to BINDING.
         /// </summary>
         private string GetPunchingSide(Punching punching)
         {
             switch (punching)
             {
                 case Punching.TopFourHoles:
                 case Punching.TopSixHoles:
                 case Punching.TopEightHoles:
                     return "TOP";

                 case Punching.RightFourHoles:
                 case Punching.RightSixHoles:
                 case Punching.RightEightHoles:
                     return "RIGHT";

                 case Punching.LeftFourHoles:
                 case Punching.LeftSixHoles:
                 case Punching.LeftEightHoles:
                     return "LEFT";
             }

             return "";
         }

         /// <summary>
         /// Two-staple values give ANY2POINT, and single-staple values give LEFT1POINT or
         /// RIGHT1POINT, each with the matching side as BINDING. Unset adds nothing.
         /// </summary>
         private void ApplyStapling(Stapling stapling)
         {
             switch (stapling)
             {
                 case Stapling.LeftTwoStaples:
                     Modifications.ReplaceValue("FINISH", "ANY2POINT");
                     Modifications.ReplaceValue("BINDING", "LEFT");
                     break;

                 case Stapling.RightTwoStaples:
                     Modifications.ReplaceValue("FINISH", "ANY2POINT");
                     Modifications.ReplaceValue("BINDING", "RIGHT");
                     break;

                 case Stapling.TopTwoStaples:
                     Modifications.ReplaceValue("FINISH", "ANY2POINT");
                     Modifications.ReplaceValue("BINDING", "TOP");
                     break;

                 case Stapling.TopLeftOneStaple:
                     Modifications.ReplaceValue("FINISH", "LEFT1POINT");
                     Modifications.ReplaceValue("BINDING", "LEFT");
                     break;

                 case Stapling.TopRightOneStaple:
                     Modifications.ReplaceValue("FINISH", "RIGHT1POINT");
                     Modifications.ReplaceValue("BINDING", "RIGHT");
                     break;
             }
         }

         /// <summary>
         /// MFolding and HalfFold both write CENTERFOLDIN; HalfFold differs only by also writing
         /// KMFOLDINGTYPE=ALLPAGE.
         /// </summary>
         private void ApplyFolding(Folding folding)
         {
             switch (folding)
             {
                 case Folding.MFolding:
                     Modifications.ReplaceValue("FOLDING", "CENTERFOLDIN");
                     break;

                 case Folding.PFolding:
                     Modifications.ReplaceValue("FOLDING", "LETTERFOLDIN");
                     break;

                 case Folding.ZShaped:
                     Modifications.ReplaceValue("FOLDING", "ZFOLD");
                     break;

                 case Folding.HalfFold:
                     Modifications.ReplaceValue("FOLDING", "CENTERFOLDIN");
                     Modifications.ReplaceValue("KMFOLDINGTYPE", "ALLPAGE");
                     break;
             }
         }
     }
 }
