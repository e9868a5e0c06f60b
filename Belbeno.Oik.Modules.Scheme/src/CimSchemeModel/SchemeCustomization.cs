/*
 * Customization entry whose properties must all be set at creation and cannot change afterwards;
 * only Value may hold null.
 */
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

public class SchemeCustomization
{
    public required SchemeCustomizationId CustomizationId { get; init; }
    public required string? Value { get; init; }
    public required string VoltageLevel { get; init; }
    public required string Color { get; init; }
}
