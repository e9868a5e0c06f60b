/*
 * Converts scheme binding DTOs into TobBinding entities, and TobBinding entities into MQTT binding
 * messages of a subtype the caller chooses.
 */
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices;

public static class TobBindingMapperExtensions
{
    public static TobBinding MapToEntity(this SchemeBindingDto dto)
    {
        // TmTag is built only when both Tma and TmaType are set, and ParentTob only when scheme,
        // type and object are all set. For example, ParentScheme 1, ParentType 2 and a null
        // ParentObject give a null ParentTob.
        var entity = new TobBinding
        {
            Id = dto.Id,
            Tob = new Tob(dto.TobScheme, dto.TobType, dto.TobObject),
            TmTag = dto is { Tma: not null, TmaType: not null }
                ? Belbeno.Oik.Tm.Interfaces.TmTag.Create(
                    tma: Belbeno.Oik.Tm.Interfaces.TmAddr.CreateFromTma(
                        tmType: (Belbeno.Oik.Tm.Interfaces.TmType)dto.TmaType.Value,
                        tma: dto.Tma.Value
                    )
                )
                : null,
            BindingType = dto.BindingType,
            ParentTob = dto is { ParentObject: not null, ParentScheme: not null, ParentType: not null }
                ? new Tob(dto.ParentScheme.Value, dto.ParentType.Value, dto.ParentObject.Value)
                : null,
            Name = dto.Name,
            Value = dto.Value,
            OrderIx = dto.OrderIx
        };

        return entity;
    }

    /// <summary>
    /// Works for any MqttBindingDto subtype with a parameterless constructor. BindingType is sent
    /// as an int, and TmTag, ParentTob and OrderIx are not sent.
    /// </summary>
    public static T MapToMqttDto<T>(this TobBinding binding) where T : Belbeno.Oik.Tm.Dto.MqttBindingDto, new()
    {
        var dto = new T();

        dto.Id = binding.Id;
        dto.BindingType = (int)binding.BindingType;
        dto.EquipmentId = binding.Tob.CimGuid;
        dto.Name = binding.Name;
        dto.Value = binding.Value;
        dto.NameToDisplay = binding.NameToDisplay;

        return dto;
    }
}
