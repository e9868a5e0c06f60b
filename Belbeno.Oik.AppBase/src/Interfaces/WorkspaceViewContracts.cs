namespace AppBaseNs.Interfaces
{
    /// <summary>The view of a tiles workspace, told when its model is loaded.</summary>
    public interface ITilesWorkspaceView
    {
        void OnModelLoaded(ITilesWorkspace viewModel);
        void ReplaceContextResources(System.Windows.ResourceDictionary dict);
    }

    /// <summary>The view of a workspace holder.</summary>
    public interface IWorkspaceHolderView
    {
        void OnModelLoaded(IWorkspaceHolder viewModel);
        bool IsLoaded { get; }
    }

    /// <summary>Owns the tile container of a tiles workspace.</summary>
    public interface ITileContainerOwner
    {
    }

    /// <summary>The bar above a canvas workspace (ShellServices/WorkspaceBar).</summary>
    public interface IWorkspaceBar
    {
    }

    internal interface ITilesWorkspaceInternal : ITilesWorkspace
    {
    }

    internal interface ICanvasWorkspaceInternal : ICanvasWorkspace
    {
    }

    internal interface ILightDocumentInternal : ILightDocument
    {
    }
}
