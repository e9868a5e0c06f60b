/*
 * Tree editor contract with an owner setter and an UpdateTree call.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface IScheme61850TreeEditorDocument : IDocument
    {
        void SetOwner(ISchemeDocument owner);

        void UpdateTree();
    }
}
