/*
 * Configures AutoMapper maps that turn telemetry status, analog, class and alarm objects into the
 * DTOs returned by several queries. Most maps copy members whose names match. The shared DTO maps
 * cast the Flags enum to int. The info-query status map builds its Captions and Flag1–Flag4 arrays
 * through the four resolver classes below. Each resolver returns null when the source has nothing
 * to show, so that DTO member stays null instead of holding an array of empty strings.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Features.Tm;

public class TmMapProfile : Profile
{
    public TmMapProfile()
    {
        // The cast makes the DTO carry the numeric flag bits rather than the enum type; the analog
        // map below does the same.
        CreateMap<TmStatus, SharedTmStatusDto>()
            .ForMember(dest => dest.Flags, opt => opt.MapFrom(src => (int)src.Flags));

        CreateMap<TmAnalog, SharedTmAnalogDto>()
            .ForMember(dest => dest.Flags, opt => opt.MapFrom(src => (int)src.Flags));

        // For this DTO, the caption and flag arrays are not matched by name; each comes from its
        // own resolver.
        CreateMap<TmStatus, QueryTmInfo.Response.StatusDto>()
            .ForMember(dest => dest.Captions, opt => opt.MapFrom<TmStatusCaptionsResolver>())
            .ForMember(dest => dest.Flag1, opt => opt.MapFrom<TmStatusFlag1Resolver>())
            .ForMember(dest => dest.Flag2, opt => opt.MapFrom<TmStatusFlag2Resolver>())
            .ForMember(dest => dest.Flag3, opt => opt.MapFrom<TmStatusFlag3Resolver>())
            .ForMember(dest => dest.Flag4, opt => opt.MapFrom<TmStatusFlag4Resolver>())
            ;
        // The maps from here down have no member configuration and depend on source and
        // destination member names matching.
        CreateMap<TmAnalog, QueryTmInfo.Response.AnalogDto>();

        CreateMap<TmStatus, QueryTmValues.Response.StatusDto>();
        CreateMap<TmAnalog, QueryTmValues.Response.AnalogDto>();

        CreateMap<TmClassStatus, QueryTmClassesStatus.Response.TmClassStatusDto>();
        CreateMap<TmClassAnalog, QueryTmClassesAnalog.Response.TmClassAnalogDto>();

        CreateMap<TmAlarm, QueryTmAnalogAlarms.Response.AlarmDto>();
    }
}

/// <summary>
/// Builds the status Captions array in a fixed order: off, on, break, malfunction. Readers
/// therefore take index 0 as the off caption, index 1 as the on caption, and so on.
/// </summary>
public class TmStatusCaptionsResolver : IValueResolver<TmStatus, QueryTmInfo.Response.StatusDto, string[]>
{
    public string[] Resolve(TmStatus source, QueryTmInfo.Response.StatusDto destination, string[] destMember, ResolutionContext context)
    {
        // A status with ClassId null or 0 gets null Captions, so no caption array is sent for it.
        if (source.ClassId == null || source.ClassId == 0) return null;

        return new string[]
            {
                source.CaptionOff,
                source.CaptionOn,
                source.CaptionBreak,
                source.CaptionMalfunction
            };
    }

}

/// <summary>
/// Builds Flag1 as [name, off caption, on caption]; note the output puts Off before On, the reverse
/// of the order in the check. It returns null only when all three strings are null or empty;
/// otherwise the values are copied as they are. For example, Flag1Name null and CaptionFlag1On "x"
/// give {null, CaptionFlag1Off, "x"}.
/// </summary>
public class TmStatusFlag1Resolver : IValueResolver<TmStatus, QueryTmInfo.Response.StatusDto, string[]>
{
    public string[] Resolve(TmStatus source, QueryTmInfo.Response.StatusDto destination, string[] destMember, ResolutionContext context)
    {
        if (string.IsNullOrEmpty(source.Flag1Name) && string.IsNullOrEmpty(source.CaptionFlag1On) && string.IsNullOrEmpty(source.CaptionFlag1Off)) return null;

        return new string[]
            {
                source.Flag1Name,
                source.CaptionFlag1Off,
                source.CaptionFlag1On
            };
    }

}

/// <summary>
/// Same rule and element order as the Flag1 resolver, applied to the flag 2 fields.
/// </summary>
public class TmStatusFlag2Resolver : IValueResolver<TmStatus, QueryTmInfo.Response.StatusDto, string[]>
{
    public string[] Resolve(TmStatus source, QueryTmInfo.Response.StatusDto destination, string[] destMember, ResolutionContext context)
    {
        if (string.IsNullOrEmpty(source.Flag2Name) && string.IsNullOrEmpty(source.CaptionFlag2On) && string.IsNullOrEmpty(source.CaptionFlag2Off)) return null;

        return new string[]
            {
                source.Flag2Name,
                source.CaptionFlag2Off,
                source.CaptionFlag2On
            };
    }

}

/// <summary>
/// Same rule and element order as the Flag1 resolver, applied to the flag 3 fields.
/// </summary>
public class TmStatusFlag3Resolver : IValueResolver<TmStatus, QueryTmInfo.Response.StatusDto, string[]>
{
    public string[] Resolve(TmStatus source, QueryTmInfo.Response.StatusDto destination, string[] destMember, ResolutionContext context)
    {
        if (string.IsNullOrEmpty(source.Flag3Name) && string.IsNullOrEmpty(source.CaptionFlag3On) && string.IsNullOrEmpty(source.CaptionFlag3Off)) return null;

        return new string[]
            {
                source.Flag3Name,
                source.CaptionFlag3Off,
                source.CaptionFlag3On
            };
    }

}

/// <summary>
/// Same rule and element order as the Flag1 resolver, applied to the flag 4 fields.
/// </summary>
public class TmStatusFlag4Resolver : IValueResolver<TmStatus, QueryTmInfo.Response.StatusDto, string[]>
{
    public string[] Resolve(TmStatus source, QueryTmInfo.Response.StatusDto destination, string[] destMember, ResolutionContext context)
    {
        if (string.IsNullOrEmpty(source.Flag4Name) && string.IsNullOrEmpty(source.CaptionFlag4On) && string.IsNullOrEmpty(source.CaptionFlag4Off)) return null;

        return new string[]
            {
                source.Flag4Name,
                source.CaptionFlag4Off,
                source.CaptionFlag4On
            };
    }

}
