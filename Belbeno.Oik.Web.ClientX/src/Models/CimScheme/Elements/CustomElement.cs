/*
 * Paints a library-defined element from an SVG path string held in LibItem, choosing the on or off
 * geometry and fill color from DeviceStatus. The path is parsed, shifted so the element's box is
 * centred on the origin, and scaled to Width by Height. It is then filled and stroked inside a
 * Save/Restore pair. Device marks are drawn afterwards in the unscaled, centred coordinates, and
 * only when the status reports telemetry.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CustomElement : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        /// <summary>
        /// The size comes from LibItem and is 0 while no library item is set.
        /// </summary>
        public override int Width => LibItem?.Width ?? 0;
        public override int Height => LibItem?.Height ?? 0;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        public bool IsOnByDefault { get; set; }
        public CustomElementLibItem LibItem { get; set; }

        /// <summary>
        /// Дополнительный цвет для отображения устройств на примере заливки элементов.
        /// </summary>
        public SKColor ColorFillOn { get; set; }
        /// <summary>
        /// Дополнительный цвет для отображения устройств на примере заливки элементов в выключенном
        /// состоянии
        /// </summary>
        public SKColor ColorFillOff { get; set; }

        public override void Paint(
            SKCanvas canvas
        )
        {
            if (
                LibItem == null
            )
            {
                // Without a library item there is no geometry, so nothing is painted, not even the
                // device marks.
                return;
            }
            var halfWidth =
                Width / 2f;
            var halfHeight =
                Height / 2f;

            var status = new DeviceStatus(
                Scene,
                MainTmStatus,
                Bindings,
                IsOnByDefault,
                isIncludeDrawout: false
            );
            string path;
            SKColor fillColor;
            if (
                status.IsOn
            )
            {
                // An on device falls back to GeometryOff when GeometryOn is null or empty, so a
                // library item may define a single shape.
                path = !string.IsNullOrEmpty(LibItem.GeometryOn)
                    ? LibItem.GeometryOn
                    : LibItem.GeometryOff;
                fillColor = ColorFillOn;
            }
            else
            {
                path = LibItem.GeometryOff;
                fillColor = ColorFillOff;

            }
            canvas.Save();
            // Shifts the origin by half the box, so the path's point (0, 0) lands at the top-left
            // corner of a box centred on the origin. A 40 by 20 item gives a shift of (-20, -10).
            canvas.Translate(
                -halfWidth,
                -halfHeight
            );
            using (
                var pen = new SKPaint()
            )
            {
                using (
                    var currentElementPath = SKPath.ParseSvgPathData(
                        path
                    )
                )
                {
                    // The scale maps the path's bounds onto the element size. It comes after the
                    // translation, so the shift stays in element units. Bounds of 80 by 40 on a 40
                    // by 20 item give a factor of 0.5 on both axes.
                    canvas.Scale(
                        Width / currentElementPath.Bounds.Width,
                        Height / currentElementPath.Bounds.Height
                    );
                    //рисуем заливку для фигуры (green, red и т.д.) иначе цвет будет прозрачным
                    if (fillColor != SKColor.Empty)
                    {
                        pen.Color = fillColor;
                        pen.IsStroke = false;
                        canvas.DrawPath(
                            currentElementPath,
                            pen
                        );
                    }
                    pen.Color = Color;
                    pen.IsStroke = true;
                    UpdatePaintWeight(
                        pen
                    );
                    // The stroke comes after the fill so the outline stays on top. The stroke
                    // width from UpdatePaintWeight is scaled along with the path.
                    canvas.DrawPath(
                        currentElementPath,
                        pen
                    );
                }
            }
            // Restore undoes both the translation and the scale, so the marks below are placed
            // with halfWidth and halfHeight around the centre.
            canvas.Restore();
            if (
                !status.HasTelemetry
            )
            {
                return;
            }
            DrawDeviceMarks(
                canvas,
                status,
                halfWidth,
                halfHeight,
                halfWidth,
                -halfHeight
            );
        }
    }
}
