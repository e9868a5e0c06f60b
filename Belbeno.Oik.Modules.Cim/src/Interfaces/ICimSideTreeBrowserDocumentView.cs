/*
 * View contract for the side tree browser: show a search hit given as a list of tree nodes, or
 * clear the highlight.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Interfaces
{
    public interface ICimSideTreeBrowserDocumentView
    {
        void ShowSearchMatch(global::System.Collections.Generic.List<global::AppBaseNs.DataPresentation.CimTreeNode> path);
        void ClearSearchHighlight();
    }

}
