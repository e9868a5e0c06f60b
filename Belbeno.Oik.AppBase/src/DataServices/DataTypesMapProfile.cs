/*
 * Declares AutoMapper maps between service DTOs and application objects. Bookmarks, BARS templates
 * and named items map both ways by member name. Placard and scheme-binding DTOs map one way and
 * rebuild a Tob from their flat scheme, type and object fields, passing null as the fourth
 * argument. Placards and bindings also map to the Mqtt DTOs. The profile does nothing until it is
 * added to an AutoMapper configuration.
 */
using AutoMapper;

using AppBaseNs.DataPresentation;
using AppBaseNs.TmServices;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Профиль отображения DTO и объектов типов данных
    /// </summary>
    public class DataTypesMapProfile : Profile
    {
        public DataTypesMapProfile()
        {
            // Страницы и закладки
            CreateMap<PageDto, EditableBookmark>();
            // These reverse maps copy only members whose names match. A property renamed on either
            // side needs an explicit ForMember here, or it is no longer carried across.
            CreateMap<EditableBookmark, PageDto>();

            // Шаблоны БАРС-а
            CreateMap<BarsTemplateDto, BarsTemplate>();
            CreateMap<BarsTemplate, BarsTemplateDto>();

            // Объекты с наименованиями
            CreateMap<DbNamedItemDto, DbNamedItem>();
            CreateMap<DbNamedItem, DbNamedItemDto>();

            // Табло
            CreateMap<TmPlacardDto, Belbeno.Oik.Tm.Interfaces.TmPlacard>()
                .ForMember(dest => dest.Tob, opt => opt.MapFrom(
                    src => new Belbeno.Oik.Tm.Interfaces.Tob(src.TobScheme, src.TobType, src.TobObject, null)));

            // The three placard-to-Mqtt maps differ only in their target DTO. Each one fills
            // EquipmentId from the placard's Tob.CimGuid and copies all other members by name.
            CreateMap<Belbeno.Oik.Tm.Interfaces.TmPlacard, Belbeno.Oik.Tm.Dto.MqttPlacardAddedDto>()
                .ForMember(dest => dest.EquipmentId, opt => opt.MapFrom(src => src.Tob.CimGuid));
            CreateMap<Belbeno.Oik.Tm.Interfaces.TmPlacard, Belbeno.Oik.Tm.Dto.MqttPlacardEditedDto>()
                .ForMember(dest => dest.EquipmentId, opt => opt.MapFrom(src => src.Tob.CimGuid));
            CreateMap<Belbeno.Oik.Tm.Interfaces.TmPlacard, Belbeno.Oik.Tm.Dto.MqttPlacardRemovedDto>()
                .ForMember(dest => dest.EquipmentId, opt => opt.MapFrom(src => src.Tob.CimGuid));

            // Привязки
            CreateMap<Belbeno.Oik.Tm.Interfaces.TobBinding, Belbeno.Oik.Tm.Dto.MqttBindingDto>()
                .ForMember(dest => dest.EquipmentId, opt => opt.MapFrom(src => src.Tob.CimGuid));
            // The binding maps follow the same pattern: four Mqtt DTO shapes, each taking
            // EquipmentId from Tob.CimGuid.
            CreateMap<Belbeno.Oik.Tm.Interfaces.TobBinding, Belbeno.Oik.Tm.Dto.MqttBindingWithChangesDto>()
                .ForMember(dest => dest.EquipmentId, opt => opt.MapFrom(src => src.Tob.CimGuid));
            CreateMap<Belbeno.Oik.Tm.Interfaces.TobBinding, Belbeno.Oik.Tm.Dto.MqttBindingWithNewTmAddrDto>()
                .ForMember(dest => dest.EquipmentId, opt => opt.MapFrom(src => src.Tob.CimGuid));
            CreateMap<Belbeno.Oik.Tm.Interfaces.TobBinding, Belbeno.Oik.Tm.Dto.MqttBindingWithNewTypeDto>()
                .ForMember(dest => dest.EquipmentId, opt => opt.MapFrom(src => src.Tob.CimGuid));

            // ParentTob stays null when ParentObject is empty. Otherwise ParentScheme and
            // ParentType must also be set, because calling .Value on an empty nullable throws
            // InvalidOperationException. TmTag is built only when Tma has a value, and TmaType
            // must then be set for the TmType cast. Without Tma the binding has no TmTag.
            CreateMap<SchemeBindingDto, Belbeno.Oik.Tm.Interfaces.TobBinding>()
                .ForMember(dest => dest.Tob, opt => opt.MapFrom(
                    src => new Belbeno.Oik.Tm.Interfaces.Tob(src.TobScheme, src.TobType, src.TobObject, null)))
                .ForMember(dest => dest.ParentTob, opt => opt.MapFrom(
                    src => src.ParentObject.HasValue
                        ? new Belbeno.Oik.Tm.Interfaces.Tob(src.ParentScheme!.Value, src.ParentType!.Value, src.ParentObject!.Value, null)
                        : null))
                .ForMember(dest => dest.TmTag, opt => opt.MapFrom(
                    src => src.Tma.HasValue
                        ? Belbeno.Oik.Tm.Interfaces.TmTag.Create(Belbeno.Oik.Tm.Interfaces.TmAddr.CreateFromTma((Belbeno.Oik.Tm.Interfaces.TmType)src.TmaType!, src.Tma!.Value))
                        : null))
                ;

            // This map works one way only. Mapping a TmUnionEventDto back to a proxy would need
            // its own CreateMap.
            CreateMap<TmUnionEventProxy, TmUnionEventDto>();
        }
    }
}
