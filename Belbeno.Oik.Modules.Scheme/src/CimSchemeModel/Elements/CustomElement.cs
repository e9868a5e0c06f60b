/*
 * Draws a user-defined device whose outline comes from a library item. Paint builds a
 * DeviceStatus, and PaintGeometry fills and strokes the on or off path, scaled to the library
 * item's size inside a saved canvas state. Device marks are then added only when the status
 * reports telemetry. With no library item the element has zero size and draws nothing.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class CustomElement : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        /// <summary>
        /// The size comes from the library item and is 0 while no item is set.
        /// </summary>
        public override int Width => LibItem?.Width ?? 0;

        public override int Height => LibItem?.Height ?? 0;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        /// <summary>
        /// Значение состояния устройства по умолчанию
        /// </summary>
        public bool IsOnByDefault { get; set; }

        public CustomElementLibItem LibItem { get; set; }

        /// <summary>Цвет заливки</summary>
        public SKColor ColorFillOn { get; set; }

        /// <summary>Цвет заливки при выключенном состоянии устройства</summary>
        public SKColor ColorFillOff { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            if (LibItem == null)
                return;

            float halfWidth = Width / 2f;
            float halfHeight = Height / 2f;

            // The last argument is false here, while Chassis passes true.
            var deviceStatus = new DeviceStatus(
                Scene,
                MainTmStatus,
                Bindings,
                IsOnByDefault,
                false
            );

            PaintGeometry(canvas, deviceStatus);

            // Without telemetry only the geometry is drawn. With telemetry the marks sit at the
            // right edge, x halfWidth, at the bottom and the top.
            if (!deviceStatus.HasTelemetry)
                return;

            DrawDeviceMarks(
                canvas, deviceStatus,
                halfWidth, halfHeight, halfWidth, -halfHeight
            );
        }

        /// <summary>
        /// Рисует собственно, устройство системы
        /// </summary>
        private void PaintGeometry(
            SKCanvas canvas,
            DeviceStatus deviceStatus
        )
        {
            // The off state uses PathOff, and the on state prefers PathOn but falls back to
            // PathOff. So an item with only an off path looks the same in both states, apart from
            // the fill colour.
            var path = !deviceStatus.IsOn
                ? LibItem.PathOff
                : (LibItem.PathOn ?? LibItem.PathOff);

            if (path == null)
                return;

            var colorFill = deviceStatus.IsOn ? ColorFillOn : ColorFillOff;

            canvas.Save();

            // Moves the origin to the top-left corner of the element box, because the element is
            // centred on its origin.
            canvas.Translate(-Width / 2f, -Height / 2f);

            // The path bounds are stretched to the element box. For example, a path 20 wide drawn
            // at Width 40 gets scaleX 2. A path with zero width or height keeps scale 1, which
            // avoids a division by zero.
            var scaleX = path.Bounds.Width > 0 ? Width / path.Bounds.Width : 1.0f;
            var scaleY = path.Bounds.Height > 0 ? Height / path.Bounds.Height : 1.0f;

            canvas.Scale(scaleX, scaleY);

            // SKColor.Empty means no fill.
            if (colorFill != SKColor.Empty)
            {
                using var paintFill = new SKPaint();
            
                paintFill.Color = colorFill;
                paintFill.IsStroke = false;
            
                canvas.DrawPath(path, paintFill);
            }

            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            // The stroke is drawn under the same scale, so its width stretches with scaleX and
            // scaleY.
            UpdatePaintWeight(paint);

            canvas.DrawPath(path, paint);

            // Restore undoes the translate and scale, so the device marks drawn afterwards in
            // Paint use the element's own coordinates.
            canvas.Restore();
        }
    }
}
