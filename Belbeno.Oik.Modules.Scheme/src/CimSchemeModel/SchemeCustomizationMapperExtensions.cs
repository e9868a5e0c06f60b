/*
 * Builds a SchemeCustomization from a SchemeCustomizationDto by copying its four fields one to
 * one; a null Value passes through unchanged.
 */
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

internal static class SchemeCustomizationMapperExtensions
{
    /// <summary>
    /// Called on a null dto, the first member access throws NullReferenceException.
    /// </summary>
    public static SchemeCustomization MapToEntity(this SchemeCustomizationDto dto) => new()
    {
        CustomizationId = dto.CustomizationId,
        Value = dto.Value,
        VoltageLevel = dto.VoltageLevel,
        Color = dto.Color
    };
}
