/*
 * Dialog for permitting a ground, which exposes an address string along with the chosen scale and
 * position.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardPermitGround :
        IDocument
    {
        string TmAddrString { get; }
        PlacardScaleOption PlacardScaleSelected { get; }
        PlacardPositionOption PlacardPositionSelected { get; }
    }
}
