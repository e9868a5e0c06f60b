/*
 * Script log document tied to its scheme by SetOwner.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeScriptLogDocument :
        IDocument
    {
        void SetOwner(ISchemeSvgCimDocument owner);
    }
}
