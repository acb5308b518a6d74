/*
 * Registers AutoMapper maps between the Spooler API models and the Domain types, and calls
 * ReverseMap on each so the profile converts in both directions. Most maps rely on matching member
 * names. The explicit entries rename fields, derive duplex from the sides value, replace null
 * finishing options with defaults, and send the Properties of PrintJobMetadata to either the 2D or
 * the 3D job info. Both job info maps include the base PrintJobMetadata-to-JobInfo map, so its
 * renames and ignores apply to each of them.
 */
using AutoMapper;
using WelsaRio.Api.Spooler.Models;
using System;

namespace Spooler.Api.MappingProfiles
{
	public class SpoolerApiToSpoolerDomainMapper : Profile
	{
		public SpoolerApiToSpoolerDomainMapper()
		{
			// Material, paper size and paper format maps have no member configuration, so they
			// depend on source and destination members sharing names.
			CreateMap<WelsaRio.Api.Spooler.Models.Material, Domain.Material>()
				.ReverseMap();

			CreateMap<MediaSize, Domain.PaperSize>()
				.ReverseMap();

			CreateMap<Media, Domain.PaperFormat>()
				.ReverseMap();

			// The source spells the member Gray and the domain spells it Grey, so both the
			// property and the constructor parameter named grey are pointed at Gray explicitly.
			CreateMap<ColorCoverage, Domain.ColorCoverage>()
				.ForMember(dest => dest.Grey, opt => opt.MapFrom(src => src.Gray))
				.ForCtorParam("grey", opt => opt.MapFrom(src => src.Gray))
				.ReverseMap();

			CreateMap<PageGroup, Domain.PageGroup>()
				.ReverseMap();

			// Any Sides value other than ONE_SIDED becomes IsDuplex true. The reverse writes
			// TWO_SIDED_LONG_EDGE for true, so any other two-sided value comes back as long edge
			// after a round trip.
			CreateMap<JobProperties, Domain.PrintJobProperties>()
				.ForMember(dest => dest.CopiesCount, opt => opt.MapFrom(src => src.Copies))
				.ForMember(dest => dest.IsDuplex, opt => opt.MapFrom(src => src.Sides != Sides.ONE_SIDED))
				.ForMember(dest => dest.PaperFormats, opt => opt.MapFrom(src => src.Medias))
				.ForMember(dest => dest.PageCount, opt => opt.MapFrom(src => src.Pages))
				.ReverseMap()
				.ForMember(dest => dest.Sides, opt => opt.MapFrom(src => src.IsDuplex
					? Sides.TWO_SIDED_LONG_EDGE
					: Sides.ONE_SIDED));

			CreateMap<JobProperties3D, Domain.PrintJobProperties3D>()
				.ForMember(dest => dest.Materials, opt => opt.MapFrom(src => src.Materials))
				.ForMember(dest => dest.PrinterType, opt => opt.MapFrom(src => src.PrinterType))
				.ForMember(dest => dest.PrintDurationInMinutes, opt => opt.MapFrom(src => src.PrintDurationInMins))
				.ReverseMap();

			CreateMap<PrintJobMetadata, Domain.JobInfo2D>()
				.IncludeBase<PrintJobMetadata, Domain.JobInfo>()
				.ForMember(dest => dest.Properties, opt =>
				{
					// The resolver receives the resolution context and maps the nested properties
					// through the same mapper, using the JobProperties map above.
					opt.MapFrom((src, _, _, c) =>
					{
						// A null Properties also fails this pattern test, so a 2D job without
						// JobProperties throws instead of mapping.
						if (src.Properties is not JobProperties p)
						{
							throw new ArgumentException(nameof(Job.Properties), $"Job properties were not of type {nameof(JobProperties)}");
						}

						return c.Mapper.Map<JobProperties, Domain.PrintJobProperties>(p);
					});
				})
				.ReverseMap()
				.ForMember(dest => dest.Properties, opt =>
				{
					opt.MapFrom((src, _, _, c) =>
					{
						return c.Mapper.Map<Domain.PrintJobProperties, JobProperties>(src.Properties);
					});
				});

			CreateMap<PrintJobMetadata, Domain.JobInfo3D>()
				.IncludeBase<PrintJobMetadata, Domain.JobInfo>()
				.ForMember(dest => dest.Properties, opt =>
				{
					opt.MapFrom((src, _, _, c) =>
					{
						// Unlike the 2D map, a null or non-3D Properties value yields an empty
						// PrintJobProperties3D rather than an exception.
						if (src.Properties is not JobProperties3D p)
						{
							return new Domain.PrintJobProperties3D();
						}

						return c.Mapper.Map<JobProperties3D, Domain.PrintJobProperties3D>(p);
					});
				})
				.ReverseMap()
				.ForMember(dest => dest.Properties, opt =>
				{
					opt.MapFrom((src, _, _, c) =>
					{
						return c.Mapper.Map<Domain.PrintJobProperties3D, JobProperties3D>(src.Properties);
					});
				});

			// The ignored domain members get no value from the API model, so on a newly created
			// JobInfo they keep their defaults.
			CreateMap<PrintJobMetadata, Domain.JobInfo>()
				.ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.JobId))
				.ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.JobTitle))
				.ForMember(dest => dest.Size, opt => opt.MapFrom(src => src.FileSize))
				.ForMember(dest => dest.SenderAddress, opt => opt.MapFrom(src => src.OriginAddress))
				.ForMember(dest => dest.BillingCodeId, opt => opt.MapFrom(src => src.OriginBillingCodeId))
				.ForMember(dest => dest.ReceivedUserName, opt => opt.MapFrom(src => src.Owner))
				.ForMember(dest => dest.EmergencyPrint, opt => opt.Ignore())
				.ForMember(dest => dest.Printed, opt => opt.Ignore())
				.ForMember(dest => dest.WelsaRioUserName, opt => opt.Ignore())
				.ForMember(dest => dest.IsParsable, opt => opt.Ignore())
				.ForMember(dest => dest.NeedsSynchronization, opt => opt.Ignore())
				.ForMember(dest => dest.Tags, opt => opt.Ignore())
				.ForMember(dest => dest.FinishingOptions, opt => opt.Ignore())
				.ReverseMap();

			// Null API options become explicit defaults in the domain. For example, a null
			// Stapling becomes Stapling.NONE and a null PageOrientation becomes PORTRAIT. The
			// reverse copies values straight back, so a value that started as null returns as its
			// default rather than as null.
			CreateMap<FinishingOptions, Domain.FinishingOptions>()
				.ForMember(dest => dest.Binding, opt => opt.MapFrom(src => src.Binding ?? Binding.NONE))
				.ForMember(dest => dest.Folding, opt => opt.MapFrom(src => src.Folding ?? Folding.NONE))
				.ForMember(dest => dest.Punching, opt => opt.MapFrom(src => src.Punching ?? Punching.NONE))
				.ForMember(dest => dest.Side, opt => opt.MapFrom(src => src.Side ?? SideFinishingOption.NONE))
				.ForMember(dest => dest.Stapling, opt => opt.MapFrom(src => src.Stapling ?? Stapling.NONE))
				.ForMember(dest => dest.PageSize, opt => opt.MapFrom(src => src.PageSize ?? PageSize.MEDIA))
				.ForMember(dest => dest.PageOrientation, opt => opt.MapFrom(src => src.PageOrientation ?? PageOrientation.PORTRAIT))
				.ReverseMap()
				.ForMember(dest => dest.Binding, opt => opt.MapFrom(src => src.Binding))
				.ForMember(dest => dest.Folding, opt => opt.MapFrom(src => src.Folding))
				.ForMember(dest => dest.Punching, opt => opt.MapFrom(src => src.Punching))
				.ForMember(dest => dest.Side, opt => opt.MapFrom(src => src.Side))
				.ForMember(dest => dest.Stapling, opt => opt.MapFrom(src => src.Stapling))
				.ForMember(dest => dest.PageSize, opt => opt.MapFrom(src => src.PageSize))
				.ForMember(dest => dest.PageOrientation, opt => opt.MapFrom(src => src.PageOrientation));

			// PJL replace, page range and watermark maps are plain name-matched maps in both
			// directions.
			CreateMap<PjlReplace, Domain.PjlReplace>()
				.ReverseMap();

			CreateMap<PageRange, Domain.PageRange>()
				.ReverseMap();

			CreateMap<Watermark, Domain.Watermark>()
				.ReverseMap();
		}
	}
}
