/*
 * Placards panel for one element and its Tob, tied to a scheme by SetOwner. Both setters return
 * the interface.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacards :
        IDocument
    {
        ISchemePlacards SetOwner(ISchemeDocument owner);
        ISchemePlacards SetInput(Element element, Tob tob);
    }
}
