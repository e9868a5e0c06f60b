/*
 * Converts between the BarsTemplate entity and BarsTemplateDto field by field, copying id, name,
 * owner, order index, lock flag and XML content. MapToEntity builds a new entity and fills it
 * through CopyTo, so the two share one field list, while MapToDto keeps its own list.
 */
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices;

public static class BarsTemplateMapperExtensions
{
    public static BarsTemplate MapToEntity(this BarsTemplateDto dto)
    {
        var entity = new BarsTemplate();

        dto.CopyTo(entity);

        return entity;
    }

    public static void CopyTo(this BarsTemplateDto dto, BarsTemplate target)
    {
        target.Id = dto.Id;
        target.Name = dto.Name;
        target.OwnerId = dto.OwnerId;
        target.OrderIx = dto.OrderIx;
        target.IsLocked = dto.IsLocked;
        target.XmlContent = dto.XmlContent;
    }

    public static BarsTemplateDto MapToDto(this BarsTemplate entity)
    {
        return new BarsTemplateDto
        {
            Id = entity.Id,
            Name = entity.Name,
            OwnerId = entity.OwnerId,
            OrderIx = entity.OrderIx,
            IsLocked = entity.IsLocked,
            XmlContent = entity.XmlContent
        };
    }
}
