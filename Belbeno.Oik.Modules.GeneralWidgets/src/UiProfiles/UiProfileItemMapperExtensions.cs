/*
 * Copies the three fields of a UiProfileDto read from the database into a new UiProfileItem, one
 * to one.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.UiProfiles;

internal static class UiProfileItemMapperExtensions
{
	public static UiProfileItem MapToEntity(this UiProfileDto dto)
	{
		var entity = new UiProfileItem
		{
			Id = dto.Id,
			Name = dto.Name,
			Xml1 = dto.Xml1
		};

		return entity;
	}
}
