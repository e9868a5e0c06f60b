/*
 * View contract for the main tree browser, with the same two search-highlight members as the side
 * browser view.
 */
using System.Windows.Controls;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Interfaces
{
    public interface ICimTreeBrowserDocumentView
    {
        void ShowSearchMatch(global::System.Collections.Generic.List<global::AppBaseNs.DataPresentation.CimTreeNode> path);
        void ClearSearchHighlight();
    }

}
