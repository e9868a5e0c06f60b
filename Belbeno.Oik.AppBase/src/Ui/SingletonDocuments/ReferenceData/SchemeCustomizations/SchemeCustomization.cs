/*
 * Editable in-memory form of one color customization. Value and VoltageLevel start empty, and
 * Color starts as Transparent.
 */
using AppBaseNs.DataServices;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

public sealed class SchemeCustomization
{
    public int Id { get; set; }
    public SchemeCustomizationId Kind { get; set; }
    public string Value { get; set; } = string.Empty;
    public string VoltageLevel { get; set; } = string.Empty;
    public System.Windows.Media.Color Color { get; set; } = System.Windows.Media.Colors.Transparent;
}
