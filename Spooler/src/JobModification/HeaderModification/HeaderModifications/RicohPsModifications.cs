 /*
  * Rewrites the PostScript setuserinfo call and the /UserCode line with the vendor-specific user
  * code. It also adds a local timestamp of twelve digits (year, month, day, hour, minute), taken
  * when the group is built. Rules for this group anchor at %%BeginResource instead of a PJL line.
  */
 using System;
using System.Collections.Generic;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     public class RicohPsModifications : IHeaderModificationGroup
     {
         public RicohPsModifications(Domain.PrintRequest request)
         {
             Modifications = new List<HeaderModification>();

             var usercode  = request.PrintJob.VendorSpecifics.RicohUserCode;
             var timestamp = DateTime.Now.ToString("yyyyMMddHHmm");

             Modifications.Replace(@"^\s+\(.*\{setuserinfo\} stopped", $@" () ({usercode}) ({timestamp}) {{setuserinfo}} stopped");
             Modifications.Replace(@"^\s*/UserCode", $"/UserCode ({usercode})", false);
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "%%BeginResource";

     }
 }
