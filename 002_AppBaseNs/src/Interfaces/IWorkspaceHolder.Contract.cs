using Belbeno.Oik.Utils.Services;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// A tab, an extra window or the split panel of the shell holding one workspace. Activate,
    /// Deactivate and TryClose are the synchronous forms the shell calls.
    /// </summary>
    public interface IWorkspaceHolder : IScreen, IChild
    {
        IWorkspace Workspace { get; set; }
        WorkspaceOwnerType OwnerType { get; }
        bool IsWorkspaceLocked { get; }
        bool IsContentLocked { get; }
        bool IsDesignItem { get; set; }
        bool IsSingleton { get; }
        string SingletonItemId { get; }
        int TempIndex { get; set; }
        bool InGentleRemovingFromParent { get; }
        EventHandlerCollection<IWorkspace, object> WorkspaceChangedEvent { get; }
        EventHandlerCollection<WorkspaceOwnerType> OwnerChangedEvent { get; }

        void Activate();
        void Deactivate(bool close);
        void TryClose(bool? dialogResult = null);
        void TryCloseSingle();
        void CoerceOwnerType();
        bool IsSystemDocument();
    }

    internal interface IWorkspaceHolderInternal : IWorkspaceHolder
    {
        void CanClose(Action<bool> callback);
    }
}
