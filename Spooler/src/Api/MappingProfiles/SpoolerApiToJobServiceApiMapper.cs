/*
 * Converts print job models between the Spooler API and the job service API, in both directions,
 * as an AutoMapper profile. Most models map member to member by matching names. The job ticket map
 * renames the receive timestamp, skips members with no counterpart, and maps the polymorphic
 * properties through the mapper in the resolution context, using the 2D and 3D property maps
 * declared here.
 */
using AutoMapper;
using WelsaRio.Api.JobService.Models;
using System;

namespace Spooler.Api.MappingProfiles
{
	public class SpoolerApiToJobServiceApiMapper : Profile
	{
		public SpoolerApiToJobServiceApiMapper()
		{
			// Destinations are then built with their parameterless constructors and filled member
			// by member, never through constructor parameters.
			DisableConstructorMapping();

			// ReverseMap registers the opposite direction, so nested values map either way when a
			// job ticket is converted.
			CreateMap<WelsaRio.Api.Spooler.Models.MaterialType, WelsaRio.Api.JobService.Models.MaterialType>().ReverseMap();
			CreateMap<WelsaRio.Api.Spooler.Models.Material, WelsaRio.Api.JobService.Models.Material>().ReverseMap();
			CreateMap<WelsaRio.Api.Spooler.Models.MediaSize, WelsaRio.Api.JobService.Models.MediaSize>().ReverseMap();
			CreateMap<WelsaRio.Api.Spooler.Models.ColorCoverage, WelsaRio.Api.JobService.Models.ColorCoverage>().ReverseMap();
			CreateMap<WelsaRio.Api.Spooler.Models.PageColor, WelsaRio.Api.JobService.Models.PageColor>().ReverseMap();
			CreateMap<WelsaRio.Api.Spooler.Models.PageGroup, WelsaRio.Api.JobService.Models.PageGroup>().ReverseMap();
			CreateMap<WelsaRio.Api.Spooler.Models.Media, WelsaRio.Api.JobService.Models.Media>().ReverseMap();
			// AdvancedFinishingOptions is ignored, so a job service JobProperties made from
			// Spooler properties keeps that member's default value.
			CreateMap<WelsaRio.Api.Spooler.Models.JobProperties, WelsaRio.Api.JobService.Models.JobProperties>()
				.ForMember(dest => dest.AdvancedFinishingOptions, opt => opt.Ignore())
				.ReverseMap();
			CreateMap<WelsaRio.Api.Spooler.Models.JobProperties3D, WelsaRio.Api.JobService.Models.JobProperties3D>()
				.ReverseMap();
			// ReceivedOn and ReceivingStarted have different names, so each direction maps them
			// explicitly. Favorite and EmergencyPrint are ignored and keep their defaults.
			CreateMap<WelsaRio.Api.Spooler.Models.PrintJobMetadata, WelsaRio.Api.JobService.Models.JobTicket>()
				.ForMember(dest => dest.ReceivedOn, opt => opt.MapFrom(src => src.ReceivingStarted))
				.ForMember(dest => dest.Favorite, opt => opt.Ignore())
				.ForMember(dest => dest.EmergencyPrint, opt => opt.Ignore())
				.ForMember(dest => dest.Properties, opt => opt.MapFrom<WelsaRio.Api.JobService.Models.BaseJobProperties>((src, _, _, c) =>
				{
					// Properties are mapped by their runtime subtype, so each one keeps its 2D or 3D
					// shape. Any other subtype throws.
					return src.Properties switch
					{
						{ } x when x is WelsaRio.Api.Spooler.Models.JobProperties p => c.Mapper.Map<WelsaRio.Api.JobService.Models.JobProperties>(p),
						{ } x when x is WelsaRio.Api.Spooler.Models.JobProperties3D p => c.Mapper.Map<WelsaRio.Api.JobService.Models.JobProperties3D>(p),
						_ => throw new ArgumentOutOfRangeException("Properties", src.Properties.GetType(), "Unrecognized job properties subtype"),
					};
				}))
				.ReverseMap()
				.ForMember(dest => dest.ReceivingStarted, opt => opt.MapFrom(src => src.ReceivedOn))
				.ForMember(dest => dest.Properties, opt => opt.MapFrom<WelsaRio.Api.Spooler.Models.BaseJobProperties>((src, _, _, c) =>
				{
					// The reverse switch selects the Spooler subtype matching the job service
					// object, so 3D properties stay 3D after a round trip.
					return src.Properties switch
					{
						{ } x when x is WelsaRio.Api.JobService.Models.JobProperties p => c.Mapper.Map<WelsaRio.Api.Spooler.Models.JobProperties>(p),
						{ } x when x is WelsaRio.Api.JobService.Models.JobProperties3D p => c.Mapper.Map<WelsaRio.Api.Spooler.Models.JobProperties3D>(p),
						_ => throw new ArgumentOutOfRangeException("Properties", src.Properties.GetType(), "Unrecognized job properties subtype"),
					};
				}))
				;
		}
	}
}
