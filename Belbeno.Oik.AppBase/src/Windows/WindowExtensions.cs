/*
 * Extension helpers that return a window's on-screen rectangle, for WPF windows and for
 * RadWindows, plus the point subtraction used to build alert offsets. The Window overload converts
 * its top-left corner from device pixels to device-independent units. The RadWindow overload
 * returns the PointToScreen coordinates unchanged.
 */
using System.Drawing;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace AppBaseNs.Windows;

public static class WindowExtensions
{
    public static Rect GetWindowRectangle(this Window window)
    {
        var topLeftPoint = window.PointToScreen(new Point(0, 0));

        var dpi = VisualTreeHelper.GetDpi(window);

        var width = window.ActualWidth;
        var height = window.ActualHeight;

        if (window.WindowState == WindowState.Maximized)
        {
            // Корректировка для максимального размера окна
            width -= 16.0;
            height -= 16.0;
        }

        // PointToScreen yields device pixels, while ActualWidth and ActualHeight are already
        // device-independent. At 150% scaling, (300,150) becomes (200,100).
        return new Rect(topLeftPoint.X / dpi.DpiScaleX, topLeftPoint.Y / dpi.DpiScaleY, width, height);
    }

    public static Rect GetWindowRectangle(this RadWindow window)
    {
        var topLeftPoint = window.PointToScreen(new Point(0, 0));

        // There is no DPI division here, so the position stays in whatever units PointToScreen
        // returned.
        return new Rect(topLeftPoint.X, topLeftPoint.Y, window.ActualWidth, window.ActualHeight);
    }

    /// <summary>The point shifted back by other's coordinates (x1 - x2, y1 - y2).</summary>
    public static Point Subtract(this Point point, Point other) => new Point(point.X - other.X, point.Y - other.Y);
}
