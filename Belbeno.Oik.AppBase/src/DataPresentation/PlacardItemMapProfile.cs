/*
 * Registers two-way AutoMapper mappings between TmPlacard and PlacardItem, matching the remaining
 * members by name.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataPresentation;

public class PlacardItemMapProfile : Profile
{
    public PlacardItemMapProfile()
    {
        // The location members are ignored, so callers must fill them separately after mapping.
        CreateMap<TmPlacard, PlacardItem>()
            .ForMember(dest => dest.LocationScheme, opt => opt.Ignore())
            .ForMember(dest => dest.LocationObject, opt => opt.Ignore());

        // Type, Scale, Position and the permission flag are left untouched when mapping back.
        CreateMap<PlacardItem, TmPlacard>()
            .ForMember(dest => dest.Type, opt => opt.Ignore())
            .ForMember(dest => dest.Scale, opt => opt.Ignore())
            .ForMember(dest => dest.Position, opt => opt.Ignore())
            .ForMember(dest => dest.IsPseudoPlacardPermittedGround, opt => opt.Ignore());
    }
}
