/*
 * Contract for a menu document that is linked to a scheme document and filled for either edit or
 * normal mode.
 */
using AppBaseNs.Interfaces;


namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeMenuDocument : IDocument
    {
        void SetSchemeDocument(ISchemeDocument document);
        void PopulateForEditOrNormalMode(bool isEditMode);
    }
}
