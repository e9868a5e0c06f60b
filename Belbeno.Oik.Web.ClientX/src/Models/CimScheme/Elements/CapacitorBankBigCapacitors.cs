/*
 * Draws a capacitor bank built from larger capacitor marks, filling a 32 by 32 box centred on the
 * origin. From the top point (0, -16), two legs run down to the lower corners (-16, 12) and (16,
 * 12), and each leg is broken by a small capacitor mark. A bottom line joins the corners and
 * passes through a pair of larger plates at its centre. Every piece is a separate MoveTo stroke in
 * one path, stroked once at the end.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CapacitorBankBigCapacitors : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;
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
                    path.MoveTo(        //0, -16
                        0,  //0
                        -16
                    );
                    path.LineTo(        //0, -16
                        0,  //0
                        -16
                    );
                    // Upper part of the left leg: it runs from the top point down-left to (-7,
                    // -3), where the leg's capacitor mark begins.
                    path.MoveTo(        //0, -16
                        0,  //0
                        -16
                    );
                    path.LineTo(        //-7, -3
                        -7,
                        -3
                    );
                    // The upper part ends at (-7, -3) and the lower part resumes at (-9, -1). This
                    // breaks the wire where two short parallel strokes, each 4 units along both
                    // axes, form the mark; the lower part then runs on to the left corner.
                    path.MoveTo(        //-9, -5
                        -9,
                        -5
                    );
                    path.LineTo(        //-5, -1
                        -5,
                        -1
                    );
                    path.MoveTo(        //-11, -3
                        -11,
                        -3
                    );
                    path.LineTo(        //-7, 1
                        -7,
                        1
                    );
                    path.MoveTo(        //-9, -1
                        -9,
                        -1
                    );
                    path.LineTo(        //-16, 12
                        -16,
                        12
                    );
                    // The right leg repeats the left one with every x negated and the y values
                    // unchanged.
                    path.MoveTo(        //0, -16
                        0,  //0
                        -16
                    );
                    path.LineTo(        //7, -3
                        7,
                        -3
                    );
                    path.MoveTo(        //9, -5
                        9,
                        -5
                    );
                    path.LineTo(        //5, -1
                        5,
                        -1
                    );
                    path.MoveTo(        //11, -3
                        11,
                        -3
                    );
                    path.LineTo(        //7, 1
                        7,
                        1
                    );
                    path.MoveTo(        //9, -1
                        9,
                        -1
                    );
                    path.LineTo(        //16, 12
                        16, //16
                        12
                    );
                    // The bottom line from the left corner stops at x -2, where the first plate
                    // stands. That plate spans y 8 to 16, so it reaches the box's lower edge.
                    path.MoveTo(        //-16, 12
                        -16,    //-16
                        12
                    );
                    path.LineTo(        //-2, 12
                        -2,
                        12
                    );
                    path.MoveTo(        //-2, 8
                        -2,
                        8
                    );
                    path.LineTo(        //-2, 16
                        -2,
                        16
                    );
                    // The second plate at x 2 leaves a 4-unit gap at the centre. The line then
                    // resumes at (2, 12) and runs to the right corner, completing the triangle
                    // outline.
                    path.MoveTo(        //2, 8
                        2,  //2
                        8
                    );
                    path.LineTo(        //2, 16
                        2,  //2
                        16
                    );
                    path.MoveTo(        //2, 12
                        2,  //2
                        12
                    );
                    path.LineTo(        //16, 12
                        16, //16
                        12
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
