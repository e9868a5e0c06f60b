/*
 * Draws a capacitor bank symbol around the origin: a lead from the top edge to a triangle's apex,
 * the triangle itself, and two short bars inside it. The triangle's base spans x -12 to 12,
 * matching Width 24. The lead starts at y -16, half of Height 32.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CapacitorBank : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 24;
        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(
            SKCanvas canvas
        )
        {
            using (
                var path = new SKPath()
            )
            {
                using (
                    var pen = new SKPaint()
                )
                {
                    pen.Color = Color;
                    pen.IsStroke = true;
                    UpdatePaintWeight(
                        pen
                    );
                    path.MoveTo(
                        0,
                        -16
                    );
                    path.LineTo(
                        0,
                        -8
                    );
                    // From the apex at (0, -8), the path runs to the lower corners at y 12 and
                    // back to the apex. The last segment closes the triangle, so Close is not
                    // needed.
                    path.LineTo(
                        -12,
                        12
                    );
                    path.LineTo(
                        12,
                        12
                    );
                    path.LineTo(
                        0,
                        -8
                    );
                    canvas.DrawPath(
                        path,
                        pen
                    );
                    // These two bars are drawn straight on the canvas after the path, with the
                    // same pen. They sit at y 8 and 4, each 8 units wide, inside the triangle.
                    canvas.DrawLine(
                        -4,
                        8,
                        4,
                        8,
                        pen
                    );
                    canvas.DrawLine(
                        -4,
                        4,
                        4,
                        4,
                        pen
                    );
                }
            }
        }
    }
}
