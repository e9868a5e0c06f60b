using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiServices
{
    /// <summary>Attached settings and canvas placement of WPF elements.</summary>
    public static class WpfHelper
    {
        /// <summary>The id under which a grid keeps its settings in isolated storage (set in XAML).</summary>
        public static readonly DependencyProperty FileIdProperty =
            DependencyProperty.RegisterAttached("FileId", typeof(string), typeof(WpfHelper));

        public static string GetFileId(DependencyObject element) => (string)element.GetValue(FileIdProperty);

        public static void SetFileId(DependencyObject element, string value) => element.SetValue(FileIdProperty, value);

        /// <summary>
        /// The corner an element on a canvas is anchored to, and its offsets from that corner: left
        /// unless only Right is set, top unless only Bottom is set.
        /// </summary>
        public static void GetCanvasOffset(UIElement element, out Corner corner, out double offsetX, out double offsetY)
        {
            var left = Canvas.GetLeft(element);
            var right = Canvas.GetRight(element);
            var top = Canvas.GetTop(element);
            var bottom = Canvas.GetBottom(element);
            var isLeft = !double.IsNaN(left) || double.IsNaN(right);
            var isTop = !double.IsNaN(top) || double.IsNaN(bottom);
            offsetX = isLeft ? left : right;
            offsetY = isTop ? top : bottom;
            corner = isLeft
                ? (isTop ? Corner.TopLeft : Corner.BottomLeft)
                : (isTop ? Corner.TopRight : Corner.BottomRight);
        }
    }
}
