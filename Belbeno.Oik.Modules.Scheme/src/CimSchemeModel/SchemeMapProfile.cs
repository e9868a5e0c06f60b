/*
 * Declares AutoMapper maps for the scheme module: telemetry placard types, elements to element
 * DTOs, and customization and settings DTOs to their scheme models.
 */
using AutoMapper;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

public class SchemeMapProfile : Profile
{
    public SchemeMapProfile()
    {
        // IsVisible is left out of the mapping, so it keeps the destination's own value.
        CreateMap<TmPlacardType, SchemePlacardType>()
            .ForMember(dest => dest.IsVisible, opt => opt.Ignore());

        CreateMap<Element, SchemeElementDto>();

        CreateMap<SchemeCustomizationDto, SchemeCustomization>();
        CreateMap<AppSettingsDto, SchemeSettings>();
    }
}
