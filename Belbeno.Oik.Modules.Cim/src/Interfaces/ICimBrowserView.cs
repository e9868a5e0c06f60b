/*
 * View callbacks for the CIM browser: told when the model is loaded, and asked to scroll a path
 * into view in each tree.
 */
using Belbeno.Oik.Modules.Cim.Documents.CimBrowser;

namespace Belbeno.Oik.Modules.Cim.Interfaces ;

internal interface ICimBrowserView {
  void OnModelLoaded(ICimBrowserInternal viewModel);
  void Tree1_BringPathIntoView(string nodePath);
  void Tree2_BringPathIntoView(string nodePath);
  void Tree3_BringPathIntoView(string nodePath);
}
