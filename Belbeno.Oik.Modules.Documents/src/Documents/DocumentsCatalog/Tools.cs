/*
 * Pairs the documents catalog view model with its ToolsView through the CustomTools base class.
 */
using AppBaseNs.ShellServices;
#nullable enable
namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

internal sealed class Tools : CustomTools<DocumentsCatalogDocumentViewModel, ToolsView> {
  internal Tools(DocumentsCatalogDocumentViewModel owner)
    : base(owner) {
  }
}
