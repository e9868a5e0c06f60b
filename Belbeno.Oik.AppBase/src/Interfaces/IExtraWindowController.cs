/*
 * Controls an extra window owned by a workspace holder. It covers showing, two-phase showing with
 * workspace preferences, guarded or unguarded closing, the title and icon, and moving to the main
 * window.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using AppBaseNs.UiBlocks.ExtraWindows;

namespace AppBaseNs.Interfaces
{
    public interface IExtraWindowController
    {
        IWorkspaceHolder Owner { get; }

        IExtraWindow Window { get; }

        void Show(bool asIs = false);

        void TwoPhaseShow(WorkspacePreferences settings);

        void Close(bool useCloseGuard);

        Task<bool> CloseAsync(bool useCloseGuard);

        string GetWindowTitle();

        ImageSource GetWindowIcon();

        Task ToMainWindowAsync();

        event EventHandler WindowActivated;
    }
}
