/*
 * Side panel manager for the shell whose targets follow the current tab. The workspace holder and
 * workspace come straight from Shell, and the target document is the bed of that workspace when it
 * is a canvas workspace.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.SidePanels;

/// <summary>
/// Инфраструктурный класс-менеджер выдвигающихся панелей
/// </summary>
public class ShellSidePanelManager : SidePanelManager
{
    public ShellSidePanelManager(IInfrastructure infr) : base(infr)
    {

    }

    public override void Initialize()
    {
        base.Initialize();
    }

    #region Переопределения инфраструктурной основы

    internal override IWorkspaceHolder GetTargetWorkspaceHolder()
    {
        return Shell.CurrentTabWorkspaceHolder;
    }

    internal override IWorkspace GetTargetWorkspace()
    {
        return Shell.CurrentTabWorkspace;
    }

    internal override IDocumentBase GetTargetDocument()
    {
        // Null when the current tab's workspace is not an ICanvasWorkspace.
        return (GetTargetWorkspace() as ICanvasWorkspace)?.Bed;
    }

    #endregion Переопределения инфраструктурной основы
}
