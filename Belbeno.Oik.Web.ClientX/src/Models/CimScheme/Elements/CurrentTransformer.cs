/*
 * Draws a current transformer as a small circle on a vertical lead, with two short stubs on its +x
 * side. The circle has radius 4 at the origin. The leads run from its edge out to y -8 and 8,
 * matching Height 16. The stubs sit at y -2 and 2 and run from x 4 to x 7.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CurrentTransformer : Element, IXyElement, IDependableOnTopologyElement 
    {
        public override int Width => 16;
        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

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
                canvas.DrawCircle(       //0, 0
                    0,
                    0,
                    4,
                    pen
                );
                canvas.DrawLine(   //0, -4  0, -8
                    0,
                    -4,
                    0,
                    -8,
                    pen
                );
                canvas.DrawLine(   //0, 4   0, 8
                    0,
                    4,
                    0,
                    8,
                    pen
                );
                // The stubs appear only on the +x side, so the symbol is not symmetric left to
                // right. Among these elements, only this one and CustomElement enable mirroring.
                canvas.DrawLine(   //4, -2  7, -2
                    4,
                    -2,
                    7,
                    -2,
                    pen
                );
                canvas.DrawLine(   //4, 2   7, 2
                    4,
                    2,
                    7,
                    2,
                    pen
                );
            }
        }
    }
}
