/*
 * Main window contract exposing geometry, state, title and icon as settable properties, plus the
 * hosted shell, full-screen toggles, a modal overlay and title bar control.
 */
using System.Windows;
using System.Windows.Media;

namespace AppBaseNs.Interfaces;

public interface IMainWindow
{
    Boolean IsFullScreen         { get; set; }
    Boolean IsFullVirtualScreen  { get; set; }

    //------------------------------------------------
    WindowState WindowState { get; set; }

    Double Width
    {
        get;
        set;
    }

    Double Height
    {
        get;
        set;
    }

    Double Top
    {
        get;
        set;
    }

    Double Left
    {
        get;
        set;
    }

    //------------------------------------------------
    String Title { get; set; }
    ImageSource Icon { get; set; }

    //------------------------------------------------
    IShell Shell { get; }

    //------------------------------------------------
    void DoStep1();
    /// <summary>
    /// DoStep1 and DoStep2 mirror the same pair declared on IMainWindowView.
    /// </summary>
    void DoStep2();

    void ShowModalOverlay();
    void HideModalOverlay();

    void InitializeTitleBar();
    void SuspendTitleBar();

    void ToggleFullScreen();
    void ToggleFullVirtualScreen();
    /// <summary>
    /// Also declared on IInfrastructureInternal with the same MainWindowSettings parameter.
    /// </summary>
    void ReConfigureMainWindow (MainWindowSettings settings);
}
