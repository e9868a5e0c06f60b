/*
 * Finds the extra window for a workspace; a null result is allowed.
 */
namespace AppBaseNs.Interfaces
{
    internal interface IConductorOfWindows
    {
        IExtraWindowController? FindWindow(IWorkspaceHolderInternal workspace);
    }
}
