/*
 * Draws a fixed capacitor symbol centred on the origin: two horizontal plates, each with a lead,
 * all stroked in one path. Width 20 and Height 16 match the drawn extent, with plates running from
 * x -10 to 10 and leads reaching y -8 and 8.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Capacitor : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 20;
        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(
            SKCanvas canvas
        )
        {
            using (
                var pen = new SKPaint()
            )
            {
                using (
                    var path =
                        new SKPath()
                )
                {
                    pen.Color = Color;
                    pen.IsStroke = true;
                    UpdatePaintWeight(
                        pen
                    );
                    // The plates sit 6 units apart, at y -3 and 3. Each MoveTo starts a separate
                    // stroke, so the plates and leads are not joined into one line.
                    path.MoveTo(
                        -10,    -3
                    );
                    path.LineTo(
                        10,     -3
                    );
                    path.MoveTo(
                        -10,    3
                    );
                    path.LineTo(
                        10,     3
                    );
                    // Each lead runs from the element's edge at y -8 or 8 in to the nearer plate,
                    // leaving the gap between the plates empty.
                    path.MoveTo(
                        0,      -8
                    );
                    path.LineTo(
                        0,      -3
                    );
                    path.MoveTo(
                        0,      8
                    );
                    path.LineTo(
                        0,      3
                    );
                    canvas.DrawPath(
                        path,
                        pen
                    );
                }
            }

        }
    }
}
