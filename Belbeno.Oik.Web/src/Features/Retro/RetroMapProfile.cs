using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Features.Retro;
/// <summary>
/// Registers the TmAnalogRetro to AnalogRetroDto map that QueryRetro's handler relies on.
/// </summary>
public class RetroMapProfile : Profile
{
    public RetroMapProfile()
    {
        CreateMap<TmAnalogRetro, AnalogRetroDto>();
    }
}
