/*
 * Converts placard DTOs into Placard entities and turns a Placard into its MQTT added, edited and
 * removed messages. All three messages take the equipment id from Tob.CimGuid and a type name that
 * is null when the placard has no Type.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices;

public static class PlacardMapperExtensions
{
    public static Placard MapToEntity(this PlacardDto dto)
    {
        // The Id goes through the constructor, and Tob is rebuilt from the separate scheme, type
        // and object values in the DTO.
        return new Placard(dto.Id)
        {
            TypeId = dto.TypeId,
            CreatedTime = dto.CreatedTime,
            Operator = dto.Operator,
            Index = dto.Index,
            Comment = dto.Comment,
            Tob = new Tob(dto.TobScheme, dto.TobType, dto.TobObject),
            Scale = dto.Scale,
            Position = dto.Position,
            OffsetX = dto.OffsetX,
            OffsetY = dto.OffsetY,
            EquipmentName = dto.EquipmentName
        };
    }

    /// <summary>
    /// The added message carries index and comment but no creation time.
    /// </summary>
    public static MqttPlacardAddedDto MapToMqttAddedDto(this Placard placard)
    {
        var message = new MqttPlacardAddedDto();
        message.Id = placard.Id;
        message.TypeId = placard.TypeId;
        message.TypeName = placard.Type?.Name;
        message.EquipmentId = placard.Tob.CimGuid;
        message.EquipmentName = placard.EquipmentName;
        message.Index = placard.Index;
        message.Comment = placard.Comment;
        return message;
    }

    /// <summary>
    /// The edited message is the only one with creation time as well as index and comment.
    /// </summary>
    public static MqttPlacardEditedDto MapToMqttEditedDto(this Placard placard)
    {
        var message = new MqttPlacardEditedDto();
        message.Id = placard.Id;
        message.TypeId = placard.TypeId;
        message.TypeName = placard.Type?.Name;
        message.EquipmentId = placard.Tob.CimGuid;
        message.EquipmentName = placard.EquipmentName;
        message.CreatedTime = placard.CreatedTime;
        message.Index = placard.Index;
        message.Comment = placard.Comment;
        return message;
    }

    /// <summary>
    /// The removed message keeps identity, type, equipment and creation time, without index or
    /// comment.
    /// </summary>
    public static MqttPlacardRemovedDto MapToMqttRemovedDto(this Placard placard)
    {
        var message = new MqttPlacardRemovedDto();
        message.Id = placard.Id;
        message.TypeId = placard.TypeId;
        message.TypeName = placard.Type?.Name;
        message.EquipmentId = placard.Tob.CimGuid;
        message.EquipmentName = placard.EquipmentName;
        message.CreatedTime = placard.CreatedTime;
        return message;
    }
}
