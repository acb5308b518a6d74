/*
 * Defines an AutoMapper profile that converts job-service API models (job tickets, their print
 * properties, media, color coverage and finishing options) into spooler domain types and, mostly,
 * back again. A job ticket maps first onto the domain JobInfo base, and the 2D and 3D job maps
 * pull in that base configuration and then choose a properties map from the runtime type of the
 * ticket's Properties. Nested values are converted through the resolution context's mapper, so
 * every type pair referenced inside a resolver must also be registered in this profile.
 */
using System;
using AutoMapper;
using WelsaRio.Api.JobService.Models;
using Spooler.Domain;
using AdvancedFinishingOptions = Spooler.Domain.FinishingOptions;
using Job = WelsaRio.Api.JobService.Models.JobTicket;
using JobProperties = Spooler.Domain.PrintJobProperties;

namespace Spooler.Api.MappingProfiles;

public class JobServiceApiToSpoolerDomainMapper : Profile
{
    /// <summary>
    /// All maps are registered when the profile is added to a mapper configuration, so their order
    /// here does not change which map a nested call finds.
    /// </summary>
    public JobServiceApiToSpoolerDomainMapper()
    {
        // Additional reverse mappings are not specified in the profile
        // because they are not used anywhere
        
        CreateMap<FinishingOptions, WelsaRio.Api.JobService.Models.AdvancedFinishingOptions>()
            .ReverseMap();
        CreateMap<WelsaRio.Api.JobService.Models.Material, Domain.Material>()
            .ReverseMap();
        CreateMap<WelsaRio.Api.JobService.Models.MediaSize, PaperSize>()
            .ReverseMap();
        CreateMap<WelsaRio.Api.JobService.Models.Media, PaperFormat>()
            .ReverseMap();
        // The API spells the member Gray and the domain spells it Grey, so the name does not match
        // by convention; ForCtorParam is also needed because a domain object built through its
        // constructor gets its grey argument only from that setting.
        CreateMap<WelsaRio.Api.JobService.Models.ColorCoverage, Domain.ColorCoverage>()
            .ForMember(dest => dest.Grey, opt => opt.MapFrom(src => src.Gray))
            .ForCtorParam("grey", opt => opt.MapFrom(src => src.Gray))
            .ReverseMap();
        CreateMap<WelsaRio.Api.JobService.Models.PageGroup, Domain.PageGroup>()
            .ReverseMap();

        // IsDuplex is true for any Sides value other than zero. On the way back, true becomes
        // Sides.Duplex and false becomes Sides.Simplex, so any non-zero Sides value returns as
        // Duplex.
        CreateMap<WelsaRio.Api.JobService.Models.JobProperties, JobProperties>()
            .ForMember(dest => dest.CopiesCount, opt => opt.MapFrom(src => src.Copies))
            .ForMember(dest => dest.IsDuplex, opt => opt.MapFrom(src => src.Sides != 0))
            .ForMember(dest => dest.PaperFormats, opt => opt.MapFrom(src => src.Medias))
            .ForMember(dest => dest.PageCount, opt => opt.MapFrom(src => src.Pages))
            .ReverseMap()
            .ForMember(dest => dest.Sides,
                opt => opt.MapFrom(src => src.IsDuplex ? Sides.Duplex : Sides.Simplex));

        // The duration is renamed in both directions, and each direction sets the constructor
        // parameter by name so types built through constructors still get the value.
        CreateMap<WelsaRio.Api.JobService.Models.JobProperties3D, Domain.PrintJobProperties3D>()
            .ForMember(dest => dest.Materials, opt => opt.MapFrom(src => src.Materials))
            .ForMember(dest => dest.PrinterType, opt => opt.MapFrom(src => src.PrinterType))
            .ForMember(dest => dest.PrintDurationInMinutes, opt => opt.MapFrom(src => src.PrintDurationInMins))
            .ForCtorParam("printDurationInMinutes", opt => opt.MapFrom(src => src.PrintDurationInMins))
            .ReverseMap()
            .ForCtorParam("printDurationInMins", opt => opt.MapFrom(src => src.PrintDurationInMinutes));

        // Flattens a 2D job into API properties: finishing options come from the job itself, while
        // copies, media, sides, pages, color and languages come from its nested Properties; the
        // reverse of the ticket map below relies on this map.
        CreateMap<Domain.JobInfo2D, WelsaRio.Api.JobService.Models.JobProperties>()
            .ForMember(dest => dest.AdvancedFinishingOptions,
                opt => opt.MapFrom(src => src.FinishingOptions))
            .ForMember(dest => dest.Copies,
                opt => opt.MapFrom(src => src.Properties.CopiesCount))
            .ForMember(dest => dest.Medias,
                opt => opt.MapFrom(src => src.Properties.PaperFormats))
            .ForMember(dest => dest.Sides,
                opt => opt.MapFrom(src => src.Properties.IsDuplex ? Sides.Duplex : Sides.Simplex))
            .ForMember(dest => dest.Pages,
                opt => opt.MapFrom(src => src.Properties.PageCount))
            .ForMember(dest => dest.IsColor,
                opt => opt.MapFrom(src => src.Properties.IsColor))
            .ForMember(dest => dest.JobLanguages,
                opt => opt.MapFrom(src => src.Properties.JobLanguages));

        // Properties on the ticket is not typed as 2D, so anything other than API JobProperties,
        // including 3D properties, yields an empty domain JobProperties instead of failing.
        CreateMap<Job, Domain.JobInfo2D>()
            .IncludeBase<Job, Domain.JobInfo>()
            .ForMember(dest => dest.Properties, opt => opt
                .MapFrom((src, _, _, c) => src.Properties is WelsaRio.Api.JobService.Models.JobProperties p
                    ? c.Mapper.Map<JobProperties>(p)
                    : new JobProperties()))
            .ReverseMap()
            .ForMember(dest => dest.Properties, opt => opt
                .MapFrom((src, _, _, c) => c.Mapper.Map<WelsaRio.Api.JobService.Models.JobProperties>(src)));

        // Ignoring FinishingOptions overrides the setting inherited from the base map, so the type
        // switch there never runs for 3D jobs and they keep whatever finishing options the domain
        // object starts with.
        CreateMap<Job, Domain.JobInfo3D>()
            .IncludeBase<Job, Domain.JobInfo>()
            .ForMember(dest => dest.FinishingOptions, opt => opt.Ignore())
            .ForMember(dest => dest.Properties, opt => opt
                .MapFrom((src, _, _, c) => src.Properties is JobProperties3D p
                    ? c.Mapper.Map<Domain.PrintJobProperties3D>(p)
                    : new Domain.PrintJobProperties3D()))
            .ReverseMap()
            .ForMember(dest => dest.Properties, opt => opt
                .MapFrom((src, _, _, c) => c.Mapper.Map<WelsaRio.Api.JobService.Models.JobProperties3D>(src.Properties)));

        // Ignored members are not read from the ticket and keep the values the domain object gets
        // on construction. Finishing options come from the 2D properties'
        // AdvancedFinishingOptions, are a new empty set for 3D properties, and any other
        // properties type throws ArgumentOutOfRangeException naming its type.
        CreateMap<Job, Domain.JobInfo>()
            .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.JobId))
            .ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.JobTitle))
            .ForMember(dest => dest.Size, opt => opt.MapFrom(src => src.FileSize))
            .ForMember(dest => dest.SenderAddress, opt => opt.MapFrom(src => src.OriginAddress))
            .ForMember(dest => dest.BillingCodeId, opt => opt.MapFrom(src => src.OriginBillingCodeId))
            .ForMember(dest => dest.ReceivedUserName, opt => opt.MapFrom(src => src.Owner))
            .ForMember(dest => dest.EmergencyPrint, opt => opt.Ignore())
            .ForMember(dest => dest.ReceivingStarted, opt => opt.MapFrom(src => src.ReceivedOn))
            .ForMember(dest => dest.Printed, opt => opt.Ignore())
            .ForMember(dest => dest.WelsaRioUserName, opt => opt.Ignore())
            .ForMember(dest => dest.IsParsable, opt => opt.Ignore())
            .ForMember(dest => dest.NeedsSynchronization, opt => opt.Ignore())
            .ForMember(dest => dest.Tags, opt => opt.Ignore())
            .ForMember(dest => dest.FinishingOptions, opt => opt.MapFrom((src, _, _, c) =>
                src.Properties switch
                {
                    WelsaRio.Api.JobService.Models.JobProperties jp => c.Mapper.Map<AdvancedFinishingOptions>(
                        jp.AdvancedFinishingOptions),
                    JobProperties3D => new AdvancedFinishingOptions(),
                    _ => throw new ArgumentOutOfRangeException(nameof(src.Properties), src.Properties.GetType(),
                        "Unsupported job properties type found")
                }))
            .ReverseMap();
    }
}
