/*
 * Loads a Guid-keyed SVG document's content through DocumentHelper, parses it with Svg.Skia and
 * keeps the resulting SKSvg as the only source of drawing, size and fit. Painting draws that
 * picture through a pan offset (_x, _y) and a zoom (_scale), all in device-independent units so
 * they match mouse positions. The wheel and drag handlers change only these three fields and
 * invalidate the canvas. Fitting to the window is deferred through _isFitRequired to the next
 * paint, because only the paint handler knows the canvas size. A new picture replaces the old one
 * only after it has loaded successfully.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SvgModel;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using Svg.Skia;
using DocumentType = AppBaseNs.DataServices.DocumentType;

namespace Belbeno.Oik.Modules.Scheme.Documents.Svg
{
    /// <summary>
    /// SVG document: loads the document's SVG content from the database and draws it on the view's
    /// canvas, fitted to the window; the wheel zooms about the cursor within the SVG scale limits of
    /// the application settings, and dragging with the left button pans.
    /// </summary>
    [Export(typeof(ISvgDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [RegularDocument(FactoryId = FactoryIds.Svg, DocumentType = typeof(ISvgDocument), FactoryName = "SVG", IconKey = "|TabSvg")]
    public sealed class SvgDocumentViewModel : Document, ISvgDocument
    {
        /// <summary>
        /// Each wheel notch up multiplies the zoom by this factor and each notch down divides by
        /// it, e.g. 1 → 1.2 → 1.44.
        /// </summary>
        private const float ScaleStep = 1.2f;

        private readonly IInfrastructure _infr;
        /// <summary>
        /// Set only in OnViewLoaded and stays null until then, or if the view does not implement
        /// the interface, hence the null-conditional calls.
        /// </summary>
        private ISchemeSvgDocumentView _view;

        /// <summary>
        /// Owned here: it is disposed when a new picture replaces it and in
        /// ReleaseManagedResources.
        /// </summary>
        private SKSvg _svg;
        /// <summary>
        /// Device point = pixelRatio * (_x + _scale * picture point), so _x and _y are the picture
        /// origin's offset in device-independent units.
        /// </summary>
        private float _x;
        private float _y;
        private float _scale = 1f;
        /// <summary>
        /// Raised on a new load or a dialog resize and cleared by the paint that performs the fit.
        /// </summary>
        private bool _isFitRequired;

        /// <summary>
        /// True only while the canvas holds mouse capture from a left-button press.
        /// </summary>
        private bool _isDragged;
        private Point _dragPoint;

        [ImportingConstructor]
        public SvgDocumentViewModel(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = "SVG";
        }

        public Guid DocumentId { get; private set; }

        public string DocumentName { get; private set; }

        public int? DocGroupId { get; private set; }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as ISchemeSvgDocumentView;
            _view?.SetIgnorePixelScaling(_infr.IsCanvasIgnorePixelScaling);
        }

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // Rejects both a null key and a key that is not a Guid; returning false refuses the
            // id.
            if (newId is not { Type: VarKeyType.Guid })
            {
                ShowToastError("Ошибка: некорректный идентификатор документа");
                return false;
            }

            // Declared outside the try so that the catch can dispose a half-loaded instance.
            SKSvg svg = null;
            try
            {
                var dto = await DocumentHelper.Create(DocumentType.Svg).GetDto<DocumentSvgDto>(newId.GuidValue);
                svg = new SKSvg();
                // Inserting at index 0 puts this provider ahead of the ones already in the list.
                svg.Settings.TypefaceProviders.Insert(0, new SvgTypefaceProvider());
                // A null Content becomes an empty stream rather than a null argument; unloadable
                // data then ends in the catch, through an exception or the null-picture check
                // below.
                using (var stream = new MemoryStream(dto.Content ?? Array.Empty<byte>()))
                {
                    svg.Load(stream);
                }
                // Load can finish without throwing yet produce no picture, so that case is turned
                // into a failure here.
                if (svg.Picture == null)
                    throw new Exception("Ошибка загрузки SVG");

                DocumentId = newId.GuidValue;
                DocumentName = dto.Name;
                DocGroupId = dto.GroupId;
                DisplayName = dto.Name;
            }
            catch (Exception exc)
            {
                svg?.Dispose();
                ShowToastError(exc.Message);
                return false;
            }

            // The old picture is disposed only now, so a failed load leaves the previous picture
            // on screen.
            _svg?.Dispose();
            _svg = svg;
            _isFitRequired = true;
            _view?.InvalidateCanvas();
            ContentLoadedEvent.RaiseOnUIThread();
            return true;
        }

        public void CanvasMainPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);
            var picture = _svg?.Picture;
            if (picture == null)
                return;

            // The mouse works in device-independent units; the surface may be in device pixels.
            var width = _view?.GetCanvasWidth() ?? 0f;
            // Example: a 1500-pixel surface on a 1000-unit canvas gives 1.5; without a view or
            // width the ratio stays 1.
            var pixelRatio = width > 0 ? e.Info.Width / width : 1f;
            if (_isFitRequired)
            {
                _isFitRequired = false;
                // The fit works in device-independent units: 1500 / 1.5 = 1000.
                FitToWindow(e.Info.Width / pixelRatio, e.Info.Height / pixelRatio);
            }

            // Pixel ratio outermost, then pan, then zoom, so the pan stays in mouse units and the
            // zoom is applied about the picture origin.
            canvas.Scale(pixelRatio);
            canvas.Translate(_x, _y);
            canvas.Scale(_scale);
            canvas.DrawPicture(picture);
        }

        public void CanvasMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_svg?.Picture == null)
                return;
            var settings = _infr.DataContext.GetAppSettings();
            var scale = NormalizeScale(_scale * (e.Delta > 0 ? ScaleStep : 1 / ScaleStep), settings.SvgMinScale, settings.SvgMaxScale);
            // The point under the cursor stays where it is.
            var position = e.GetPosition((IInputElement)sender);
            // Keeps the picture point under the cursor fixed. Example: cursor at 100, _x 0, zoom 1
            // → 1.2 gives _x = 100 − 100 * 1.2 = −20, and picture point 100 maps to −20 + 120 =
            // 100.
            _x = (float)position.X - ((float)position.X - _x) * scale / _scale;
            _y = (float)position.Y - ((float)position.Y - _y) * scale / _scale;
            _scale = scale;
            _view?.InvalidateCanvas();
            // Marks the wheel event handled so that it stops routing further.
            e.Handled = true;
        }

        public void CanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (IInputElement)sender;
            _dragPoint = e.GetPosition(element);
            // If capture fails, _isDragged stays false and moves are ignored.
            _isDragged = element.CaptureMouse();
        }

        public void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragged)
                return;
            var position = e.GetPosition((IInputElement)sender);
            _x += (float)(position.X - _dragPoint.X);
            _y += (float)(position.Y - _dragPoint.Y);
            // Moving the reference point means each move adds only the increment since the
            // previous move.
            _dragPoint = position;
            _view?.InvalidateCanvas();
        }

        public void CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores a release that has no captured press before it.
            if (!_isDragged)
                return;
            _isDragged = false;
            ((IInputElement)sender).ReleaseMouseCapture();
        }

        /// <summary>
        /// Scales the picture to the canvas within the SVG scale limits and centres it on the axes
        /// where it is smaller than the canvas.
        /// </summary>
        private void FitToWindow(float canvasWidth, float canvasHeight)
        {
            var rect = _svg.Picture.CullRect;
            var settings = _infr.DataContext.GetAppSettings();
            // The smaller ratio makes the whole picture fit. Example: canvas 1000×500 and picture
            // 200×200 give min(5, 2.5) = 2.5 before clamping; an empty rect keeps scale 1.
            var scale = rect.Width > 0 && rect.Height > 0
                ? Math.Min(canvasWidth / rect.Width, canvasHeight / rect.Height)
                : 1f;
            _scale = NormalizeScale(scale, settings.SvgMinScale, settings.SvgMaxScale);
            // A picture narrower than the canvas is centred (1000 − 500) / 2 = 250; a wider one
            // starts at 0. Subtracting Left * _scale moves the cull rect's own origin there.
            _x = Math.Max(0f, (canvasWidth - rect.Width * _scale) / 2) - rect.Left * _scale;
            _y = Math.Max(0f, (canvasHeight - rect.Height * _scale) / 2) - rect.Top * _scale;
        }

        /// <summary>
        /// The settings do not tie the maximum to the minimum, so the maximum is checked first.
        /// </summary>
        private static float NormalizeScale(float scale, float minScale, float maxScale)
        {
            // Example with min 5 and max 2: 3 returns 2, while 1 returns 5.
            if (scale > maxScale)
                return maxScale;
            if (scale < minScale)
                return minScale;
            return scale;
        }

        public override void ApplyNormalDialogSize()
        {
            var picture = _svg?.Picture;
            if (picture == null)
            {
                SetDefaultOverviewSize();
                return;
            }
            // A picture smaller than the default overview shrinks the dialog to its size.
            Width = Math.Min(picture.CullRect.Width, CoreVars.OverviewDefaultWidth);
            // A larger picture is capped at the default overview size, and its fit then scales it
            // down.
            Height = Math.Min(picture.CullRect.Height, CoreVars.OverviewDefaultHeight);
        }

        /// <summary>
        /// The picture is fitted again to the resized dialog.
        /// </summary>
        public override void AfterApplyNormalDialogSize()
        {
            // The canvas size is known only at paint, so the fit is requested here and performed
            // on the next paint.
            _isFitRequired = true;
            _view?.InvalidateCanvas();
        }

        protected override void ReleaseManagedResources()
        {
            _svg?.Dispose();
            // Cleared so that paint, the wheel and the dialog sizing treat the document as having
            // no picture.
            _svg = null;
            base.ReleaseManagedResources();
        }

        protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new SvgDocumentTools(this);
    }
}
