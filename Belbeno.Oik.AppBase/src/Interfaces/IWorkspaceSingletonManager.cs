using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    /// <summary>The tabs that stand once (ShellServices/WorkspaceSingletonManager): one holder per item id.</summary>
    public interface IWorkspaceSingletonManager
    {
        void AddItem(string itemId, IDocFactory docFactory, WorkspaceHolderLockSeverity lockSeverity = WorkspaceHolderLockSeverity.Overlays);
        void AddItemForSplit(string itemId, IDocFactory docFactory, Sides side, double bandWidth, WorkspaceHolderLockSeverity lockSeverity = WorkspaceHolderLockSeverity.Overlays);
        void RemoveItem(string itemId);
        void ShowItem(string itemId, WorkspacePreferences workspacePreferences = null);
        IWorkspaceSingleton FindItem(string itemId);
    }

    public interface IWorkspaceSingleton
    {
        string ItemId { get; }
        IDocFactory DocFactory { get; }
        void Show(WorkspacePreferences workspacePreferences = null);
        void Close();
        IDocument GetDocument();
    }

    /// <summary>The window service the infrastructure exports to the modules (ServicesPackRegistrators).</summary>
    public interface IWindowService
    {
    }
}
