/*
 * Search panel tied to a scheme by SetOwner, holding the case and whole-word options.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeSearchDocument : IDocument
    {
        ISchemeSearchDocument SetOwner(ISchemeDocument owner);
        bool IsSearchCaseSensitive { get; set; }
        bool IsSearchWholeWord { get; set; }
    }
}
