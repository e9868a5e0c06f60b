using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppBaseNs.Ui.Widgets;

/// <summary>
/// What widget tiles do with the mouse unless a widget says otherwise.
/// </summary>
public static class WidgetsLogicDefaults
{
    /// <summary>
    /// The click behaviour of a tile that opens its target on a single click (the button's release).
    /// </summary>
    public static readonly RoutedEvent AlwaysAllowClick = UIElement.MouseLeftButtonUpEvent;

    /// <summary>
    /// A wheel turn over a tile scrolls the panel the tile stands in, so tiles do not stop the
    /// scrolling of their page.
    /// </summary>
    public static void ScrollContainer(DependencyObject element, MouseWheelEventArgs e, int delta)
    {
        for (var d = element; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
        {
            if (d is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - delta);
                e.Handled = true;
                return;
            }
        }
    }
}
