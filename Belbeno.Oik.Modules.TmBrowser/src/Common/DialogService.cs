using System.Windows;

namespace Belbeno.Oik.Modules.TmBrowser.Common;

/// <summary>
/// Attached settings of an in-view dialog panel. Opacity is the panel's opacity while shown.
/// </summary>
public static class DialogService
{
    public static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterAttached(
        "Opacity", typeof(double), typeof(DialogService),
        new PropertyMetadata(1.0, (d, e) => { if (d is UIElement element) element.Opacity = (double)e.NewValue; }));

    public static double GetOpacity(DependencyObject d) => (double)d.GetValue(OpacityProperty);

    public static void SetOpacity(DependencyObject d, double value) => d.SetValue(OpacityProperty, value);
}
