/*
 * Draws a capacitor bank with smaller capacitor marks, in a 24 by 32 box centred on the origin. A
 * lead runs from the top edge (0, -16) down to an apex at (0, -8). From the apex, two legs and a
 * bottom line form a triangle whose lower corners at (-12, 12) and (12, 12) span the box's width.
 * Each leg and the bottom line are broken by a capacitor mark. Separate MoveTo calls keep the
 * pieces unjoined, and the whole path is stroked once.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CapacitorBankSmallCapacitors : Element, IXyElement, IDependableOnTopologyElement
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
                    path.MoveTo(        //0, -16
                        0,  //0
                        -16
                    );
                    path.LineTo(        //0, -8
                        0,  //0
                        -8
                    );
                    // The left leg starts again from the apex and stops a short way down at (-5,
                    // 1), where its capacitor mark begins.
                    path.MoveTo(        //0, -8
                        0,  //0
                        -8
                    );
                    path.LineTo(        //-5, 1
                        -5,
                        1
                    );
                    // The mark is two parallel short strokes. The leg resumes from (-7, 3) and
                    // runs to the corner, so the wire is broken where the strokes sit.
                    path.MoveTo(        //-7, -1
                        -7,
                        -1
                    );
                    path.LineTo(        //-3, 3
                        -3,
                        3
                    );
                    path.MoveTo(        //-9, 1
                        -9,
                        1
                    );
                    path.LineTo(        //-5, 5
                        -5,
                        5
                    );
                    path.MoveTo(        //-7, 3
                        -7,
                        3
                    );
                    path.LineTo(        //-12, 12
                        -12,
                        12
                    );
                    // The right leg repeats the left one with x negated.
                    path.MoveTo(        //0, -8
                        0,  //0
                        -8
                    );
                    path.LineTo(        //5, 1
                        5,
                        1
                    );
                    path.MoveTo(        //7, -1
                        7,
                        -1
                    );
                    path.LineTo(        //3, 3
                        3,
                        3
                    );
                    path.MoveTo(        //9, 1
                        9,
                        1
                    );
                    path.LineTo(        //5, 5
                        5,
                        5
                    );
                    path.MoveTo(        //7, 3
                        7,
                        3
                    );
                    path.LineTo(        //12, 12
                        12, //12
                        12
                    );
                    // The bottom line runs from the left corner to x -2. The plates stand at x -2
                    // and 2, spanning y 9 to 15, 3 units either side of the line at y 12. The line
                    // then continues from x 2 to the right corner. The plates stop at 15, inside
                    // the lower edge at 16.
                    path.MoveTo(        //-12, 12
                       -12,
                        12
                    );
                    path.LineTo(        //-2, 12
                        -2,
                        12
                    );
                    path.MoveTo(        //-2, 9
                        -2,
                        9
                    );
                    path.LineTo(        //-2, 15
                        -2,
                        15
                    );
                    path.MoveTo(        //2, 9
                        2,  //2
                        9
                    );
                    path.LineTo(        //2, 15
                        2,  //2
                        15
                    );
                    path.MoveTo(        //2, 12
                        2,  //2
                        12
                    );
                    path.LineTo(        //12, 12
                        12,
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
