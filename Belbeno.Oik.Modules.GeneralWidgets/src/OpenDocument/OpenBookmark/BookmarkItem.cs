/*
 * Holds a bookmark's identifier, name and XML content as an init-only object, and copies those
 * three values one to one from a PageDto into a new instance.
 */
using System;

using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenBookmark;

public class BookmarkItem
{
    public Guid Id { get; init; }
    public string? Name { get; init; }
    public string? XmlContent { get; init; }
}

internal static class BookmarkItemMapperExtensions
{
    public static BookmarkItem MapToEntity(this PageDto dto)
        => new BookmarkItem
        {
            Id = dto.Id,
            Name = dto.Name,
            XmlContent = dto.XmlContent,
        };
}
