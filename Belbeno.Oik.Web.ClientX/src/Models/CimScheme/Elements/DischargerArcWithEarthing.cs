/*
 * Draws an arc discharger joined to earth, with all parts sharing one pen in the element's Color
 * and weight. Draw.DrawDischargerGap places the gap part at (0, -8). A path of three half-turns
 * then runs down from the origin to y 16, and a short line continues to y 20, where Draw.DrawEarth
 * adds the earth mark.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class DischargerArcWithEarthing : Element, IXyElement, IDependableOnTopologyElement 
    {
        public override int Width => 16;
        public override int Height => 52;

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
                pen.Color = Color;
                pen.IsStroke = true;
                UpdatePaintWeight(
                    pen
                );
                Draw.DrawDischargerGap(
                    canvas,
                    0,
                    -8,
                    pen
                );
                using (
                    var path =
                        new SKPath()
                )
                {
                    // The turns start at the origin. Each ArcTo begins at -90 degrees and sweeps
                    // 180 clockwise, bulging toward +x, and forceMoveTo false links it to the
                    // previous point.
                    path.MoveTo(
                        0,
                        0
                    );
                    // The Util.Square boxes use centres 5 apart, at y 2.5, 7.5 and 12.5, with 2.5
                    // as the third argument. This is a smaller step than Coil's 6.
                    path.ArcTo(     //0, 0
                        Util.Square(
                            0,
                            2.5f,
                            2.5f
                        ),
                        -90,
                        180,
                        false
                    );
                    path.ArcTo(     //0, 5
                        Util.Square(
                            0,
                            7.5f,
                            2.5f
                        ),
                        -90,
                        180,
                        false
                    );
                    path.ArcTo(     //0, 10
                        Util.Square(
                            0,
                            12.5f,
                            2.5f
                        ),
                        -90,
                        180,
                        false
                    );
                    path.LineTo(
                        0,
                        16
                    );
                    canvas.DrawPath(
                        path,
                        pen
                    );
                }
                // This segment is drawn straight on the canvas, outside the path, to reach the
                // point where the earth mark is drawn.
                canvas.DrawLine(       //0, 16   0, 20
                    0,
                    16,
                    0,
                    20,
                    pen
                );
                Draw.DrawEarth(
                    canvas,
                    0,
                    20,
                    pen
                );
            }
        }
    }
}
