/*
 * Mutable description of a placard type: identifier, name, action, icon bytes and visibility flag.
 */
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

public class SchemePlacardType
{
    public int Id { get; set; }
    public string Name { get; set; }
    public PlacardAction Action { get; set; }
    public byte[] Icon { get; set; }
    public bool IsVisible { get; set; }
}
