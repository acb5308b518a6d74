/*
 * Registers an AutoMapper conversion from the spooler's own mode enumeration to the job service's,
 * used whenever status and details are reported.
 */
namespace Spooler.JobServiceCommunication.StatusReporting
{
    using AutoMapper;
    using JobService = WelsaRio.Api.JobService.Models;
    using Spooler = Spooler.Options;

    /// <summary>
    /// Automapper profile for mapping spooler mode.
    /// </summary>
    public class SpoolerModeMappingProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpoolerModeMappingProfile"/> class.
        /// </summary>
        public SpoolerModeMappingProfile()
        {
            // ConvertUsing replaces AutoMapper's default enum handling with MapMode for every
            // conversion between this pair of types.
            this.CreateMap<Spooler.SpoolerMode, JobService.SpoolerMode>().ConvertUsing(MapMode);
        }

        /// <summary>
        /// A value with no arm throws, and the exception surfaces through the mapper call in
        /// SpoolerInfoProvider; a newly added mode needs its own arm here.
        /// </summary>
        private static JobService.SpoolerMode MapMode(Spooler.SpoolerMode source, JobService.SpoolerMode _, ResolutionContext _1)
        {
            // Several local modes fold into one server mode: Server3D becomes Server, Remote
            // becomes Cloud, Client, Desktop and Multiuser become ClientNonSpooling, and Test
            // becomes Development.
            return source switch
            {
                Spooler.SpoolerMode.Server => JobService.SpoolerMode.Server,
                Spooler.SpoolerMode.Cloud => JobService.SpoolerMode.Cloud,
                Spooler.SpoolerMode.ClientSpooling => JobService.SpoolerMode.ClientSpooling,
                Spooler.SpoolerMode.ClientNonSpooling => JobService.SpoolerMode.ClientNonSpooling,
                Spooler.SpoolerMode.Server3D => JobService.SpoolerMode.Server,
                Spooler.SpoolerMode.Remote => JobService.SpoolerMode.Cloud,
                Spooler.SpoolerMode.Client or Spooler.SpoolerMode.Desktop or Spooler.SpoolerMode.Multiuser => JobService.SpoolerMode.ClientNonSpooling,
                Spooler.SpoolerMode.Production => JobService.SpoolerMode.Production,
                Spooler.SpoolerMode.Test => JobService.SpoolerMode.Development,
                Spooler.SpoolerMode.Simulator => JobService.SpoolerMode.Simulator,
                Spooler.SpoolerMode.Debug => JobService.SpoolerMode.Debug,
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(source),
            };
        }
    }
}
