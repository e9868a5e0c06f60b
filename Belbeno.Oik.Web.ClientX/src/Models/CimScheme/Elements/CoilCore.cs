/*
 * Draws a coil with a core, using the same lead-and-four-turn path as Coil. The path runs from (0,
 * -16) through arcs with Util.Square centres at y -9, -3, 3 and 9, to (0, 16). Two vertical core
 * lines are then drawn beside the turns with the same pen, straight on the canvas after the path.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CoilCore : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 12;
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
                    // Each turn starts at -90 degrees and sweeps 180 clockwise, bulging toward +x,
                    // the side where the core lines sit. forceMoveTo false links each turn to the
                    // previous point.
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
                    // The closing line runs from the end of the last turn to the bottom edge at y
                    // 16.
                    path.LineTo(        //0, 16
                        0,  //0
                        16
                    );
                    canvas.DrawPath(
                        path,
                        pen
                    );
                    // The two core lines stand 2 units apart at x 5 and 7. Each spans y -12 to 12,
                    // starting where the top lead meets the turns.
                    canvas.DrawLine(    //5  -12
                        5,
                        -12,
                        5,
                        12,
                        pen
                    );
                    canvas.DrawLine(    //7  -12
                        7,
                        -12,
                        7,
                        12,
                        pen
                    );
                }
            }
        }
    }
}
