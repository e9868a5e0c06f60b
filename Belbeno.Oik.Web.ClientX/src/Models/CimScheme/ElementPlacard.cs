using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>A placard on a CIM scheme element, drawn as on the mnemonic scheme.</summary>
public class ElementPlacard : ElementPlacard<Element>
{
    public static ElementPlacard Create(Element element, TmPlacard placard) => New<ElementPlacard>(element, placard);

    public static ElementPlacard CreatePermittedGround(Element element, TmPlacardType type,
        TmPlacardPosition position, float scale) => NewPermittedGround<ElementPlacard>(element, type, position, scale);
}
