// Stand-in for Tin.Core.Controls' MetroIcon: an icon of a named kind. Without the icon set's
// drawings it shows the kind's initial in the foreground colour, framed, at the icon's size.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tin.Core.Controls
{
    public enum MetroIconKind
    {
        None,
        DeleteOutline,
        EditNotificationOutline,
        FilePacksOutline,
        UiPageDataEdit,
    }

    public class MetroIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(MetroIconKind), typeof(MetroIcon),
            new FrameworkPropertyMetadata(MetroIconKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        static MetroIcon()
        {
            ForegroundProperty.OverrideMetadata(typeof(MetroIcon), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        }

        public MetroIconKind Kind
        {
            get => (MetroIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = new Size(ActualWidth, ActualHeight);
            if (Kind == MetroIconKind.None || size.Width <= 0 || size.Height <= 0) return;

            var pen = new Pen(Foreground, 1);
            drawingContext.DrawRoundedRectangle(null, pen, new Rect(new Point(0.5, 0.5), new Size(size.Width - 1, size.Height - 1)), 2, 2);

            var text = new FormattedText(Kind.ToString().Substring(0, 1), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size.Height * 0.7, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(text, new Point((size.Width - text.Width) / 2, (size.Height - text.Height) / 2));
        }
    }
}
