/*
 * Script editor document. SetOwner ties it to a scheme document, SetInput loads a CalcScript, and
 * HandleScriptChanged handles edits.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeScriptEditorDocument :
        IDocument
    {
        void SetOwner(ISchemeSvgCimDocument owner);
        void SetInput(CalcScript calcScript);
        void HandleScriptChanged();
    }
}
