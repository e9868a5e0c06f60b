// Stand-in for SkiaSharp.Views.WPF (SKElement) and SkiaSharp.Views.Desktop (SKPaintSurfaceEventArgs):
// a WPF element that, on each render, lets PaintSurface draw into a SkiaSharp surface laid over a
// WriteableBitmap and shows that bitmap.
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;
using SkiaSharp.Views.Desktop;


namespace SkiaSharp.Views.Desktop
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }
}

namespace SkiaSharp.Views.WPF
{
    /// <summary>
    /// Unlike SkiaSharp's SKElement, this stub has no CanvasSize property; the surface size is
    /// known only from the Info passed to PaintSurface.
    /// </summary>
    [DefaultEvent("PaintSurface")]
    [DefaultProperty("Name")]
    public class SKElement : FrameworkElement
    {
        WriteableBitmap _bitmap;
        bool _ignorePixelScaling;

        public SKElement() => RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);

        /// <summary>When set, the surface has the element's size in device-independent units rather than in pixels.</summary>
        public bool IgnorePixelScaling
        {
            get => _ignorePixelScaling;
            set
            {
                _ignorePixelScaling = value;
                InvalidateVisual();
            }
        }

        [Category("Appearance")]
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Visibility != Visibility.Visible || PresentationSource.FromVisual(this) == null)
                return;

            var dpi = VisualTreeHelper.GetDpi(this);
            var scaleX = _ignorePixelScaling ? 1.0 : dpi.DpiScaleX;
            var scaleY = _ignorePixelScaling ? 1.0 : dpi.DpiScaleY;
            var width = (int)Math.Ceiling(ActualWidth * scaleX);
            var height = (int)Math.Ceiling(ActualHeight * scaleY);
            if (width <= 0 || height <= 0)
                return;

            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _bitmap = new WriteableBitmap(width, height, 96 * scaleX, 96 * scaleY, PixelFormats.Pbgra32, null);

            _bitmap.Lock();
            using (var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            _bitmap.Unlock();

            drawingContext.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }
    }
}
