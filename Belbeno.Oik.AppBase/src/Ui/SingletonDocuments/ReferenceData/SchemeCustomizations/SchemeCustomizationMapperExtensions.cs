/*
 * Converts between the stored DTO and the editable entity. Null strings become empty strings. The
 * color travels as hex text: an unparsable stored color becomes Transparent, and saving writes it
 * in Format's form.
 */
using AppBaseNs.DataServices;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

public static class SchemeCustomizationMapperExtensions
{
    public static SchemeCustomization MapToEntity(this SchemeCustomizationDto dto)
    {
        return new SchemeCustomization
        {
            Id = dto.Id,
            Kind = dto.CustomizationId,
            Value = dto.Value ?? string.Empty,
            VoltageLevel = dto.VoltageLevel ?? string.Empty,
            Color = SchemeCustomizationColorUtil.Parse(dto.Color),
        };
    }

    public static SchemeCustomizationDto MapToDto(this SchemeCustomization customization)
    {
        // Id and Kind are copied unchanged. The color is written as Format text; Colors.Red, for
        // example, becomes "#FF0000".
        return new SchemeCustomizationDto
        {
            Id = customization.Id,
            CustomizationId = customization.Kind,
            Value = customization.Value ?? string.Empty,
            VoltageLevel = customization.VoltageLevel ?? string.Empty,
            Color = SchemeCustomizationColorUtil.Format(customization.Color),
        };
    }
}
