/*
 * Declares the public CIM browser document, which is shown for a container, equipment and tree-3
 * node. It also declares an internal extension that exposes the data context and handlers for
 * selection changes in three trees and for on-demand loading in tree 3.
 */
using System;
using System.Threading.Tasks;

using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Cim.Data;
using Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3;

namespace Belbeno.Oik.Modules.Cim.Interfaces ;

public interface ICimBrowser : IDocument {
   Task Show( Guid containerId, Guid equipmentId, Guid tree3SelectNodeId, Guid tree3RootId );
}
internal interface ICimBrowserInternal : ICimBrowser {
  DataContext CimDataContext { get; }
  Task Tree1_OnSelectionChanged();
  Task Tree2_OnSelectionChanged();
  Task Tree3_OnSelectionChanged();
  Task Tree3_OnLoadOnDemand( Node node );
}
