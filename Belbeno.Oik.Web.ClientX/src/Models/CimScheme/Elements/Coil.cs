/*
 * Draws a coil as a vertical lead with four half-circle turns, stroked as one continuous path in a
 * 6 by 32 box centred on the origin. The path starts at the top edge (0, -16) and runs to y -12.
 * It then passes through four arcs whose bounding boxes come from Util.Square, with centres 6
 * apart at y -9, -3, 3 and 9. It ends with a line to the bottom edge (0, 16).
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Coil : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 6;
        public override int Height => 32;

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
                    var path = new SKPath()
                )
                {
                    pen.Color = Color;
                    pen.IsStroke = true;
                    UpdatePaintWeight(
                        pen
                    );
                    path.MoveTo(        //0, -16
                        0,  //0
                        -16
                    );
                    path.LineTo(        //0, -12
                        0,  //0
                        -12
                    );
                    // Each ArcTo starts at -90 degrees and sweeps 180 clockwise through the +x
                    // side, so every turn bulges the same way. With forceMoveTo false, each arc is
                    // joined to the current point by a line, so the path stays unbroken between
                    // turns.
                    path.ArcTo(
                        Util.Square(
                            0,  //0
                            -9, //-9
                            3
                        ),
                        -90,
                        180,
                        false
                    );
                    path.ArcTo(
                        Util.Square(
                            0,  //0
                            -3, //-3
                            3
                        ),
                        -90,
                        180,
                        false
                    );
                    path.ArcTo(
                        Util.Square(
                            0,  //0
                            3,  //3
                            3
                        ),
                        -90,
                        180,
                        false
                    );
                    path.ArcTo(
                        Util.Square(
                            0,  //0
                            9,  //9
                            3
                        ),
                        -90,
                        180,
                        false
                    );
                    // After the last turn, the path continues from the arc's end down to the
                    // bottom edge.
                    path.LineTo(        //0, 16
                        0,  //0
                        16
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
