/*
 * Picks the modifier for a request, resolving it from a new DI scope that is returned with it. The
 * caller must dispose that scope after the modifier is done.
 */
using Microsoft.Extensions.DependencyInjection;
using Spooler.Domain;

namespace Spooler.JobModification;

public class JobModifierFactory : IJobModifierFactory
{
    private readonly IServiceProvider serviceProvider;
    /// <summary>
    /// Languages that the PCL/XPS modifier can handle. A job qualifies if any of its languages is
    /// in this list.
    /// </summary>
    private readonly IList<JobLanguage> parserSupportedLanguagesForModification = new List<JobLanguage>
    {
        JobLanguage.Pcl,
        JobLanguage.Pcl3,
        JobLanguage.Pcl3Gui,
        JobLanguage.Xps
    };

    public JobModifierFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public (IDisposable, IJobModifier) Create(PrintRequest request, Job job)
    {
        var scope = serviceProvider.CreateScope();

        if (request is PrintRequest3D)
        {           
            // 3D requests are checked first and always get the pass-through modifier.
            return (scope, scope.ServiceProvider.GetService<JobModifier3D>()!);            
        }

        if (request is not null && job.Info is JobInfo2D jobInfo)
        {
            var jobLanguages = jobInfo.Properties.JobLanguages;
            // For example, a parsable job with [Pjl, Pcl] and duplex finishing gets
            // PclXpsJobModifier, while the same job printed simplex with no other options gets
            // JobModifier.
            if (PclXpsModificationNeeded(request) && jobLanguages.Intersect(parserSupportedLanguagesForModification).Any() && job.Info.IsParsable)
            {
                return (scope, scope.ServiceProvider.GetService<PclXpsJobModifier>()!);
            }

            return (scope, scope.ServiceProvider.GetService<JobModifier>()!);
        }
        
        // Reached for a null request or for a non-3D request whose job info is not 2D.
        throw new ArgumentException($"Not sure how to create a modifier for request {request} and job {job}");
    }

    private bool PclXpsModificationNeeded(PrintRequest printRequest)
    {
        var finishingOptions = printRequest.PrintJob.FinishingOptions;
        // Any one of these is enough: forced black and white, any side option other than simplex,
        // a watermark, or a set copy count.
        return finishingOptions.ForceBw || finishingOptions.Side != SideFinishingOption.Simplex ||
               finishingOptions.Watermark != null || finishingOptions.CopiesCount != null;
    }
}
