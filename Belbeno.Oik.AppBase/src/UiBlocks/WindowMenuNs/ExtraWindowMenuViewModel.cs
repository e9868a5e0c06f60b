/*
 * Menu model tied to the workspace holder given at construction: it takes that holder's workspace,
 * listens to its modal screen visibility and adds back and forward items.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.WindowMenuNs;

internal class ExtraWindowMenuViewModel : WindowMenuViewModel
{
    public ExtraWindowMenuViewModel(IWorkspaceHolder workspaceHolder)
    {
        CurrentWorkspaceHolder = workspaceHolder;
        CurrentWorkspace = CurrentWorkspaceHolder.Workspace;
        CurrentWorkspace?.ModalScreen?.VisibleChangedEvent.AddHandler(OnModalScreenVisibleChanged);

        AddGoBackwardItem();
        AddGoForwardItem();
        UpdateMenuButton();
    }
}
