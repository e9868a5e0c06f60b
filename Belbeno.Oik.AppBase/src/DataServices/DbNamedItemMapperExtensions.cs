/*
 * Maps DbNamedItem entities to and from DbNamedItemDto, including the content type and the Json1
 * payload. MapToEntity creates an entity and delegates to CopyTo, which can also overwrite an
 * existing entity in place, Id included.
 */
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices;

public static class DbNamedItemMapperExtensions
{
    public static DbNamedItem MapToEntity(this DbNamedItemDto dto)
    {
        var entity = new DbNamedItem();

        dto.CopyTo(entity);

        return entity;
    }

    public static void CopyTo(this DbNamedItemDto dto, DbNamedItem target)
    {
        target.Id = dto.Id;
        target.ContentType = dto.ContentType;
        target.Name = dto.Name;
        target.OwnerId = dto.OwnerId;
        target.OrderIx = dto.OrderIx;
        target.IsLocked = dto.IsLocked;
        target.XmlContent = dto.XmlContent;
        target.Json1 = dto.Json1;
    }

    public static DbNamedItemDto MapToDto(this DbNamedItem entity)
    {
        // ContentType is cast to short here, while CopyTo assigns the DTO value back without a
        // cast.
        return new DbNamedItemDto
        {
            Id = entity.Id,
            ContentType = (short)entity.ContentType,
            Name = entity.Name,
            OwnerId = entity.OwnerId,
            OrderIx = entity.OrderIx,
            IsLocked = entity.IsLocked,
            XmlContent = entity.XmlContent,
            Json1 = entity.Json1
        };
    }
}
