using System.Windows.Controls;
using AppBaseNs.ShellServices;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.Windows;

namespace AppBaseNs.Interfaces;

/// <summary>
/// Internal extension of IInfrastructure that carries the shell lifecycle hooks, so outside
/// assemblies see only the public contract.
/// </summary>
internal interface IInfrastructureInternal : IInfrastructure
{
    LockOverlayViewModel LockOverlay { get; }

    IGridBar CreateBar(Dock dock);

    /// <summary>
    /// The window, shell-created, loaded-begin, loaded-end and closing hooks mirror the startup and
    /// shutdown order of the main window and shell.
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
}
