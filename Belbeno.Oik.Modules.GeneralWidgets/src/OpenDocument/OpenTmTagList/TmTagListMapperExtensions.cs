/*
 * Copies a database DTO's Id and Name into a new TmTagList, used when the widget accepts a list
 * key.
 */
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTagList;

internal static class TmTagListMapperExtensions
{
    public static TmTagList MapToEntity(this TmTagListDto dto) => new()
    {
        Id = dto.Id,
        Name = dto.Name,
    };
}
