/*
 * Tool panel for an overview dialog that also carries the tools the target document exports for
 * overview use.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.Dialogs.Overview;

internal sealed class Tools : CustomTools<DocumentOverview, ToolsView>
{
    /// <summary>
    /// Инструменты целевого документа
    /// </summary>
    public ICustomTools TargetDocumentTools { get; }

    /// <summary>
    /// DocumentOverview creates these tools only while TargetDocument is set, and this dereference
    /// depends on that.
    /// </summary>
    internal Tools(DocumentOverview owner) : base(owner) => TargetDocumentTools = owner.TargetDocument.TryGetToolsForExportToOverview();
}
