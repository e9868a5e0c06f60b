/*
 * Editor contract that takes an owner scheme document and one Element through two void setters.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface IScheme61850LnEditorDocument : IDocument
    {
        void SetOwner(ISchemeDocument owner);

        void SetElement(Element element);
    }
}
