/*
 * Placards document contract that takes a scheme document owner, then an Element and a Tob in one
 * SetInput call; both return the interface.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardsDocument : IDocument
    {
        ISchemePlacardsDocument SetOwner(ISchemeDocument owner);

        ISchemePlacardsDocument SetInput(Element element, Tob tob);
    }
}
