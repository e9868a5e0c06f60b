/*
 * Ties the CIM scheme document view model to its tools view by deriving from CustomTools; the
 * constructor only passes the owner to the base class.
 */
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    internal sealed class CimSchemeTools :
        CustomTools<CimSchemeDocumentViewModel, CimSchemeToolsView>
    {
        internal CimSchemeTools(CimSchemeDocumentViewModel owner)
            : base(owner)
        {
        }
    }
}
