/*
 * Internal extension of IInfrastructure that adds members for the main window, shell, workspaces,
 * panels, popups and document creation. The main window and shell are handed in through the On...
 * callbacks, and the main window is exposed back through MainWindow.
 */
using System.Windows.Controls;
using AppBaseNs.ShellServices;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.Windows;

namespace AppBaseNs.Interfaces;

internal interface IInfrastructureInternal : IInfrastructure
{
    LockOverlayViewModel LockOverlay { get; }

    IGridBar CreateBar(Dock dock);

    /// <summary>
    /// Each On... callback takes the object it concerns, except OnShellLoadedEnd and
    /// OnShellClosing, which take no arguments.
    /// </summary>
    void OnMainWindowCreated (IMainWindow window);
    void ReConfigureMainWindow (MainWindowSettings settings);
    void OnShellCreated      (IShell shell);
    void OnShellLoadedBegin  (IShell shell);
    void OnShellLoadedEnd    ();
    void OnShellClosing      ();
    WidgetExtensionBase CreateWidgetExtension (ILightDocument widget);

    void SaveUserDataAndCloseDocuments();

    CanvasWs CreateCanvasWorkspace ();
    TilesWs  CreateTilesWorkspace  ();

    IMainWindow MainWindow { get; }
    ISidePanelManager SidePanelManager { get; }
    IPopupManager PopupManager { get; }
    IWorkspaceSingletonManager WorkspaceSingletonManager { get; }
    IDocument CreateStartPage();
    void ShowDocumentForLiveEventMonitor(string monitorId = null, bool useSingleton = true, IWorkspaceHolder preferredHolder = null);
    /// <summary>
    /// Every optional argument defaults to null; the generic overloads require T to be a class
    /// implementing the returned interface.
    /// </summary>
    IOverlayDocument MakeOverlay(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null);
    ITileDocument MakeTileDocument(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null);
    T MakeOverlay<T>(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null) where T : class, IOverlayDocument;
    T MakeTileDocument<T>(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null) where T : class, ITileDocument;
    bool IsValidWindowPosition(WorkspacePreferences preferences);
    void CoerceWindowPosition(WorkspacePreferences preferences);
    /// <summary>
    /// Unlike the Make... overloads, this one has no defaults, so callers pass every argument,
    /// including both flags.
    /// </summary>
    IDocumentBase MakeDocumentForRole(DocumentRole role, VarKey factoryId, Type contractType, VarKey docId, object documentContext, bool waitContent, bool inLoading);
}
