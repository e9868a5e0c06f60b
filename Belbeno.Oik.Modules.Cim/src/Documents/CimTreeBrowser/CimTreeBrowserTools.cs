/*
 * Pairs the browser view model with the CimTreeBrowserToolsView panel through the generic
 * CustomTools base, adding no behavior of its own.
 */
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Cim.Documents.CimTreeBrowser
{
    #region ...CimTreeBrowserTools...
    internal sealed class CimTreeBrowserTools : CustomTools<CimTreeBrowserDocumentViewModel, CimTreeBrowserToolsView>
    {
        internal CimTreeBrowserTools(CimTreeBrowserDocumentViewModel owner) : base(owner)
        {
        }
    }
    #endregion
}
