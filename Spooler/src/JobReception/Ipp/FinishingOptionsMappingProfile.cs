/*
 * Registers AutoMapper conversions in both directions between each of four finishing structs
 * (stapling, binding, punching, folding) and FinishingsSupported. Each direction is backed by one
 * delegate from IppFinishingOptionsMapper.
 */
using AutoMapper;
using Ipp.Core.Printers.Attributes;
using Spooler.Domain;


namespace Spooler.JobReception.Ipp;
public class FinishingOptionsMappingProfile : Profile
{
    public FinishingOptionsMappingProfile()
    {
        this.CreateFinishingOptionsMap<Stapling>(IppFinishingOptionsMapper.MapFromStapling, IppFinishingOptionsMapper.MapToStapling);
        this.CreateFinishingOptionsMap<Binding>(IppFinishingOptionsMapper.MapFromBinding, IppFinishingOptionsMapper.MapToBinding);
        this.CreateFinishingOptionsMap<Punching>(IppFinishingOptionsMapper.MapFromPunching, IppFinishingOptionsMapper.MapToPunching);
        this.CreateFinishingOptionsMap<Folding>(IppFinishingOptionsMapper.MapFromFolding, IppFinishingOptionsMapper.MapToFolding);
    }

    private void CreateFinishingOptionsMap<T>(Func<T, FinishingsSupported?> oneWay, Func<FinishingsSupported, T?> orAnother)
        where T : struct
    {
        // A null result from either delegate means the value has no counterpart, so the converter
        // throws ArgumentException (whose text is "source") instead of producing a default value.
        this.CreateMap<T, FinishingsSupported>().ConvertUsing((source, _) => oneWay(source) ?? throw new ArgumentException(nameof(source)));
        this.CreateMap<FinishingsSupported, T>().ConvertUsing((source, _) => orAnother(source) ?? throw new ArgumentException(nameof(source)));
    }
}
