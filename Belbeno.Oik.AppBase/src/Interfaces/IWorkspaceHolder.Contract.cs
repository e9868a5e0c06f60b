using System.Windows;
using System.Windows.Input;
using Belbeno.Oik.Utils.Services;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// A tab, an extra window or the split panel of the shell holding one workspace. Activate,
    /// Deactivate, TryClose and CanClose are the synchronous forms the shell calls (as SpecialTab
    /// implements them).
    /// </summary>
    public interface IWorkspaceHolder : IScreen, IChild
    {
        bool IsSpecialTab { get; }
        IWorkspace Workspace { get; set; }
        WorkspaceOwnerType OwnerType { get; }
        bool IsWorkspaceLocked { get; }
        bool IsContentLocked { get; }
        bool IsBedLocked { get; }
        bool IsSelected { get; set; }
        bool IsSingleton { get; }
        string SingletonItemId { get; }
        bool InGentleRemovingFromParent { get; set; }
        ICommand UiCloseCommand { get; }
        WindowStartupLocation WindowStartupLocation { get; set; }
        EventHandlerCollection<IWorkspace, object> WorkspaceChangedEvent { get; }
        EventHandlerCollection<WorkspaceOwnerType> OwnerChangedEvent { get; }
        /// <summary>The tab header's look, set by the shell view when the tabs get narrow.</summary>
        double TabMaxWidth { get; set; }
        bool IsIcon { get; set; }
        bool IsCloseButton { get; set; }

        void Activate();
        void Deactivate(bool close);
        void TryClose(bool? dialogResult = null);
        void CanClose(Action<bool> callback);
        bool IsLoose();
        WorkspaceOwnerType CoerceOwnerType();
        IExtraWindowController TryGetWorkspaceWindow();
        void ActivateWorkspace(IWorkspace workspace);
        void CheckForActivateIn(WorkspaceOwnerType newOwnerType);
        void ForceActivateContent();
        void TryCloseSingle();
        bool IsSystemDocument();
    }

    internal interface IWorkspaceHolderInternal : IWorkspaceHolder
    {
        new WorkspaceOwnerType OwnerType { get; set; }
        int TempIndex { get; set; }
    }
}
