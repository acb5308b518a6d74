/*
 * Runs an in-place job modification through the shared Mako instance. It picks one file format
 * from the job's languages and uses that format as both input and output. The result is an
 * exit-style code: 0 after Modify returns, and 1 when no language maps to a format or Mako raises
 * MakoDllException. Other exceptions pass through to the caller.
 */
using System.Collections.Generic;
using Mako.Wrapper;
using Microsoft.Extensions.Logging;
using Spooler.Domain;

namespace Parser
{
    public class JobStreamModifier : IJobStreamModifier
    {
        private readonly ILogger<JobStreamModifier> logger;
        private readonly IMakoInstance makoInstance;

        public JobStreamModifier(IMakoInstance makoInstance, ILogger<JobStreamModifier> logger)
        {
            this.makoInstance = makoInstance;
            this.logger = logger;
        }
        
        /// <summary>
        /// Returns 0 when modification ran and 1 when it failed or none of the listed languages maps
        /// to a supported format.
        /// </summary>
        public int ModifyData(ICollection<JobLanguage> jobLanguages, ModificationOptions options)
        {
            // Stays null when no listed language matches, for example with an empty collection,
            // which leads to the unsupported branch below.
            FileFormat? format = default;
            
            // The checks run in a fixed priority order and the first hit wins, so {Pdf, Pcl} gives
            // PDF, not PCL5. MakoPcl and Pcl both map to PCL5.
            if (jobLanguages.Contains(JobLanguage.PclXl))
            {
                format = FileFormat.PCLXL;
            }
            else if (jobLanguages.Contains(JobLanguage.Xps))
            {
                format = FileFormat.XPS;
            }
            else if (jobLanguages.Contains(JobLanguage.Pdf))
            {
                format = FileFormat.PDF;
            }
            else if (jobLanguages.Contains(JobLanguage.PostScript))
            {
                format = FileFormat.PS;
            }
            else if (jobLanguages.Contains(JobLanguage.MakoPcl))
            {
                format = FileFormat.PCL5;
            }
            else if (jobLanguages.Contains(JobLanguage.Pcl))
            {
                format = FileFormat.PCL5;
            }

            if (format.HasValue)
            {
                FileFormat fileFormat = format.GetValueOrDefault();
                logger.LogInformation("Starting job modification with input and output format {FileFormat}", fileFormat);
                try
                {
                    // The same format is passed as input and output, so the modified job keeps its
                    // original language.
                    makoInstance.Modify(fileFormat, fileFormat, options);
                }
                catch (MakoDllException e)
                {
                    logger.LogError(e, "Job modification with format {FileFormat} failed", fileFormat);
                    return 1;
                }
                logger.LogInformation("Finished job modification");
                return 0;
            }

            logger.LogInformation("Modification of job with languages {@JobLanguages} is not supported", jobLanguages);
            return 1;
        }
    }
}
