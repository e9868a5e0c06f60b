/*
 * Maps PageDto to the EditableBookmark entity and back, carrying the IsPublic and IsMy flags along
 * with name, owner, order, content info and XML. MapToEntity delegates to CopyTo, so a new field
 * must be added both there and in MapToDto.
 */
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices;

public static class EditableBookmarkMapperExtensions
{
    public static EditableBookmark MapToEntity(this PageDto dto)
    {
        var page = new EditableBookmark();

        dto.CopyTo(page);

        return page;
    }

    /// <summary>
    /// Overwrites every mapped property of target, Id included.
    /// </summary>
    public static void CopyTo(this PageDto dto, EditableBookmark target)
    {
        target.Id = dto.Id;
        target.Name = dto.Name;
        target.OwnerId = dto.OwnerId;
        target.OrderIx = dto.OrderIx;
        target.IsPublic = dto.IsPublic;
        target.ContentInfo = dto.ContentInfo;
        target.XmlContent = dto.XmlContent;
        target.IsMy = dto.IsMy;
    }

    public static PageDto MapToDto(this EditableBookmark entity)
    {
        return new PageDto
        {
            Id = entity.Id,
            Name = entity.Name,
            OwnerId = entity.OwnerId,
            OrderIx = entity.OrderIx,
            IsPublic = entity.IsPublic,
            ContentInfo = entity.ContentInfo,
            XmlContent = entity.XmlContent,
            IsMy = entity.IsMy
        };
    }
}
