/*
 * Dialog for adding a placard, which exposes the chosen type, scale, position, optional number and
 * comment. Its setup methods return the interface for chaining. UpdateTypesVisibility weighs the
 * scheme settings, whether the element is a switching device and whether a ground can be added.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardAdd :
        IDocument
    {
        PlacardTypeOption PlacardTypeSelected { get; }
        PlacardScaleOption PlacardScaleSelected { get; }
        PlacardPositionOption PlacardPositionSelected { get; }
        int? PlacardIndex { get; }
        string PlacardComment { get; }

        ISchemePlacardAdd SetDefaultPlacardType(PlacardType defaultPlacardType);
        ISchemePlacardAdd SetIsPermittedGround(PlacardType groundType, PlacardPosition position, float scale);
        ISchemePlacardAdd UpdateTypesVisibility(SchemeSettings schemeSettings, bool isSwitchingDevice, bool canGroundBeAdded);
    }
}
