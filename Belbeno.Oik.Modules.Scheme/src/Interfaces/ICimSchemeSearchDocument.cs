/*
 * Search panel tied to a CIM scheme by SetOwner, holding the case and whole-word options.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ICimSchemeSearchDocument : IDocument
    {
        ICimSchemeSearchDocument SetOwner(ICimSchemeDocument owner);
        bool IsSearchCaseSensitive { get; set; }
        bool IsSearchWholeWord { get; set; }
    }
}
