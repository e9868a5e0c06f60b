/*
 * Screen helpers: the primary display's work area, the process's main window handle, and the main
 * window's horizontal DPI scale, which defaults to 1 when there is no main window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace AppBaseNs.Windows;

public static class WindowUtil
{
    public static Rect GetPrimaryScreenRect()
    {
        return SystemParameters.WorkArea;
    }

    public static IntPtr GetMainWindowHandle()
    {
        return System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
    }

    public static float GetSystemZoomFactor()
    {
        var mainWindow = Application.Current.MainWindow;
        if (mainWindow == null)
        {
            return 1f;
        }

        // At 144 DPI the scale is 1.5.
        return (float)VisualTreeHelper.GetDpi(mainWindow).DpiScaleX;
    }
}
